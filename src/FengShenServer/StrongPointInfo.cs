/*
 * Describes a map stronghold: its position and name, limits on the generals that may hold it, its
 * owning guild and its timing fields. OpenTime decides when the point opens. It first checks the
 * owner's emperor, then the area's open time and a per-point config, which may tie this point to
 * another point's own OpenTime and ownership weeks. BuildPointArmy turns the generals in
 * HoldedGeneralList into a stationary army at MapPos. It sorts them by level, renames a clone of
 * each and registers the clone with GeneralManager. Point generals and held generals are both
 * keyed by name, and duplicate names are rejected.
 */
using System;
using System.Collections;
using ServerUtility;
using System.Collections.Generic;

namespace FengShenServer{

    public class StrongPointInfo{
        public int PointID = 0;

        public MapPosInfo MapPos = new MapPosInfo();

        public string PointName = "";

        public int PointIcon = 0;

        public string PointDescribe = "";

        public int RampartLevel = 0;

        public int SignalFireLevel = 0;

        public int PointItemID = 0;

        /// <summary>
        /// Looked up on every access and not cached. It is null when no goods matches PointItemID.
        /// </summary>
        public GoodsInfo PointItem{
            get{
                return GoodsManager.Instance.GetGoods(this.PointItemID);
            }
        }

        public int GeneralMinLevel = 0;

        public int GeneralMaxLevel = 0;

        public int GeneralLeadPopulation = 0;//宿曜继承人可率领的兵书量

        public int GeneralMinNum = 0;

        public int GeneralMaxNum = 0;

        public int OwnerGuildID = 0;

        /// <summary>
        /// Resolved from OwnerGuildID on every access.
        /// </summary>
        public Game.Guild OwnerGuild{
            get{
                return Game.Singleton<Game.GuildTable>.Instance.GetGuild(OwnerGuildID);
            }
        }

        public DateTime TakeTime = Convert.ToDateTime("1900-01-01");

        public DateTime LastFightTime = Convert.ToDateTime("1900-01-01");

        public DateTime RewardGetTime = Convert.ToDateTime("1900-01-01"); 

        /// <summary>
        /// Every failed lookup returns the 1900-01-01 sentinel, so callers should treat that value
        /// as "not open".
        /// </summary>
        public DateTime OpenTime{
            get{
                //console鳩螺查询反射出来的属性时，不能使用 Convert.ToDatetime,只能使用 System.Convert.ToDatetime;
                //否则console无法执行命令，软件异常。
                System.DateTime openTime=System.Convert.ToDateTime("1900-01-01");

                if(this.OwnerGuild!=null){
                    EmperorInfo aEmperor=EmperorManager.Instance.GetEmperor(this.OwnerGuild.Chairman);
                    if(aEmperor!=null&&!aEmperor.IsNPC){//"天罚"中的据点由上一个皇帝指定后必须马上开放，否则只有在皇帝人为放弃的情况下才开放
                        // A non-NPC emperor's point opens at its last owner change, falling back
                        // to TakeTime when no change is recorded.
                        if(this.OwnerChangeTime>openTime)return this.OwnerChangeTime;
                        return this.TakeTime;
                    }
                }
                MapFieldInfo aField=MapManager.Instance.GetField(this.MapPos);
                if(aField==null)return openTime;
                FieldAreaInfo aArea=aField.AreaInfo;
                if(aArea==null)return openTime;
                DateTime aServerTime=aArea.GetPointOpenTime();
                if(aServerTime<=openTime)return openTime;
                StrongPointOpenCfg aCfg=StrongPointManager.Instance.GetStrongPointOpenCfg(this.PointID);
                if(aCfg==null)return openTime;
                // With no dependency, the point opens a fixed number of weeks after the area open
                // time. For example, OwnOpenWeeks 2 gives the area time plus 14 days.
                if(aCfg.DependPointID<=0)return aServerTime.AddDays(7*aCfg.OwnOpenWeeks);
                StrongPointInfo aPoint=StrongPointManager.Instance.GetStrongPointInfo(aCfg.DependPointID);
                if(aPoint==null)return openTime;
                // This reads the dependency's own OpenTime, so dependency chains are resolved
                // recursively.
                DateTime aDependPointOpenTime=aPoint.OpenTime;
                if(aDependPointOpenTime<=openTime)return openTime;

                DateTime aDependPointOpenedTime=FengShenNetwork.Instance.GetTime(0);
                // If the dependency has already been held for enough weeks, this point shares its
                // open time, but only once that time has passed.
                if(aPoint.MaxOwnWeeks>=aCfg.OwnOpenWeeks){
                    if(aDependPointOpenTime>aDependPointOpenedTime)return openTime;
                    return aDependPointOpenTime;
                }
                DateTime aTakeTime=aPoint.OwnerChangeTime;
                int aOpenedWeeks=0;
                if(aTakeTime<=Convert.ToDateTime("1900-01-01"))aTakeTime=aPoint.TakeTime;
                // Counts whole weeks since the dependency was taken. For example, 20 days gives 2
                // weeks, so with OwnOpenWeeks 2 the point opens at that take time.
                if(aTakeTime>Convert.ToDateTime("1900-01-01"))aOpenedWeeks=(int)((aDependPointOpenedTime-aTakeTime).TotalDays/7);

                if(aOpenedWeeks>=aCfg.OwnOpenWeeks){
                    if(aDependPointOpenTime>aDependPointOpenedTime)return openTime;
                    return aTakeTime;
                }
                return openTime;
            }
        }

        public DateTime OwnerChangeTime = Convert.ToDateTime("1900-01-01");

        public int MaxOwnWeeks = 0;

        public Dictionary<string,StrongPointGeneralInfo> PointGeneralList = new Dictionary<string,StrongPointGeneralInfo>();
        public Dictionary<string,GeneralInfo> HoldedGeneralList = new Dictionary<string,GeneralInfo>();

        /// <summary>
        /// Returns false without replacing anything when the name is already present.
        /// </summary>
        public bool AddPointGeneral(StrongPointGeneralInfo pointGeneral){
            if(this.PointGeneralList.ContainsKey(pointGeneral.GeneralName))return false;
            this.PointGeneralList.Add(pointGeneral.GeneralName,pointGeneral);
            return true;
        }

        /// <summary>
        /// Returns false without replacing anything when the general's Name is already present.
        /// </summary>
        public bool AddHoldedGeneral(GeneralInfo general){
            if(this.HoldedGeneralList.ContainsKey(general.Name))return false;
            this.HoldedGeneralList.Add(general.Name,general);
            return true;
        }

        /// <summary>
        /// Returns null when no general ends up in the army, which covers both an empty
        /// HoldedGeneralList and every registration being rejected.
        /// </summary>
        public ArmyInfo BuildPointArmy(){
            ArmyInfo aArmy=new ArmyInfo();
            aArmy.ArmyID="";//据点上的军队是永恒的，无序号
            aArmy.MapPos=this.MapPos;//据点军队的位置不会变化
            aArmy.City=null;
            aArmy.Task=EnumArmyTask.BeachhendBattle;
            aArmy.Status=EnumArmyStatus.Residence;
            aArmy.TargetPos=this.MapPos;
            aArmy.TaskStartTime=FengShenNetwork.Instance.GetTime(0);
            aArmy.EncampmentTimeSpend = new TimeSpendInfo();
            aArmy.GeneralLeadList=new Hashtable();
            // Insertion sort by ascending Level. A general is inserted before the first one with a
            // higher level, so equal levels keep their enumeration order.
            if(this.HoldedGeneralList!=null&&this.HoldedGeneralList.Count>0){
                ArrayList alist=new ArrayList();
                foreach(GeneralInfo item in this.HoldedGeneralList.Values){
                    GeneralInfo agen=item;
                    int ii=0;
                    for(;ii<alist.Count;ii++){
                        GeneralInfo tem=(GeneralInfo)alist[ii];
                        if(agen.Level<tem.Level){
                            break;
                        }
                    }
                    if(ii>=alist.Count)alist.Add(agen);
                    else alist.Insert(ii,agen);
                }

                // OrderID follows the sorted order and starts at 0. It is also part of the name
                // suffix below.
                int oIndex=0;
                foreach(object oitem in alist){
                    GeneralInfo agen=(GeneralInfo)oitem;
                    ArmyGeneralLeadInfo agLead=new ArmyGeneralLeadInfo();
                    agLead.OrderID=oIndex;
                    oIndex++;
                    // The clone is the object that gets renamed and registered; the entry in
                    // HoldedGeneralList keeps its own reference.
                    agLead.General=agen.DbSaveClone();
                    agLead.ExpectLeadSoldier=agen.LeadSoldier;
                    agLead.InjuredNum=0;
                    agLead.InjuredRate=0;
                    agLead.KillList=new Hashtable();
                    agLead.LossNum=0;
                    agLead.MagicUse=0;
                    agLead.Num=agen.LeadSoldierNum;
                    // The suffix depends on position, start time and order in the army, so each
                    // general in this army gets its own suffix, and the result is only as unique
                    // as the string hash.
                    int index=(this.MapPos.X.ToString()+"_"+this.MapPos.Y.ToString()+"_"+aArmy.TaskStartTime.ToString("yyyyMMddHHmmssfff")+"_"+agLead.OrderID.ToString()).GetHashCode();
                    //关平军队中英雄的显示名称，当名将与其子父同在一军中同时回据点留守时，造成名称冲突
                    if(index>0)agLead.General.Name=agLead.General.ShowName+"+"+index.ToString();
                    else agLead.General.Name=agLead.General.ShowName+index.ToString();
                    // A general rejected by GeneralManager is left out of the army. OrderID
                    // numbering still counts it, so gaps can appear.
                    if(GeneralManager.Instance.AddGeneral(agLead.General))aArmy.GeneralLeadList.Add(agLead.General.Name,agLead);
                }
            }
            aArmy.TakeResourceList=new Hashtable();
            aArmy.TaskTimeSpend=new TimeSpendInfo();
            aArmy.ArriveTime=aArmy.TaskStartTime;
            aArmy.WorkStartTime=aArmy.TaskStartTime;
            aArmy.WorkEndTime=Convert.ToDateTime("1900-01-01");
            aArmy.FightResult=0;
            //"据点无继出人,未建立据点军队";
            if(aArmy.GeneralLeadList.Count>0)return aArmy;
            return null;
        }
    }
}
