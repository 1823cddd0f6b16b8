/*
 * Configuration record linking an area and a general to an opening condition.
 */
namespace FengShenServer
{
    public class StrongPointAreaGeneralCfg
    {
        public string Area = "";                //区域
        public string GeneralName = "";         //将领编号(名称)
        public int OpenRate = 0;                //开启条件
    }
}
