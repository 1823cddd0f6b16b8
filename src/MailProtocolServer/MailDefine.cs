/*
 * UnRead and LETTER_STATUS_NOT_READ equal Receive (0), and Picked equals Read (1).
 */
namespace MailProtocolServer
{
    public enum EnumLetterStatus
    {
        Receive,
        Read,
        UnRead = Receive, LETTER_STATUS_NOT_READ = Receive, Picked = Read
    }
    public enum EnumLetterType
    {
        Normal,
        COD,
        System
    }
}
