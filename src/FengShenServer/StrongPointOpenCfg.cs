/*
 * Plain configuration record of three integer point settings, each zero by default.
 */
namespace FengShenServer
{
    public class StrongPointOpenCfg
    {
        public int PointID = 0;        //阵地ID
        public int OwnOpenWeeks = 0;   //公会多少周开放
        public int DependPointID = 0;  //前置阵地
    }
}
