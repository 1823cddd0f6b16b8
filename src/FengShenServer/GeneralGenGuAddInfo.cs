/*
 * Plain record of one general's GenGu upgrade, keyed by _name in GeneralGenGuAddManage and stored
 * as one row of the generalgenguaddinfo table.
 */
using ServerUtility;

namespace FengShenServer
{
    /// <summary>
    /// 记录武将根骨提升的记录.数据库操作必须通过对象来操作,不能当成普通数组来添加或者删除,十分重要
    /// </summary>
    public class GeneralGenGuAddInfo
    {
        public string _name;           // 武将名字
        public int _level;             // 武将根骨的当前原来等级
        public int _genGu;             // 武将一级根骨提升成功的根骨值
        public int _money;             // 一级根骨提升花费的银币
        public double _addPotential;   // 一级根骨提升对潜力的提升
        public string _recordTime;    // 记录武将根骨提升的时间        
    }
}
