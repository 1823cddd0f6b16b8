/*
 * Groups a general's name, its equipment info and its PvP skill info, with SkillInfo starting as
 * null.
 */
namespace FengShenServer.InfoDefine
{
    internal class PVPGeneralEquipInfo
    {
        public GeneralEquipInfo EquipInfo = new GeneralEquipInfo();
        public PVPSkillInfo SkillInfo = null;
        public string GeneralName = "";
    }
}
