namespace FengShenServer
{
    /// <summary>
    /// A general that can be challenged in the tower.
    /// </summary>
    public struct PtPVPEnemyGeneralInfo
    {
        public int UserID;
        public string EmperorName;
        public string Name;
        public string ShowName;
        public string FavorName;
        public byte GeneralType;
        public byte ProfessionType;
        public int Level;
        public int GenGu;
        public int TransformWorkTimes;
        public int PVPCredit;
        public int PVPCreditOrder;
        public int PVPFightTimes;
        public int PVPWinTimes;
    }
}
