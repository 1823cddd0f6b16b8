/*
 * Credits goods that an army brings back from a map field, and starts the timed search of a field.
 * SaveFallGoods turns a goods-ID-to-count map into one string and credits it to the emperor's bag.
 * It sends the new bag entries to the player, may broadcast flagged items to the chat server, and
 * returns an XML report fragment. AddArmyLookForFieldTimer checks that the target field belongs to
 * one of the emperor's cities and that the army is searching. It then either registers a timer for
 * WorkEndTime and queues two database updates, or finishes the search at once; the database
 * callbacks only log failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using ServerUtility;
using FengShenProtocolServer;
using MallCallback = FengShenProtocolServer.MallCallback;

namespace FengShenServer
{
    public partial class EmperorInfo
    {
        /// <summary>
        /// Credits cimeliaOpenList (goods ID to count) to the army's emperor. bLookFor picks the
        /// add-type code and the texts for searching rather than gathering, and bShowDoc picks the
        /// report's opening text. With an empty list nothing is credited, fallGoodsReport is empty
        /// and a fresh ErrInfo is returned.
        /// </summary>
        private ErrInfo SaveFallGoods(ArmyInfo army, MapFieldInfo targetField, Dictionary<int, int> cimeliaOpenList, bool bShowDoc, bool bLookFor, out string fallGoodsReport)
        {
            ErrInfo errInfo = new ErrInfo();
            // 背包增加物品
            if (cimeliaOpenList.Count > 0)
            {
                ArrayList goodsList = new ArrayList();

                // 增加物品到玩家背包
                string goodsIDNums = "";
                foreach (KeyValuePair<int, int> kv in cimeliaOpenList)
                {
                    // Entries are joined as key=value with semicolons in dictionary order, so
                    // {101:2, 205:1} becomes "101=2;205=1".
                    if (goodsIDNums != "") goodsIDNums += ";";
                    goodsIDNums += kv.Key.ToString() + "=" + kv.Value.ToString();
                }
                // Both branches credit the same string; only the add-type code differs.
                if(!bLookFor)
                    errInfo = PlayerInfo.ReceiptMoreBagGoods(army.City.Emperor.UserID, goodsIDNums, false, (int)EnumGoodsAddOrReduceType.EGAORT_GatherMapAward, out goodsList);
                else
                    errInfo = PlayerInfo.ReceiptMoreBagGoods(army.City.Emperor.UserID, goodsIDNums, false, (int)EnumGoodsAddOrReduceType.EGAORT_LookForResource, out goodsList);

                // Only when crediting succeeds are the client notified and the broadcast sent; the
                // report below is built either way from whatever goodsList holds.
                if (errInfo.ErrCode == 0)
                {
                    string fallGoodsMsg = "";
                    PtBagGoodsList ptGoodsList = new PtBagGoodsList();
                    if (goodsList != null)
                    {
                        // Each returned bag entry is converted for the client, and entries whose
                        // goods have NeedBroad equal to Yes also append "name*count" to the
                        // broadcast text.
                        foreach (PlayerBagGoodsInfo bagGoods in goodsList)
                        {
                            ptGoodsList.Add(FengShenNetwork.Instance.ConvertBagGoodsInfo(bagGoods));
                            // 藏宝图广播
                            if (bagGoods.Goods != null && bagGoods.Goods.NeedBroad == (int)EnumReturn.Yes)
                            {
                                if (fallGoodsMsg != "") fallGoodsMsg += "，";
                                // The broadcast count is the requested amount, read from
                                // cimeliaOpenList by GoodsID rather than from bagGoods.Num. Each
                                // returned GoodsID must be a key there, or the dictionary indexer
                                // throws.
                                fallGoodsMsg += string.Format("{0}*{1}个", bagGoods.Goods.GoodsName, HTBaseFunc.NullToInt(cimeliaOpenList[bagGoods.GoodsID]));
                            }
                        }
                    }

                    // 通知发生变化的领主
                    PlayerInfo player = PlayerManager.Instance.GetPlayer(army.City.Emperor.UserID);
                    // The bag update is sent only when GetPlayer returns a player; the goods are
                    // credited whether or not one is found.
                    if (player != null) FengShenNetwork.Instance.SvSendMsg(player.SessionID, MallCallback.SendCallback.OnReceiveBagGoods(ptGoodsList));

                    // 调用成功
                    string desc = StringConfig.Instance.GetString("350");
                    // desc is the last argument of the broadcast format and is chosen by bLookFor.
                    if (bLookFor) desc = StringConfig.Instance.GetString("351");
                    // 藏宝图广播
                    if (fallGoodsMsg != "")
                    {
                        // A broadcast happens only if at least one credited item is flagged for
                        // it.
                        SvLogger.Debug("SaveFallGoods emperorName = {0}, fallgoodsInfo = {1}.", army.City.Emperor.EmperorName, fallGoodsMsg);
                        // Arguments 0 to 4 of format string 352 are the emperor name, field level,
                        // field type name, the joined item list and desc.
                        fallGoodsMsg = String.Format(StringConfig.Instance.GetString("352"), 
                            army.City.Emperor.EmperorName, targetField.Level, targetField.FieldTypeName, fallGoodsMsg, desc);

                        // 广播世界公告
                        if (FengShenNetwork.Instance.GetChatServerSessionID() >= 0)
                            FengShenNetwork.Instance.SvSendMsg(FengShenNetwork.Instance.GetChatServerSessionID(), ChatProtocolClient.ChatRequest.SendRequest.OnSendChat(StringConfig.Instance.GetString("1"), -1, "0" + fallGoodsMsg));
                    }
                }

                // Holds one Result element with Value 3, whose text depends on bShowDoc and
                // bLookFor, then one FallDownGoods element per credited entry.
                string bufXml = "";
                // 是否需要显示叙述信息
                if (bShowDoc)
                {
                    // 采集藏宝图叙述
                    if(!bLookFor)
                    { 
                        bufXml += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("354") + "</Result>";
                    } 
                    // 勘探资源叙述
                    else { 
                        bufXml += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("356") + "</Result>";
                    }
                }
                else
                {
                    // Without bShowDoc, gathering and searching use the same text.
                    bufXml += "\n<Result Value=\"3\">" + StringConfig.Instance.GetString("357") + "</Result>";
                }

                // If nothing came back in goodsList, the report is empty and the Result line built
                // above is dropped.
                if (goodsList != null && goodsList.Count > 0)
                {
                    foreach (PlayerBagGoodsInfo bagGoods in goodsList)
                    {
                        // Here the count is bagGoods.Num from the bag entry, while the broadcast
                        // used the requested count.
                        bufXml += String.Format("\n<FallDownGoods><Item GoodsID=\"{0}\" GoodsName=\"    {1}\" Num=\"{2}\"/></FallDownGoods>", 
                            bagGoods.GoodsID, bagGoods.Goods.GoodsName, bagGoods.Num);
                    }
                    fallGoodsReport = bufXml;
                }
                else
                {
                    fallGoodsReport = "";
                }
            }
            else
            {
                fallGoodsReport = "";
            }
            return errInfo;
        }

        /// <summary>
        /// Callback for the field-state update queued in AddArmyLookForFieldTimer. FinishParams
        /// holds the city and then the army, in the order of the array built there, and only
        /// failures are logged.
        /// </summary>
        private void OnUpdateFieldStatesFinish(DbAccessItem dbAccessItem)
        {
            PlayerCityInfo city = (PlayerCityInfo)dbAccessItem.FinishParams[0];
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0) {
                SvLogger.Debug("UpdateFieldStatesFinish Fail: cityID = {0}, FieldPosX = {1}, FieldPosY = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    city.CityID, army.TargetPos.X, army.TargetPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        private void OnSaveArmyExploreFinish(DbAccessItem dbAccessItem)
        {
        }

        /// <summary>
        /// Callback for the army-state update. FinishParams holds the army and the TargetPos passed
        /// when the update was queued, and only failures are logged.
        /// </summary>
        private void OnUpdateArmyStatesFinish(DbAccessItem dbAccessItem)
        {
            ArmyInfo army = (ArmyInfo)dbAccessItem.FinishParams[0];
            MapPosInfo fieldPos = (MapPosInfo)dbAccessItem.FinishParams[1];
            if (dbAccessItem.Result.ErrCode != 0)
            {
                SvLogger.Debug("UpdateArmyStatesFinish Fail : armyID = {0}, FieldPosX = {1}, FieldPosY = {2}, ErrCode = {3}, ErrMsg = {4}.",
                    army.ArmyID, fieldPos.X, fieldPos.Y, dbAccessItem.Result.ErrCode, dbAccessItem.Result.ErrMsg);
            }
        }

        /// <summary>
        /// Returns the timer ID when a timer is registered. Returns -1 when the field is unknown,
        /// not in one of the emperor's cities, the army is not in LookForField status, or the
        /// search finishes at once. If AddTimer itself returns -1, that value is returned with no
        /// refresh and no database writes.
        /// </summary>
        public long AddArmyLookForFieldTimer(ArmyInfo army, bool canImmediateFinish)
        {
            long ret = -1;

            MapFieldInfo tempMapFieldInfo = MapManager.Instance.GetField(army.TargetPos);
            if (tempMapFieldInfo == null)
            {
                SvLogger.Error("AddArmyExploreFieldTimer Error: mapFieldInfo == null: UserID = {0}, targetPosX = {1}, targetPosY = {2}.", army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);
                return ret;
            } 
            
            // 判断该领地是否属于某个玩家
            PlayerCityInfo playerCity = army.City.Emperor.GetCity(tempMapFieldInfo.CityID);
            // GetCity is asked on the army's own emperor, so the field counts only when its CityID
            // resolves to one of this emperor's cities.
            if (playerCity != null)
            {
                // The hold time is the whole planned work span, not the time still remaining.
                TimeSpan ts = army.WorkEndTime - army.WorkStartTime;
                // TotalHours is the whole span in hours, truncated, so a span of 1 day 2 hours
                // gives 26, and any span under one hour gives 0.
                int gatherHoldTime = (int)ts.TotalHours;

                if (army.Status == EnumArmyStatus.LookForField)
                {
                    // A timer is set when WorkEndTime is later than GetTime(0), or whenever
                    // canImmediateFinish is false. Only a passed end time with canImmediateFinish
                    // true finishes at once.
                    if (army.WorkEndTime > FengShenNetwork.Instance.GetTime(0) || !canImmediateFinish)
                    {
                        // At WorkEndTime the timer calls ArmyLookForFieldFinish with city, hold
                        // hours and army, and its ID is stored on the army.
                        army.TaskTimerID = SortedParamTimer.GetInstance().AddTimer(ArmyLookForFieldFinish, army.WorkEndTime, new object[] { playerCity, gatherHoldTime, army });
                        if (army.TaskTimerID != -1)
                        {
                            // The client gets the army info and the field refresh before the
                            // database writes are queued. The writes run asynchronously, and their
                            // results reach only the logging callbacks.
                            ArmyManager.Instance.SendArmyInformation(army.City.Emperor, army);

                            RefreshMapFieldToPlayer(army.City.Emperor.UserID, tempMapFieldInfo);

                            SvLogger.Debug("RefreshMapFieldToPlayer Done : UserID = {0}, PosX = {1}, PosY = {2}.",
                                army.City.Emperor.UserID, army.TargetPos.X, army.TargetPos.Y);

                            {
                                // The field row is keyed by city and target position and gets the
                                // start time, the hold time in whole hours and a fixed gather
                                // status code.
                                ArrayList dbAccessList = new ArrayList();

                                // 更新领地状态
                                string sql = string.Format("update cityfieldinfo set GatherStatus = 3, GatherStartTime = '{0}', GatherHoldTime = {1} where CityID = {2} and PosX = {3} and PosY = {4}",
                                    army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"), gatherHoldTime, playerCity.CityID, army.TargetPos.X, army.TargetPos.Y);
                                DbAccessItem dbAccessItem = new DbAccessItem(
                                    sql,
                                    new DbAccessItem.OnFinishAsync(OnUpdateFieldStatesFinish),
                                    new object[] { playerCity, army },
                                    false);
                                dbAccessList.Add(dbAccessItem);

                                if (dbAccessList.Count > 0) DbAccessPool.MainDbAccess.Push(dbAccessList);
                            }

                            {
                                // The army row is matched by city and target position, not by
                                // ArmyID, so every army row of that city with the same target
                                // position is updated.
                                ArrayList dbAccessList = new ArrayList();

                                // 更新军队状态
                                string sql = string.Format("update armyinfo set `Status` = 7, WorkStartTime = '{3}', WorkEndTime = '{4}' where CityID = {0} and TargetPosX = {1} and TargetPosY = {2}",
                                    army.City.CityID, army.TargetPos.X, army.TargetPos.Y, army.WorkStartTime.ToString("yyyy-MM-dd HH:mm:ss"), army.WorkEndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                                DbAccessItem dbAccessItem = new DbAccessItem(
                                    sql, 
                                    new DbAccessItem.OnFinishAsync(OnUpdateArmyStatesFinish),
                                    new object[] { army, army.TargetPos },
                                    false);
                                dbAccessList.Add(dbAccessItem);

                                if (dbAccessList.Count > 0)
                                {
                                    DbAccessPool.MainDbAccess.Push(dbAccessList);
                                }
                            }
                        }
                        // Reached for both outcomes of AddTimer, so a failed timer yields -1 here.
                        ret = army.TaskTimerID;
                    }
                    else
                    {
                        // 立即完成
                        ArmyExploreFieldFinish(0, 0, -1, new object[] { playerCity, Convert.ToInt32(gatherHoldTime), army });
                        // The search was just completed in place by ArmyExploreFieldFinish, given
                        // a city, hours and army array. No timer exists, so -1 is returned.
                        ret = -1;
                    }
                }
                else
                {
                    // Any status other than LookForField only logs and returns -1, leaving the
                    // army unchanged.
                    SvLogger.Debug("AddArmyLookForFieldTimer Done: army.Status != EnumArmyStatus.LookForField: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.",
                        army.City.Emperor.UserID, army.City.CityID, tempMapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                    ret = -1;
                }
            }
            else
            {
                SvLogger.Debug("AddArmyLookForFieldTimer Done: the field not belong to city: UserID = {0}, ArmyCityID = {1}, FieldCityID = {2}, FieldPosX = {3}, FieldPosY = {4}.",
                    army.City.Emperor.UserID, army.City.CityID, tempMapFieldInfo.CityID, army.TargetPos.X, army.TargetPos.Y);
                ret = -1;
            }
            return ret;
        }

    }
}
