/*
 * Plain configuration record of three integer settings, each zero by default.
 */
namespace FengShenServer
{
    public class StrongPointGuildAddCfgInfo
    {
        public int PointNum = 0;        //几个点
        public int ExpAdd = 0;          //额外加的经验
        public int FallAdd = 0;         //额外加的损失
    }
}
