/*
 * EnumElohim starts at 1, so default(EnumElohim), which is 0, names no deity, while
 * GuildDiplomatismType and GuildLevel give 0 to Friend and Chairman.
 */
namespace GuildProtocolServer
{
    public enum EnumElohim
    {
        TianZun = 1,//天尊
        XianWen = 2,//先闻
        ZhuJiao = 3,//珠角
        DaoRen = 4,//道人 
    }

    public enum GuildDiplomatismType
    {
        GuildDiplomatismType_Friend = 0,
        GuildDiplomatismType_Neutral = 1,
        GuildDiplomatismType_Enemy = 2
    };

    public enum GuildLevel
    {
        GuildLevel_Chairman = 0,
        GuildLevel_ViceChairman = 1,
        GuildLevel_Official = 2,
        GuildLevel_Leader = 3,
        GuildLevel_Member = 4
    };
}
