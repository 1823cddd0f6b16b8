/*
 * Holds a skill's name, ID, level and description, which default to empty or zero.
 */
namespace FengShenServer
{
    public class SkillInfo
    {
        public string SkillName = "";//技能名
        public int SkillId = 0;//技能ID
        public int Level = 0;//技能等级
        public string Describ = "";//技能描述
    }
}
