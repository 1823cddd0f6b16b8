/*
 * Covers three parts: a city refresh message with its stream encoding, chest content lists loaded
 * from data tables, and equipment data derived from a goods record. The chest managers are
 * process-wide singletons. Each one turns table rows into ArrayLists grouped by ListID, which
 * GetItem later returns whole. EquipBaseInfo reads its part, quality, level and affix values from
 * the numbered Data fields of its GoodsInfo. It parses them to integers and falls back to fixed
 * defaults when Goods is null. Repair cost, hole count and forge bonuses are computed on each
 * access from those values and from ForgeLevel.
 */
using System;
using System.Collections;
using System.Data;
using ServerUtility;
using FengShenServer.Game;

namespace FengShenServer{
    public struct PtCityRefreshInfo{
        public int CityID;
        public byte Morale;
        public EnumChangeTrend MoraleChangeTrend;
        public byte Complain;
        public byte TaxRate;
        public int Gold;
        public int GoldUpperLimit;
        public int GoldOutput;
        public int GoldConsume;
        public PtCityResourceInfo CityResource;
        public string ServerTime;
        public int LairdTax;
        public int SlaveGold;

        /// <summary>
        /// Read consumes the same fields in exactly this order. Changing, adding or reordering one
        /// side without the other shifts every later field on the wire.
        /// </summary>
        public static void Write(VirtualWorld.InStream ins,PtCityRefreshInfo v){
            ins.WriteInt(v.CityID);
            ins.WriteByte(v.Morale);
            METHOD.EnumChangeTrend_Write(ins,v.MoraleChangeTrend);
            ins.WriteByte(v.Complain);
            ins.WriteByte(v.TaxRate);
            ins.WriteInt(v.Gold);
            ins.WriteInt(v.GoldUpperLimit);
            ins.WriteInt(v.GoldOutput);
            ins.WriteInt(v.GoldConsume);
            PtCityResourceInfo.Write(ins,v.CityResource);
            ins.WriteString(v.ServerTime);
            ins.WriteInt(v.LairdTax);
            ins.WriteInt(v.SlaveGold);
        }
        public static void Read(VirtualWorld.OutStream os,out PtCityRefreshInfo v){
            v=new  PtCityRefreshInfo();
            v.CityID=os.ReadInt();
            v.Morale=os.ReadByte();
            METHOD.EnumChangeTrend_Read(os,out v.MoraleChangeTrend);
            v.Complain=os.ReadByte();
            v.TaxRate=os.ReadByte();
            v.Gold=os.ReadInt();
            v.GoldUpperLimit=os.ReadInt();
            v.GoldOutput=os.ReadInt();
            v.GoldConsume=os.ReadInt();
            PtCityResourceInfo.Read(os,out v.CityResource);
            v.ServerTime=os.ReadString();
            v.LairdTax=os.ReadInt();
            v.SlaveGold=os.ReadInt();
        }
    }

    #region Chest
    public class GoodsChestRdmInfo{
        public int ListID = 0;
        public int StartRate = 0;
        public int EndRate = 0;
        public ArrayList ChestList;
    }

    public class GoodsChestListInfo{
        public int ListID = 0;
        public GoodsInfo Goods = null;
        public int Num = 0;
    }

    public class GoodsChestListInfoManager{
        public static GoodsChestListInfoManager Instance{
            get{return _instance;}
        }

        /// <summary>
        /// Returns false only for a null table. A table with no usable rows still returns true.
        /// Rows whose goods ID does not resolve, or whose Num is not positive, are skipped. Calling
        /// Init again appends to the existing lists.
        /// </summary>
        public bool Init(DataTable dt){
            if(dt != null){
                {
                    for(int i = 0; i < dt.Rows.Count; i++){
                                GoodsChestListInfo items = new GoodsChestListInfo(); 
                                items.ListID = HTBaseFunc.NullToInt(dt.Rows[i]["ListID"]);
                                int goodsID = HTBaseFunc.NullToInt(dt.Rows[i]["GoodsID"]);
                                items.Goods = GoodsManager.Instance.GetGoods(goodsID);
                                items.Num = HTBaseFunc.NullToInt(dt.Rows[i]["Num"]);
                                if(items.Goods != null && items.Num > 0)this.AddItem(items);
                    }
                }
                return true;
            }
            else{
                SvLogger.Error("GoodsChestListInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }
        /// <summary>
        /// Maps a ListID to an ArrayList of entries in row order.
        /// </summary>
        private Hashtable _openList = new Hashtable();

        public void AddItem(GoodsChestListInfo item){
            // The Hashtable indexer yields null for an unknown key, which is the signal to create
            // the list.
            ArrayList alist=(ArrayList)this._openList[item.ListID];
            if(alist==null){
                alist=new ArrayList();
                this._openList.Add(item.ListID,alist);
            }
            alist.Add(item);
        }

        /// <summary>
        /// Returns null for an unknown listID, not an empty list.
        /// </summary>
        public ArrayList GetItem(int listID){
            return (ArrayList)this._openList[listID];
        }

        /// <summary>
        /// Created when the type initializes, so Instance is never null.
        /// </summary>
        private static GoodsChestListInfoManager _instance = new GoodsChestListInfoManager();
    }

    public class GeneralChestRdmInfo{
        public int ListID=0;
        public int StartRate=0;
        public int EndRate=0;
        public ArrayList ChestList;
    }


    public class GeneralChestListInfo{
        public int ListID=0;
        public string GeneralName="";
    }

    public class GeneralChestListInfoManager{
        public static GeneralChestListInfoManager Instance{
            get{return _instance;}
        }
        /// <summary>
        /// Unlike the goods manager, no row is filtered here. Every row is added, even one with an
        /// empty GeneralName.
        /// </summary>
        public bool Init(DataTable dt){
            if(dt!=null){
                {
                    for(int i=0;i<dt.Rows.Count;i++){
                        GeneralChestListInfo items=new GeneralChestListInfo();
                        items.ListID=HTBaseFunc.NullToInt(dt.Rows[i]["ListID"]);
                        items.GeneralName=HTBaseFunc.NullToStr(dt.Rows[i]["GeneralName"]);
                        AddItem(items);
                    }
                }
                return true;
            }
            else{
                SvLogger.Error("GeneralChestListInfoManager Init Fail : Cannot init with empty datatable.");
                return false;
            }
        }
        private Hashtable _openList=new Hashtable();

        public void AddItem(GeneralChestListInfo item){
            ArrayList alist=(ArrayList)this._openList[item.ListID];
            if(alist==null){
                alist=new ArrayList();
                this._openList.Add(item.ListID,alist);
            }
            alist.Add(item);
        }
        public ArrayList GetItem(int listID){
            return (ArrayList)this._openList[listID];
        }
        private static GeneralChestListInfoManager _instance=new GeneralChestListInfoManager();
    }
    #endregion
    
    public class EquipBaseInfo{
        public int EquipUniqueID = 0;
        public int GoodsID = 0;
        public GoodsInfo Goods = null;
        public int ForgeLevel = 0;
        public int Endure = 0;
        public int CurrMaxEndure = 0;
        public bool GiftCertificateOpen = false;

        /// <summary>
        /// Each of these properties parses one Data field of Goods. Without Goods they return fixed
        /// defaults: part 1, quality 1, profession 9, endure 0, need level 9, max forge 0.
        /// </summary>
        public int EquipPart{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data1);
                else return 1;
            }
        }
        public int EquipQuality{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data2);
                else return 1;
            }
        }
        public int EquipProfessionType{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data3);
                else return 9;
            }
        }
        public int EquipEndure{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data4);
                else return 0;
            }
        }
        public int EquipNeedLevel{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data5);
                else return 9;
            }
        }
        public int MaxForgeLevel{
            get{
                if(this.Goods!=null)return HTBaseFunc.StringToInt32(this.Goods.Data6);
                else return 0;
            }
        }
        /// <summary>
        /// One hole opens at each forge threshold of 4, 7 and 10. For example, ForgeLevel 8 gives 2
        /// holes, and anything from 10 up gives 3.
        /// </summary>
        public int CurrHoleNum{
            get{
                int iCount=0;
                if(this.ForgeLevel>=4)iCount++;//洗练
                if(this.ForgeLevel>=7)iCount++;//洗练
                if(this.ForgeLevel>=10)iCount++;//洗练
                return iCount;
            }
        }
        /// <summary>
        /// Cost is base × (need level + 5, plus 100 more at quality 5 or higher) × (10 + 2 ×
        /// ForgeLevel) × missing endurance × 0.06, truncated to int. Example: quality 2 (base 15),
        /// need level 20, ForgeLevel 3, CurrMaxEndure 100, Endure 90 gives 15 × 25 × 16 × 10 × 0.06
        /// = 3600.
        /// </summary>
        public int RepairNeedGold{
            get{
                double doubBasePrice=0;
                // A quality outside 1–5 leaves the base at 0, so the repair cost becomes 0.
                switch(this.EquipQuality){
                                case 1:doubBasePrice=10;break;
                                case 2:doubBasePrice=15;break;
                                case 3:doubBasePrice=20;break;
                                case 4:doubBasePrice=30;break;
                                case 5:doubBasePrice=40;break;
                };
                int iLevel=this.EquipNeedLevel+5+(this.EquipQuality>=5?100:0);
                int iForge=10+this.ForgeLevel*2;
                // Endure above CurrMaxEndure counts as nothing missing, not a negative amount.
                int iEndure=Math.Max(0,this.CurrMaxEndure-this.Endure);
                double doubPrice= doubBasePrice*iLevel*iForge*iEndure*0.06;
                return (int)Math.Max(0,doubPrice);
            }
        }

        /// <summary>
        /// Always 1, whatever the equipment.
        /// </summary>
        public int RevampNeedMoney{
            get{
                //洗练费用１RMB请购「洗练的羊皮卷」1张：1元，物品编号34899
                return 1;
            }

        }

        /// <summary>
        /// Cache for the first socketed gem's goods. It is read and refreshed only through
        /// HoleGemGoods1.
        /// </summary>
        private GoodsInfo _holeGemGoods1=null;
        public GoodsInfo HoleGemGoods1{
            get{
                // Cached goods are reloaded only when the socketed gem ID changes, and anything
                // that is not an EquipGem is dropped to null. An empty socket clears the cache.
                if(this.HoleGem1>0&&(this._holeGemGoods1==null||this._holeGemGoods1.GoodsID!=this.HoleGem1)){
                    this._holeGemGoods1=GoodsManager.Instance.GetGoods(this.HoleGem1);
                    if(this._holeGemGoods1!=null&&this._holeGemGoods1.GoodsClass!=EnumGoodsClass.EquipGem)this._holeGemGoods1=null;
                }
                if(this.HoleGem1<=0)this._holeGemGoods1=null;
                return this._holeGemGoods1;
            }
        }
        public int HoleGem1 = 0;
        
        private GoodsInfo _holeGemGoods2=null;
        /// <summary>
        /// Same lookup and caching rule as HoleGemGoods1, applied to the second socket.
        /// </summary>
        public GoodsInfo HoleGemGoods2{
            get{
                if(this.HoleGem2>0&&(this._holeGemGoods2==null||this._holeGemGoods2.GoodsID!=this.HoleGem2)){
                    this._holeGemGoods2=GoodsManager.Instance.GetGoods(this.HoleGem2);
                    if(this._holeGemGoods2!=null&&this._holeGemGoods2.GoodsClass!=EnumGoodsClass.EquipGem)this._holeGemGoods2=null;
                }
                if(this.HoleGem2<=0)this._holeGemGoods2=null;
                return this._holeGemGoods2;
            }
        }
        public int HoleGem2 = 0;
        
        private GoodsInfo _holeGemGoods3=null;
        /// <summary>
        /// Same lookup and caching rule as HoleGemGoods1, applied to the third socket.
        /// </summary>
        public GoodsInfo HoleGemGoods3{
            get{
                if(this.HoleGem3>0&&(this._holeGemGoods3==null||this._holeGemGoods3.GoodsID!=this.HoleGem3)){
                    this._holeGemGoods3=GoodsManager.Instance.GetGoods(this.HoleGem3);
                    if(this._holeGemGoods3!=null&&this._holeGemGoods3.GoodsClass!=EnumGoodsClass.EquipGem)this._holeGemGoods3=null;
                }
                if(this.HoleGem3<=0)this._holeGemGoods3=null;
                return this._holeGemGoods3;
            }
        }
        public int HoleGem3 = 0;
        
        private GoodsInfo _equipSuit=null;
        /// <summary>
        /// Parts with Data1 "6" never get a suit. The suit ID in Data17 is parsed with a "0"
        /// prefix, and any parse exception is swallowed, which leaves the ID at 0. A suit goods is
        /// looked up only when the ID is positive and differs from the cached one, and it is kept
        /// only if its class is EquipSuit.
        /// </summary>
        public GoodsInfo EquipSuit{
            get{
                //1:衣服；2:头盔；3:鞋子；4:武器；5:饰品；6:坐骑
                if(this.Goods!=null&&this.Goods.Data1!="6"&&this.Goods.Data17!=""){
                    int iEquipSuitID=0;
                    try{
                        iEquipSuitID=HTBaseFunc.StringToInt32("0"+this.Goods.Data17);
                    }catch{}
                    if(iEquipSuitID>0&&(this._equipSuit==null||this._equipSuit.GoodsID!=iEquipSuitID)){
                        this._equipSuit=GoodsManager.Instance.GetGoods(iEquipSuitID);
                        if(this._equipSuit!=null&&this._equipSuit.GoodsClass!=EnumGoodsClass.EquipSuit)this._equipSuit=null;
                    }
                }
                return this._equipSuit;
            }
        }
        public bool isTie=false;
        /// <summary>
        /// pos 1–5 selects the stat pairs Data7/8, Data9/10, Data11/12, Data13/14 and Data15/16.
        /// Part 5 and any other pos keep the base obj and val at 0, but the forge bonus below is
        /// still added to val.
        /// </summary>
        public void GetImprove(int pos, out int obj, out int val){
            obj = 0;
            val = 0;
            if(this.Goods != null && this.EquipPart != 5){
                switch(pos){
                                case 1:obj = HTBaseFunc.StringToInt32(("0" + this.Goods.Data7));
                                val = HTBaseFunc.StringToInt32(("0" + this.Goods.Data8));break;
                                case 2:obj = HTBaseFunc.StringToInt32(("0" + this.Goods.Data9));
                                val = HTBaseFunc.StringToInt32(("0" + this.Goods.Data10));break;
                                case 3:obj = HTBaseFunc.StringToInt32(("0" + this.Goods.Data11));
                                val = HTBaseFunc.StringToInt32(("0" + this.Goods.Data12));break;
                                case 4:obj = HTBaseFunc.StringToInt32(("0" + this.Goods.Data13));
                                val = HTBaseFunc.StringToInt32(("0" + this.Goods.Data14));break;
                                case 5:obj = HTBaseFunc.StringToInt32(("0" + this.Goods.Data15));
                                val = HTBaseFunc.StringToInt32(("0" + this.Goods.Data16));break;
                            }
            }
            // Rows are ForgeLevel 1–10 and columns are quality 1–5. Each cell is the bonus added
            // to val.
            int[,] t = new int[10, 5]{
                {1,1,1,2,2},
                {2,2,2,4,4},
                {3,3,3,6,6},
                {4,4,5,8,8},
                {6,6,7,11,12},
                {8,8,9,14,16},
                {10,10,12,17,20},
                {13,13,15,21,26},
                {16,16,19,25,32},
                {19,19,23,29,38}
            };
            // Example: ForgeLevel 3 at quality 4 reads row 2, column 3, so val grows by 6. A
            // ForgeLevel of 0 or less, or above 15, adds nothing.
            if(this.ForgeLevel > 0 && this.ForgeLevel <= 10 && this.EquipQuality >= 1 && this.EquipQuality <= 5)
                val = val + t[this.ForgeLevel-1,this.EquipQuality - 1];
            // Above level 10, the level-10 value grows by 20% per extra level with integer
            // division. Quality 5 at ForgeLevel 12 gives 38 + 38 × 20 × 2 / 100 = 38 + 15 = 53.
            if(this.ForgeLevel > 10 && this.ForgeLevel <= 15){
                int n = t[9,this.EquipQuality-1] ;
                val = val + (n  + n * 20 *(this.ForgeLevel-10) / 100);
            }
        }
        
        /// <summary>
        /// Data19 holds "id=value". When the id equals effectID, the value is added to
        /// effectParam1. Only effectParam1 can become nonzero here; the two condition strings are
        /// not read.
        /// </summary>
        public void GetEquipEffectProp(int effectID, string effectCond1, string effectCond2, out int effectParam1, out int effectParam2){
            effectParam1=0;
            effectParam2=0;
            if(this.Goods!=null){
                if(this.Goods.Data19!=""){//装备发光
                    string tmpEffct=HTBaseFunc.DepartStr(this.Goods.Data19,"=",0);
                    string tmpEffVal=HTBaseFunc.DepartStr(this.Goods.Data19,"=",1);
                    if(HTBaseFunc.StringToInt32("0"+tmpEffct)==effectID){
                        effectParam1+=HTBaseFunc.StringToInt32("0"+tmpEffVal);
                    }
                }
            }	
        }
    }
}
