namespace FengShenProtocolServer
{
    /// <summary>
    /// Army fight type (ArmyInfo.FigthType) of a quick fight: the counter fight that starts at once
    /// against the next defender after a win.
    /// </summary>
    public static class EnumFightQuickOrNormal
    {
        public const int Quick = 2;
    }
}
