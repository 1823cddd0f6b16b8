namespace FengShenServer
{
    /// <summary>
    /// One goods entry sent to the client when a mail attachment is placed in the bag.
    /// </summary>
    public class BagItem
    {
        public int ItemId { get; set; }
        public int ItemCount { get; set; }
    }

    /// <summary>
    /// Held by ConfigInfo.PassKey; nothing reads a member of it.
    /// </summary>
    public class PassKeyInfo
    {
    }

    /// <summary>
    /// Held by ConfigInfo.VerifyKey; nothing reads a member of it.
    /// </summary>
    public class VerifyKeyInfo
    {
    }
}
