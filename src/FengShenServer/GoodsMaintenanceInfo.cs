/*
 * Describes and interprets item data, where each item carries a class plus twenty string slots,
 * Data1 to Data20. Init fills the slots with field descriptors for the current GoodsClass, such as
 * "label;Int" or "label;List;1-a/2-b". For three classes it first reads the real value in a slot
 * to choose a layout. The static helpers read the same slots from a GoodsInfo as actual values:
 * the speed-up time, the duration, the VIP price and the consumption count. Their slot positions
 * match the descriptors Init writes.
 */
using System;
using ServerUtility;

namespace FengShenServer
{
    //------------------------------------------
    /// <summary>
    /// 物品信息
    /// </summary>
    public class GoodsMaintenanceInfo            //为物品的维护完善服务
    {
        /// <summary>
        /// Defaults to Other, the only class whose layout depends on SpecialGoodsID.
        /// </summary>
        public EnumGoodsClass GoodsClass = EnumGoodsClass.Other;   //大类
        /// <summary>
        /// Only Init reads this, in the Other case, comparing it against fixed IDs.
        /// </summary>
        public int SpecialGoodsID = 0;          //特殊编号
        /// <summary>
        /// All slots start empty. Init overwrites only the slots that the chosen class uses, and
        /// the rest keep whatever they held before.
        /// </summary>
        public string Data1 = "";

        public string Data2 = "";
        public string Data3 = "";
        public string Data4 = "";
        public string Data5 = "";
        public string Data6 = "";
        public string Data7 = "";
        public string Data8 = "";
        public string Data9 = "";
        public string Data10 = "";
        public string Data11 = "";
        public string Data12 = "";
        public string Data13 = "";
        public string Data14 = "";
        public string Data15 = "";
        public string Data16 = "";




        public string Data17 = "";
        public string Data18 = "";
        public string Data19 = "";
        public string Data20 = "";

        /// <summary>
        /// 初始化物品数据
        /// </summary>
        public void Init() 
        {
            // Classes with no case here leave every slot unchanged. For MoreEquipChest,
            // CimeliaChest and Equip, Init must run while Data3 or Data1 still holds the item's
            // real value. On a second call those cases read back descriptor text and pick a
            // different branch.
            switch (GoodsClass)
            {
                case EnumGoodsClass.InteriorSpeedUp:     //内政时间加速
                    // Descriptor format: a label, then a type (List, Int, NamedID or Str), then
                    // for List the allowed values as value-label pairs separated by '/'.
                    Data1 = "加速对象;List;1-建造/2-研究/3-练兵/4-城防/5-运输";
                    Data2 = "缩短时间;Int";
                    // These codes match CalcInteriorSpeedUp: 2 and 3 have their own cases, while 1
                    // and any other value fall to its seconds-based default.
                    Data3 = "时间类型;List;1-指定数字(秒)/2-百分比/3-达到百分比";
                    break;
                case EnumGoodsClass.ProduceAdd:          //生产加成
                    Data1 = "生产对象;NamedID";
                    Data2 = "加成百分比;Int";
                    // GetContinueTimeLong reads the duration from Data3 for ProduceAdd,
                    // BuildSaving, GeneralAdd and BattleField.
                    Data3 = "持续时间;Int";
                    break;
                case EnumGoodsClass.BuildSaving:        //节约资源
                    Data1 = "有效等级;Int";
                    Data2 = "节约百分比;Int";
                    Data3 = "持续时间;Int";
                    break;
                case EnumGoodsClass.GeneralUpgrade:    //良药
                    Data1 = "提升类型;List;1-恢复/2-加值";
                    Data2 = "提升对象;List;1-体力/2-精力/3-经验";
                    Data3 = "提升数值;Int";
                    Data4 = "数值类型;List;1-指定数字/2-百分比";
                    break;
                case EnumGoodsClass.GeneralAdd:    //武将临时属性加成
                    Data1 = "加成类型;List;1-内政/2-勇武/3-智谋/4-带兵数";
                    Data2 = "加成数;Int";
                    Data3 = "持续时间;Int";
                    // Here 0 means percentage, whereas the speed-up Data3 uses 2 for percentage.
                    Data4 = "加成类型;List;1-指定数字/0-百分比";
                    break;
                case EnumGoodsClass.BattleField:    //战场BUFF
                    Data1 = "增加类型;List;1-攻击/2-防御/3-救治/4-速度/5-经验/6-负重/7-生命/21-内政/22-勇武/23-智谋/24-带兵数/30-修炼";
                    Data2 = "加成数;Int";
                    Data3 = "持续时间;Int";
                    Data4 = "加成类型;List;1-指定数字/0-百分比";
                    break;
                case EnumGoodsClass.Package: //包装物品 
                    Data1 = "物品代码;Int";
                    Data2 = "包装数量;Int";
                    break;
                case EnumGoodsClass.Cimelia:  //宝物 
                    Data1 = "提高忠诚数;Int";
                    break;
                case EnumGoodsClass.EquipChest:   //装备宝箱
                    // EquipChest sets only Data6 to Data16 and leaves Data1 to Data5 as they were.
                    Data6 = "概率基数";
                    Data7 = "列表1=起始概率1,截止概率1";
                    Data8 = "列表2=起始概率2,截止概率2";
                    Data9 = "列表3=起始概率3,截止概率3";
                    Data10 = "列表4=起始概率4,截止概率4";
                    Data11 = "列表5=起始概率5,截止概率5" ;
                    Data12 = "列表6=起始概率6,截止概率6";
                    Data13 = "列表7=起始概率7,截止概率7";
                    Data14 = "列表8=起始概率8,截止概率8";
                    Data15 = "列表9=起始概率9,截止概率9";
                    Data16 = "列表10=起始概率10,截止概率10"; 
                    break;
                case EnumGoodsClass.MoreEquipChest: //装备宝箱
                    // The real open type is saved before Data3 is overwritten with its descriptor,
                    // and the branch is chosen from the saved value.
                    string moreOpenType = Data3;
                     Data3 = "开启类型;List;0-指定物品/1-随机选择";
                    // Only "0" selects the fixed-list layout. Any other value, including an empty
                    // slot, falls to the random layout below.
                    if (moreOpenType == "0") //根据指定物品
                    {
                        Data7 = "列表1" ;
                        Data8 = "列表2" ;
                        Data9 = "列表3" ;
                        Data10 = "列表4" ;
                        Data11 = "列表5" ;
                        Data12 = "列表6" ;
                        Data13 = "列表7" ;
                        Data14 = "列表8" ;
                        Data15 = "列表9" ;
                        Data16 = "列表10" ;
                    }
                    else //根据概率随机
                    {
                        // The random layout adds a minimum and maximum count and a probability
                        // base to the ten list slots.
                        Data4 = "最小随机数量;Int" ;
                        Data5 = "最大随机数量;Int" ;
                        Data6 = "概率基数" ;
                        Data7 = "列表1=起始概率1,截止概率1" ;
                        Data8 = "列表2=起始概率2,截止概率2" ;
                        Data9 = "列表3=起始概率3,截止概率3" ;
                        Data10 = "列表4=起始概率4,截止概率4" ;
                        Data11 = "列表5=起始概率5,截止概率5" ;
                        Data12 = "列表6=起始概率6,截止概率6" ;
                        Data13 = "列表7=起始概率7,截止概率7" ;
                        Data14 = "列表8=起始概率8,截止概率8" ;
                        Data15 = "列表9=起始概率9,截止概率9" ;
                        Data16 = "列表10=起始概率10,截止概率10" ;
                    }
                    break;
                case EnumGoodsClass.CimeliaChest:   //宝物宝箱
                    // Data1 and Data2 are set whatever the open type is.
                    Data1="需要钥匙;List;0-不需要/1-需要";
                    Data2="钥匙代码;Int" ;
                    string cimeliaOpenType = Data3;
                    Data3="开启类型;List;0-指定物品/1-随机选择";
                    // Unlike MoreEquipChest, only "0" and "1" are handled. Any other saved value
                    // leaves Data4 to Data16 untouched.
                    if (cimeliaOpenType=="0")     //根据指定物品
                        {
                        Data7="列表1";
                        Data8="列表2";
                        Data9="列表3";
                        Data10="列表4";
                        Data11="列表5";
                        Data12="列表6";
                        Data13="列表7";
                        Data14="列表8";
                        Data15="列表9";
                        Data16="列表10";
                        }
                    else if (cimeliaOpenType == "1") //根据概率随机
                    {
                        Data4 = "最小随机数量;Int";
                        Data5 = "最大随机数量;Int";
                        Data6 = "概率基数;Int";
                        Data7 = "列表1=起始概率1,截止概率1";
                        Data8 = "列表2=起始概率2,截止概率2";
                        Data9 = "列表3=起始概率3,截止概率3";
                        Data10 = "列表4=起始概率4,截止概率4";
                        Data11 = "列表5=起始概率5,截止概率5";
                        Data12 = "列表6=起始概率6,截止概率6";
                        Data13 = "列表7=起始概率7,截止概率7";
                        Data14 = "列表8=起始概率8,截止概率8";
                        Data15 = "列表9=起始概率9,截止概率9";
                        Data16 = "列表10=起始概率10,截止概率10";
                    }
                    break;
                case EnumGoodsClass.Key:     //钥匙类
                    Data1 = "开启对象;Int";
                    break;
                     
                case EnumGoodsClass.Equip: //装备
                    // The real equipment slot is saved from Data1 before the descriptor replaces
                    // it. "6" gets the base-stat and forging layout, "5" gets the Data7 to Data17
                    // layout below, and every other value gets five stat/value pairs plus a suit
                    // ID.
                    string equipPart = Data1;
                    Data1 = "装备部位;List;1-头/2-身/3-腰/4-足/5-坐骑/6-法宝";
                    Data2 = "装备品质;List;1-白色/2-绿色/3-蓝色/4-紫色/5-橙色";
                    Data3 = "装备职业;List;0-甲士/1-真人/2-道士/9-全部";
                    Data4 = "耐久度;Int";
                    Data5 = "需要等级;Int";
                    Data6 = "最大锻造等级;Int";
                     if (equipPart != "6")
                    {
                        if (equipPart == "5")
                        {
                            // The "5" branch, listed as 坐骑 in Data1's options, uses free text with
                            // a "//" legend rather than the ";List;" descriptor format.
                            Data7 ="提升1对象=提升值1;提升2对象=提升值2...//1-道法/2-谋略/3-勇武/4-速度";
                            Data8 ="起始概率;终止概率//获取概率范围";
                            Data9 ="攻击增强兵种ID//0-弓箭；1-刀盾；2-长戟；3-战车";
                            Data10 ="攻击增益值";
                            Data11 ="预留";
                            Data12 ="预留";
                            Data13 ="预留";
                            Data14 ="预留";
                            Data15 ="预留";
                            Data16 ="预留";
                            Data17 ="预留";
                        }
                        else
                        {

                            // Each of the five boosts takes a pair of slots, the stat code from
                            // this list followed by its value.
                            Data7 = "提升1对象;List;1-体力/2-道攻/3-统率/4-攻击/5-防御/6-内政(法力)/7-勇武(勇武)/8-智谋(谋略)/9-速度/10-精力";
                            Data8 = "提升1数值;Int";
                            Data9 = "提升2对象;List;1-体力/2-道攻/3-统率/4-攻击/5-防御/6-内政(法力)/7-勇武(勇武)/8-智谋(谋略)/9-速度/10-精力";
                            Data10 = "提升2数值;Int";
                            Data11 = "提升3对象;List;1-体力/2-道攻/3-统率/4-攻击/5-防御/6-内政(法力)/7-勇武(勇武)/8-智谋(谋略)/9-速度/10-精力";
                            Data12 = "提升3数值;Int";
                            Data13 = "提升4对象;List;1-体力/2-道攻/3-统率/4-攻击/5-防御/6-内政(法力)/7-勇武(勇武)/8-智谋(谋略)/9-速度/10-精力";
                            Data14 = "提升4数值;Int";
                            Data15 = "提升5对象;List;1-体力/2-道攻/3-统率/4-攻击/5-防御/6-内政(法力)/7-勇武(勇武)/8-智谋(谋略)/9-速度/10-精力";
                            Data16 = "提升5数值;Int";
                            Data17 = "套装ID;Int";
                        }
                    }
                    
                    else
                    {
                        // The "6" branch, listed as 法宝 in Data1's options, stops at Data15 and
                        // leaves Data16 and Data17 unchanged.
                        Data7 = "基础攻击力;Int";
                        Data8 = "锻造升级攻击力加成公式;Str";
                        Data9 = "基础防御力;Int";
                        Data10 = "锻造升级防御力加成公式;Str";
                        Data11 = "基础体力;Int";
                        Data12 = "锻造升级体力加成公式;Str";
                        Data13 = "基础精力;Int";
                        Data14 = "锻造升级精力加成公式;Str";
                        Data15 = "法术ID";
                    }
                     
                    // Data18 to Data20 are set after the branch, so every equipment slot gets
                    // them.
                    Data18 = "装备条件;Str";
                    Data19 = "法术效果ID=参数";
                    Data20 = "法术效果说明;Str";
                    break;
                case EnumGoodsClass.Task:   //任务类
                    Data1 = "是否限制使用;Int";
                    break;
                case EnumGoodsClass.SoldierBook: //兵法类
                    // GetContinueTimeLong reads SoldierBook duration from Data1.
                    Data1 = "持续时间;Int" ;
                    Data2 = "兵械开始ID;Int" ;
                    Data3 = "兵械结束ID;Int" ;
                    break;
                case EnumGoodsClass.GeneralChest:   //将领宝箱
                    // GeneralChest puts its probability base in Data1, whereas EquipChest uses
                    // Data6, so the list entries sit five slots lower.
                    Data1 = "概率基数;Int";
                    Data2 = "列表1=起始概率1,截止概率1";
                    Data3 = "列表2=起始概率2,截止概率2";
                    Data4 = "列表3=起始概率3,截止概率3";
                    Data5 = "列表4=起始概率4,截止概率4";
                    Data6 = "列表5=起始概率5,截止概率5";
                    Data7 = "列表6=起始概率6,截止概率6";
                    Data8 = "列表7=起始概率7,截止概率7";
                    Data9 = "列表8=起始概率8,截止概率8";
                    Data10 = "列表9=起始概率9,截止概率9";
                    Data11 = "列表10=起始概率10,截止概率10";
                    break;
                case EnumGoodsClass.ActChest:
                    Data1 = "活动道具1";
                    Data2 = "活动道具2";
                    Data3 = "活动道具3";
                    Data4 = "活动道具4";
                    Data5 = "活动道具5";
                    Data6 = "活动道具6";
                    Data7 = "活动道具7";
                    Data8 = "活动道具8";
                    Data9 = "活动道具9";
                    Data10 = "活动道具10";
                    Data11 = "活动道具11";
                    Data12 = "活动道具12";
                    Data13 = "强制拥有限制活动道具时已开启的最大数量;Int";
                    break;
                case EnumGoodsClass.Act:
                    // Same base-plus-ranges layout as GeneralChest, extended to twelve entries in
                    // Data2 to Data13.
                    Data1 = "概率基数;Int" ;
                    Data2 = "活动道具1=起始概率1,截止概率1" ;
                    Data3 = "活动道具2=起始概率2,截止概率2" ;
                    Data4 = "活动道具3=起始概率3,截止概率3" ;
                    Data5 = "活动道具4=起始概率4,截止概率4" ;
                    Data6 = "活动道具5=起始概率5,截止概率5" ;
                    Data7 = "活动道具6=起始概率6,截止概率6" ;
                    Data8 = "活动道具7=起始概率7,截止概率7" ;
                    Data9 = "活动道具8=起始概率8,截止概率8" ;
                    Data10 = "活动道具9=起始概率9,截止概率9" ;
                    Data11 = "活动道具10=起始概率10,截止概率10" ;
                    Data12 = "活动道具11=起始概率11,截止概率11" ;
                    Data13 = "活动道具12=起始概率12,截止概率12" ;
                    break;
                case EnumGoodsClass.LeagueField://战场BUFF
                    // LeagueField repeats the BattleField layout with its own type codes and adds
                    // a target filter in Data5.
                    Data1 = "增加类型;List;1-攻击/2-防御/3-救治/4-速度/5-经验/6-负重/7-生命/8-伤害/0-特殊";  
                    Data2 = "加成数;Int";   
                    Data3 = "持续时间;Int";   
                    Data4 = "加成类型;List;1-指定数字/0-百分比";
                    Data5 = "作用对象;List;0-所有/1-玩家/2-非玩家";
                    break;
                case EnumGoodsClass.EquipGem: //宝石
                    Data1 = "宝石属性ID;Int";
                    Data2 = "宝石效果参数1;Int";
                    Data3 = "宝石效果参数2;Int";
                    Data4 = "宝石效果条件1;Str";
                    Data5 = "宝石效果条件2;Str";
                    // EquipGem skips Data6 to Data18 and puts its category and description in the
                    // last two slots.
                    Data19 = "宝石分类;Int";
                    Data20 = "宝石效果说明;Str";
                    break;
                case EnumGoodsClass.EquipSuit://套装
                    Data1 = "套装属性1ID;Int";
                    Data2 = "套装效果1参数1;Int";
                    Data3 = "套装效果1参数2;Int";
                    Data4 = "套装效果1条件1;Str";
                    Data5 = "套装效果1条件2;Str";
                    Data6 = "套装效果2ID;Int";
                    Data7 = "套装效果2参数1;Int";
                    Data8 = "套装效果2参数2;Int";
                    Data9 = "套装效果2条件1;Str";
                    Data10 = "套装效果2条件2;Str";
                    // EquipSuit holds two effects of five slots each (ID, two parameters, two
                    // conditions), with their descriptions in Data19 and Data20.
                    Data19 = "套装效果1说明;Str"; ;
                    Data20 = "套装效果2说明;Str"; ;
                    break;
                case EnumGoodsClass.ForgingMaterial://锻造材料
                    Data1 = "材料分类;Int";
                    break;
                case EnumGoodsClass.ResourceChest://资源包
                    Data1 = "可开资源列表;Str";
                    // The open mode and the random start and end values sit in Data2 to Data4.
                    Data2 = "开启方式;Int";
                    Data3 = "起始随机数;Int";
                    Data4 = "截止随机数;Int"; 
                    break;
                case EnumGoodsClass.LeaguePoint:
                    Data1 = "捐献荣誉值;Int";
                    break;
                case EnumGoodsClass.Theurgy:
                    Data1 = "法术效果描述;Str";
                    Data2 = "道法效果值;Int";
                    Data3 = "持续时间;Int";
                    Data4 = "仙牌等级;Int";
                    Data5 = "需要道法;Int";
                    Data6 = "使用次数;Int";
                    Data7 = "CD冷却时间;Int";
                    break;
                case EnumGoodsClass.GenGuModify:
                    Data1 = "使用条件;Str";
                    Data2 = "最低改变值;Int";
                    Data3 = "最大改变值;Int";
                    Data4 = "最大根骨;Int";
                    break;
                case EnumGoodsClass.Loot://掠夺类
                    Data1 = "是否限制使用;Int";
                    break;
                // No descriptors are written for VipGood, although GetContinueTimeLong reads its
                // duration from Data20.
                case EnumGoodsClass.VipGood:
                    break;
                case EnumGoodsClass.Other:  //特殊编号物品
                    // The layout is chosen by SpecialGoodsID. Unlisted IDs, and the IDs whose
                    // blocks are empty, change no slot.
                    if (SpecialGoodsID == 4901)           //增加规定时长的内政和武将上限次数
                    {
                        Data1 = "增加数量;Int";
                        Data2 = "持续时间;Int";
                    }
                    else if (SpecialGoodsID == 4903)      ////单项合成一定比例的资源
                    {
                        Data1 = "增加百分比;Int";
                        Data2 = "最少数量;Int";
                    }
                    else if (SpecialGoodsID == 4904)      ////调整民心民怨
                    {
                        Data1 = "民心增加;Int";
                        Data2 = "民怨减少;Int";
                    }
                    else if (SpecialGoodsID == 4905)      //清除避免战火Buff
                    {
                        // GetContinueTimeLong reads the 4905 duration from Data1, and for 4901 and
                        // 4907 it reads Data2.
                        Data1 = "持续时间;Int";
                    }
                    else if (SpecialGoodsID == 4906)      //花钱紧急建造
                    {
                        Data1 = "建筑代码;Int";
                        Data2 = "使用等级;Int";
                    }
                    else if (SpecialGoodsID == 4907)      //制造假象
                    {
                        Data1 = "修改状态;Int";
                        Data2 = "持续时间;Int";
                    }
                    else if (SpecialGoodsID == 4908)      //安置流民
                    {
                        Data1 = "落户类型;List;0-随机";
                    }
                    else if (SpecialGoodsID == 4909)      //指定安置流民
                    {
                        Data1 = "落户类型;List;1-指定坐标";
                        Data2 = "限制时间;Int";
                    }
                    else if (SpecialGoodsID == 4910)      //体力修复
                    {                        
                    }
                    else if (SpecialGoodsID == 4911)    //紧急练兵
                    {
                        // GetGoodsConsumeNum reads these two slots for 4911 and 4920 as the layer
                        // size and the amount per layer.
                        Data1 = "多耗层级;Int";
                        Data2 = "每层增加;Int";
                    }
                    else if (SpecialGoodsID == 4912)    //补充满体力
                    {
                    }
                    else if (SpecialGoodsID == 4914)    //巨额悬赏密令
                    {
                        // GetGoodsConsumeNum returns Data1 when the message type is 1 and Data2
                        // otherwise.
                        Data1 = "世界频道聊天消耗量;Int";    
                        Data2 = "联盟群发邮件消耗量;Int";
                    }
                    else if (SpecialGoodsID == 4915)    //出城福袋
                    {
                        Data1 = "人数上限增加数;Int";  
                        Data2 = "人数最大上限;Int";  
                    }
                    else if(SpecialGoodsID == 4916)    //修改武将势力
                    {
                        // For 4916 and 4917, GetGoodsConsumeNum returns Data1 directly as the
                        // per-use cost.
                        Data1 = "每次消耗量;Int";
                    }
                    else if (SpecialGoodsID == 4917) //修改武将官职
                    {
                        Data1 = "每次消耗量;Int";
                    }
                    else if (SpecialGoodsID == 4918)    //清除策略
                    {

                    }
                    else if (SpecialGoodsID == 4919)    //清除策略扩展
                    {

                    }
                    else if (SpecialGoodsID == 4920)   //兵械巡游
                    {
                        Data1 = "多耗层级;Int";
                        Data2 = "每层增加;Int";
                    }
                    else if (SpecialGoodsID == 4933)      //减少道具使用后冷却时间  
                    {
                        Data1 = "减少时间百分比;Int";
                    }
                    else if (SpecialGoodsID == 4950)      //联盟管理
                    {
                        Data1 = "延长天数;Int";
                    }
                    else if (SpecialGoodsID == 4951)        //道知风云水晶
                    {
                    }                 
                    break;
            }
	    }
           

        //加速等效时间
        //INPUT :输入时间，输出等效时间，返回值true表示操作成功
        public static bool CalcInteriorSpeedUp(GoodsInfo goods,int targetType,ref long calcedTime) 
        {
            if(goods.GoodsClass != EnumGoodsClass.InteriorSpeedUp) return false;
                
            //对象
            if (ServerUtility.HTBaseFunc.StringToInt32(goods.Data1) != targetType) return false;

            //数量
            int iData2 = ServerUtility.HTBaseFunc.StringToInt32(goods.Data2);

            //类型
            switch (ServerUtility.HTBaseFunc.StringToInt32(goods.Data3))
            {
                case 2:        //百分比
                    // The multiply happens before the divide, in long arithmetic. Example: with
                    // calcedTime 60000 and Data2 25, the result is 60000 - 15000 = 45000.
                    calcedTime = calcedTime - (calcedTime * iData2 /100);
                    break;

                case 3:         //达到百分比
                    // The result becomes that percentage of the input. Example: 60000 with Data2
                    // 25 gives 15000.
                    calcedTime = calcedTime * iData2 /100;
                    break;
                
                default://指定数字
                    // Data2 is in seconds and is multiplied by 1000 before subtracting. Example:
                    // Data2 30 turns 45000 into 15000, and 20000 into -10000, since nothing here
                    // clamps at zero.
                    calcedTime = calcedTime - (iData2 * 1000);
                    break;
            }
  
            return true;
        }

        //消失时限/持续时长
        public static int GetContinueTimeLong(GoodsInfo goods) 
        {
            switch (goods.GoodsClass)
            {
                case EnumGoodsClass.ProduceAdd:
                case EnumGoodsClass.BuildSaving:
                case EnumGoodsClass.GeneralAdd:
                case EnumGoodsClass.BattleField:    //战场BUFF
                    return ServerUtility.HTBaseFunc.StringToInt32(goods.Data3);
                case EnumGoodsClass.SoldierBook:    //兵阵培训手册
                    return ServerUtility.HTBaseFunc.StringToInt32(goods.Data1);
                case EnumGoodsClass.VipGood:        //称号卡
                // ALLGeneralAdd has no case in Init, yet its duration is read from Data20 here.
                case EnumGoodsClass.ALLGeneralAdd:  //武将素质BUF
                    return ServerUtility.HTBaseFunc.StringToInt32(goods.Data20);
                case EnumGoodsClass.Other:
                    if (goods.GoodsID == 4901)//增加规定时长的内政和武将上限次数
                        return ServerUtility.HTBaseFunc.StringToInt32(goods.Data2);
                    else if (goods.GoodsID == 4905)//清除避免战火Buff
                        return ServerUtility.HTBaseFunc.StringToInt32(goods.Data1);
                    else if (goods.GoodsID == 4907)//制造假象
                        return ServerUtility.HTBaseFunc.StringToInt32(goods.Data2);
                    // An unmatched Other item breaks out to the shared return 0.
                    break;
                default:
                    break;
            }
			return 0;
        }
        
        //购买物品，物品价格会随玩家VIP类型不同而有相应改变
        public static int BuyGoodsAddValue(GoodsInfo goods, int playerVipType)
        {
            //返回值(默认为出厂价)
            int value = goods.Price;

            SvLogger.Debug("OnBuyGoodsToVipPrice Start: BagClass = {0} playerVipType = {1}", goods.BagClass, playerVipType);

            //1800036包含加速类，生产类物品-会员类型4，7，8，10
            if (goods.BagClass == "加速类" || goods.BagClass == "生产类")
            {
                if (playerVipType == 4 || playerVipType == 7 || playerVipType == 8 || playerVipType == 10)
                {
                    value = goods.memberPrice;
                    SvLogger.Debug("OnBuyGoodsToVipPrice :  GoodsID = {0}, memberPrice = {1},playerVipType = {2}.", goods.GoodsID, goods.memberPrice, playerVipType);
                }
            }

            //2000030包含宝箱，任务类物品-会员类型5，7，9，10
            if (goods.BagClass == "宝箱类" || goods.BagClass == "任务类")
            {
                if (playerVipType == 5 || playerVipType == 7 || playerVipType == 9 || playerVipType == 10)
                {
                    value = goods.memberPrice;
                    SvLogger.Debug("OnBuyGoodsToVipPrice :  GoodsID = {0}, memberPrice = {1},playerVipType = {2}.", goods.GoodsID, goods.memberPrice, playerVipType);
                }
            }

            //2300024包含宝物，材料类物品-会员类型6，8，9，10
            if (goods.BagClass == "宝物类" || goods.BagClass == "材料类") 
            {
                if (playerVipType == 6 || playerVipType == 8 || playerVipType == 9 || playerVipType == 10)
                {
                    value = goods.memberPrice;
                    SvLogger.Debug("OnBuyGoodsToVipPrice :  GoodsID = {0}, memberPrice = {1},playerVipType = {2}.", goods.GoodsID, goods.memberPrice, playerVipType);
                }
            }
            SvLogger.Debug("OnBuyGoodsToVipPrice End: price = {0}", value);
            return value;
        }

        //获取使用资源包后消耗
        public static int GetGoodsConsumeNum(GoodsInfo goods, Object supplyData)
        {
            switch (goods.GoodsClass)
            {
                case EnumGoodsClass.Other:
                    if (goods.GoodsID == 4911 || goods.GoodsID == 4920 || goods.GoodsID == 8742)   //紧急练兵 兵械巡游 堡垒回忆
                    {
                        int supply = HTBaseFunc.NullToInt(supplyData);
                        int iTypeData = HTBaseFunc.StringToInt32(goods.Data1);
                        // This is a ceiling division. Example: supply 25 with Data1 10 and Data2 3
                        // gives forCount 2, remainder 5, so the result is (2+1)*3 = 9. Supply 20
                        // gives 2*3 = 6, and supply 0 gives 0.
                        int forCount = supply / iTypeData;    //整除
                        int resdueCount;
                        if (supply % iTypeData == 0)//余数为0
                        {
                            resdueCount = 0;
                        }
                        else
                        {
                            resdueCount = 1;
                        }
                        return (forCount + resdueCount) * HTBaseFunc.StringToInt32(goods.Data2);
                    }
                    else if (goods.GoodsID == 4916 || goods.GoodsID == 4917)    //修改武将官职或势力
                    {
                        return HTBaseFunc.StringToInt32(goods.Data1);
                    }
                    else if (goods.GoodsID == 4914)  //巨额悬赏令
                    {
                        // supplyData carries a message type here: 1 selects the world chat cost,
                        // and any other value selects the league mail cost.
                        int msgTypeID = HTBaseFunc.NullToInt(supplyData);
                        if (msgTypeID == 1)
                        {
                            return HTBaseFunc.StringToInt32(goods.Data1);//世界频道聊天所需道具量
                        }
                        else
                        {
                            return HTBaseFunc.StringToInt32(goods.Data2);//联盟群发邮件所需道具量
                        }
                    }
                    break; ;
                default:
                    break;
            }
            return 1;
        }
    }
}
