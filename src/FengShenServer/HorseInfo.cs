/*
 * Unpacks a horse goods record into flat stat fields. InitInfo copies the basic fields, walks
 * Data7 as ";"-separated "type=amount" entries, and reads Data8 as a "min;max" pair.
 */
using ServerUtility;

namespace FengShenServer
{
    public class HorseInfo
    {
        public int GoodsId = 0;                    // 物品ID   
        public string horseName = "";
        public int horseType = -1;
        public int horseQuality = 0;
        public int ProfessionType = 0;
        public int NeedLevel = 0;
        public int interiorAdd = 0;
        public int forceAdd = 0;
        public int brainsAdd = 0;
        public int speedAdd = 0;
        public int reinforceSoldierID = 0;
        public int reinforceScale = 0;
        public int getMinRmd = 0;
        public int getMaxRmd = 0;
        public int currEndure = 0;
        public int endure = 100;
        public int armyAttackAdd = 0;
        public int armyDefendAdd = 0;
        public int armyLifeAdd = 0;
        public int GeneralCommand = 0;
        public bool isTie = false;
        /// <summary>
        /// Fields whose type is absent from Data7 are not reset, and neither is isTie, so reusing
        /// an object keeps values from the previous call. endure is always set back to 100, and
        /// currEndure comes from Data4.
        /// </summary>
        public void InitInfo(GoodsInfo horseInfo)
        {
            GoodsId = horseInfo.GoodsID;
            horseName = horseInfo.GoodsName;
            horseType = HTBaseFunc.StringToInt32(horseInfo.Data1);
            horseQuality = HTBaseFunc.StringToInt32(horseInfo.Data2);
            ProfessionType = HTBaseFunc.StringToInt32(horseInfo.Data3);
            NeedLevel = HTBaseFunc.StringToInt32(horseInfo.Data5);
            string DataInfo = horseInfo.Data7;
            int currPos = 0;
            string currAttr = "";
            // currPos == 0 forces the first pass; after that the loop ends at the first empty
            // entry.
            while (currPos == 0 || currAttr != "")
            {
                currAttr = HTBaseFunc.DepartStr(DataInfo, ";", currPos);
                if (currAttr != "")
                {
                    int currAddType = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(currAttr, "=", 0));
                    int addNum = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(currAttr, "=", 1));
                    // A later entry for the same type overwrites an earlier one, and types outside
                    // 1 to 8 are ignored. Example: "1=20;3=15" sets interiorAdd to 20 and forceAdd
                    // to 15.
                    switch (currAddType)
                    {
                        case 1:
                            interiorAdd = addNum;
                            break;
                        case 2:
                            brainsAdd = addNum;
                            break;
                        case 3:
                            forceAdd = addNum;
                            break;
                        case 4:
                            speedAdd = addNum;
                            break;
                        case 5:
                            armyAttackAdd = addNum;
                            break;
                        case 6:
                            armyDefendAdd = addNum;
                            break;
                        case 7:
                            armyLifeAdd = addNum;
                            break;
                        case 8:
                            GeneralCommand = addNum;
                            break;
                    }
                }
                currPos++;
            }
            DataInfo = horseInfo.Data8;
            // Example: Data8 "5;12" gives getMinRmd 5 and getMaxRmd 12.
            getMinRmd = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(DataInfo, ";", 0));
            getMaxRmd = HTBaseFunc.StringToInt32(HTBaseFunc.DepartStr(DataInfo, ";", 1));
            reinforceSoldierID = HTBaseFunc.StringToInt32(horseInfo.Data9);
            reinforceScale = HTBaseFunc.StringToInt32(horseInfo.Data10);
            currEndure = HTBaseFunc.StringToInt32(horseInfo.Data4);
            endure = 100;
        }
    }
}
