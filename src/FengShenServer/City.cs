/*
 * Holds one city's saved state: the official building and the rampart each have their own level,
 * status, start time, spend and timer ID, alongside the city's indices and a table of resources
 * keyed by NamedID. DbSaveClone builds a separate object for saving. The copy gets its own
 * resource table, filled with per-resource clones, while referenced objects such as the spend
 * records and ResourceItem are assigned as they are. AddResource and GetResource share the same
 * table and create or read it lazily, so a city with no resources keeps a null table.
 */
using System;
using System.Linq;
using System.Collections;
using ServerUtility;

namespace FengShenServer{
    public class CityBaseInfo{

        public int OfficialLevel = 0;

        public EnumBuildStatus OfficialBuildStatus = EnumBuildStatus.Normal;

        /// <summary>
        /// All build start times default to 1900-01-01, the same placeholder date used across these
        /// types.
        /// </summary>
        public DateTime OfficialBuildStartTime = Convert.ToDateTime("1900-01-01");

        public TimeSpendInfo OfficialBuildSpend;

        public long OfficialBuildTimerID = -1;

        public int RampartLevel = 0;

        public EnumBuildStatus RampartBuildStatus = EnumBuildStatus.Normal;
        
        public DateTime RampartBuildStartTime = Convert.ToDateTime("1900-01-01");
        
        public TimeSpendInfo RampartBuildSpend;
        
        public long RampartBuildTimerID = -1;

        //指数
        public double Morale = 0;
        //指数
        public double Complain = 0;
        //指数，百分比
        public int TaxRate = 0;
        //指数，千人为单位
        public double Population = 0;
        //指数，单位 两
        private double _Gold = 0;
        /// <summary>
        /// The setter stores any value as given, including negatives; no clamping happens here.
        /// </summary>
        public double Gold{
            get{return _Gold;}
            set{
                this._Gold=value;
            }

        }
        //指数,大于或等于0
        public int FeteNum=0;

        public Hashtable ResourceList=null;

        /// <summary>
        /// The copy is disconnected only at the table level: adding or removing resources on it
        /// leaves this city's table untouched.
        /// </summary>
        public CityBaseInfo DbSaveClone(){
            CityBaseInfo city=new CityBaseInfo();
            city.OfficialLevel=this.OfficialLevel;
            city.OfficialBuildStatus=this.OfficialBuildStatus;
            city.OfficialBuildStartTime=this.OfficialBuildStartTime;
            city.OfficialBuildSpend=this.OfficialBuildSpend;
            city.OfficialBuildTimerID=this.OfficialBuildTimerID;
            city.RampartLevel=this.RampartLevel;
            city.RampartBuildStatus=this.RampartBuildStatus;
            city.RampartBuildStartTime=this.RampartBuildStartTime;
            city.RampartBuildSpend=this.RampartBuildSpend;
            city.RampartBuildTimerID=this.RampartBuildTimerID;
            city.Morale=this.Morale;
            city.Complain=this.Complain;
            city.TaxRate=this.TaxRate;
            city.Population=this.Population;
            city.Gold=this.Gold;
            city.FeteNum=this.FeteNum;
            // A null table stays null in the copy, not an empty table.
            if(this.ResourceList==null)city.ResourceList=null;
            else{
                city.ResourceList=new Hashtable();
                foreach(CityResourceInfo resource in this.ResourceList.Values){
                    // Keys are rebuilt from each entry's ResourceItem.NamedID, so the copy is
                    // keyed the same way AddResource keys the original.
                    city.ResourceList.Add(resource.ResourceItem.NamedID,resource.DbSaveClone());
                }
            }
            return city;
        }

        /// <summary>
        /// Returns false for null input or for a NamedID already present. An existing entry is
        /// never replaced, so the first resource added for an ID wins.
        /// </summary>
        public bool AddResource(CityResourceInfo resource){
            if(resource != null){
                if(this.ResourceList==null)this.ResourceList=new Hashtable();
                if(this.ResourceList.Contains(resource.ResourceItem.NamedID))return false;
                this.ResourceList.Add(resource.ResourceItem.NamedID,resource);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null when the table was never created or has no entry for the ID, so callers
        /// must check the result.
        /// </summary>
        public CityResourceInfo GetResource(EnumNamed resourceNamedID){
            if(this.ResourceList!=null){
                if(this.ResourceList.Contains(resourceNamedID))
                    return (CityResourceInfo)this.ResourceList[resourceNamedID];
            }
            return null;
        }
    }

    /// <summary>
    /// One resource held by a city. Num is the amount and WorkOpenRate defaults to 100.
    /// </summary>
    public class CityResourceInfo{

        public ResourceInfo ResourceItem = null;

        public double Num = 0;

        public int WorkOpenRate = 100;

        /// <summary>
        /// ResourceItem is shared by reference with the clone; only Num and WorkOpenRate are
        /// copied.
        /// </summary>
        public CityResourceInfo DbSaveClone(){
            CityResourceInfo resource=new CityResourceInfo();
            resource.ResourceItem=this.ResourceItem;
            resource.Num=this.Num;
            resource.WorkOpenRate=this.WorkOpenRate;
            return resource;
        }
    }

    /// <summary>
    /// Build state for one building slot. Position is -1 and BuildTimerID is -1 by default.
    /// </summary>
    public class CityBuildInfoBase{

        public int Position = -1;

        public int Level = 0;

        public EnumBuildStatus BuildStatus = EnumBuildStatus.Normal;

        public DateTime BuildStartTime = Convert.ToDateTime("1900-01-01");
        
        public TimeSpendInfo BuildSpend;

        public long BuildTimerID = -1;

        //"设施已创建计时器（服务端无需）"
        public BuildItemInfo BuildItem = null;
    }

    public class CityManageBuildInfo : CityBuildInfoBase{

        //"操作数据";
        public string OperData = "";
    }
}
