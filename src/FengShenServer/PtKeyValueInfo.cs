/*
 * Wire struct for a pair of strings, written and read as key then value; PtKeyValueList carries
 * these pairs.
 */
using VirtualWorld;

namespace FengShenServer
{
    public struct PtKeyValueInfo
    {
        public string Key;
        public string Value;

        #region Serialize | Deserialize
        public static void Write(InStream ins, PtKeyValueInfo v)
        {
            ins.WriteString(v.Key);
            ins.WriteString(v.Value);
        }

        public static void Read(OutStream os, out PtKeyValueInfo v)
        {
            v = new PtKeyValueInfo();
            v.Key = os.ReadString();
            v.Value = os.ReadString();
        }
        #endregion
    }
}
