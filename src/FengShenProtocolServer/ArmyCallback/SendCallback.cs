/*
 * Builds the outgoing byte messages for army actions on the world map. These cover city and army
 * updates, spy, transit, translate, dispatch, rob, occupy, revolt and repatriate orders, BuZhou
 * mountain and elfland visits and floors, and field clearing, gathering and farming. Every method
 * is static and keeps no state: it creates a fresh InStream, writes a fixed int constant, appends
 * the payload fields in a set order and returns GetByteStream(). Nested structures such as
 * PtArmyInfo and PtCityInfo are serialised inline by their own static Write methods. No field
 * names are written here, so whatever parses these bytes depends on the exact order and type of
 * every write.
 */
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.ArmyCallback
{
    /// <summary>
    /// 地图整体广播
    /// </summary>
    public class SendCallback
    {
        /// <summary>
        /// Simplest payload in the class: the leading constant followed by a single int, the city
        /// ID, with no army or error data.
        /// </summary>
        public static byte[] OnSendMainCityID(int cityID)
        {
            // Each method starts from a new InStream, so no bytes from an earlier message carry
            // into this one, and the methods can be called in any order or combination.
            InStream stream = new InStream();

            // Every method writes its fixed int constant before any payload. Payload layouts
            // repeat across many methods, so this leading value is the only thing in the bytes
            // that tells those messages apart; keep it as the first write.
            stream.WriteInt(1833942211);
            stream.WriteInt(cityID);

            // The returned array is the complete message built by this method. Sending it is up to
            // the caller.
            return stream.GetByteStream();
        }

        /// <summary>
        /// 向发起者发送军队列表（广播）
        /// </summary>
        public static byte[] OnSendArmyList(byte armyType, PtArmyList armyList)
        {
            InStream stream = new InStream();

            stream.WriteInt(-1738523782);
            // armyType is written as one byte ahead of the list. The byte parameter already limits
            // it to 0–255, so no range check is needed here.
            stream.WriteByte(armyType);
            // PtArmyList.Write appends the whole list inline after the type byte. Its internal
            // layout is decided by that method, not by this class.
            PtArmyList.Write(stream, armyList);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 向发起者发送军队信息（广播）
        /// </summary>
        public static byte[] OnSendArmyInfo(byte armyInfoType, PtArmyInfo armyInfo, bool showFight)
        {
            InStream stream = new InStream();

            stream.WriteInt(-1297097292);
            // The info type is a single byte placed before the army structure, the same position
            // armyType takes in the list message.
            stream.WriteByte(armyInfoType);
            PtArmyInfo.Write(stream, armyInfo);
            // showFight follows the full PtArmyInfo, so a reader must consume the whole army
            // structure before it reaches this flag.
            stream.WriteBool(showFight);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 军队状态回调函数
        /// </summary>
        public static byte[] OnCallbackArmyOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // The payload is cityID followed by one PtArmyInfo. That same shape is shared by the
            // fairy-land update, spy, transit and repatriate OK replies and by the field, gather
            // and farm OK replies. Only the leading constant separates them.
            stream.WriteInt(663824631);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 军队指令执行失败（广播）
        /// </summary>
        public static byte[] OnCallbackArmyFail(int errCode, string errMsg, string armyID)
        {
            InStream stream = new InStream();

            stream.WriteInt(-1243382589);
            // Here errCode precedes errMsg, as in every failure reply in this class. This one ends
            // with the armyID string instead of a city or coordinates.
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteString(armyID);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 仙境更新军队信息
        /// </summary>
        public static byte[] OnCallbackGetFairyLandArmyInfoSuccess(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // The layout is identical to OnCallbackArmyOK: cityID, then the army structure.
            stream.WriteInt(-704084579);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 侦查信息
        /// </summary>
        public static byte[] OnRequestSpyOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // The spy success reply uses the plain cityID-plus-army layout, with no cimelia
            // fields.
            stream.WriteInt(-763352347);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 侦查失败
        /// </summary>
        public static byte[] OnRequestSpyFail(int errCode, string errMsg, int cityID,
                                               int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // The spy, transit, translate, dispatch, rob, occupy and revolt failures all write
            // errCode, errMsg, cityID, targetPosX and targetPosY in that order. This echoes the
            // requested target position back alongside the error.
            stream.WriteInt(-1220748478);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            // X is always written before Y in these coordinate pairs; swapping the two writes
            // would give positions transposed without any error at either end.
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求调动
        /// </summary>
        public static byte[] OnRequestTransitOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // The transit success reply carries only cityID and the army. It has none of the two
            // trailing cimelia ints that translate and dispatch add.
            stream.WriteInt(8583270);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求调动失败
        /// </summary>
        public static byte[] OnRequestTransitFail(int errCode, string errMsg, int cityID,
                                                   int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Same five-field failure layout as the spy failure: errCode, errMsg, cityID, then the
            // target X and Y.
            stream.WriteInt(-1561939906);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求调任
        /// </summary>
        public static byte[] OnRequestTranslateOK(int cityID, PtArmyInfo army,
                                                   int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // The translate, dispatch, rob, occupy and revolt OK replies extend the
            // cityID-plus-army shape with two trailing ints, cimeliaID then cimeliaConsumeNum.
            stream.WriteInt(-101416252);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);
            // Both cimelia ints follow the nested army structure, so they can only be read after
            // PtArmyInfo has been fully parsed.
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求调任失败
        /// </summary>
        public static byte[] OnRequestTranslateFail(int errCode, string errMsg, int cityID,
                                                     int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Translate failure, using the shared errCode, errMsg, cityID, targetPosX, targetPosY
            // layout.
            stream.WriteInt(-1854271785);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求出征
        /// </summary>
        public static byte[] OnRequestDispatchOK(int cityID, PtArmyInfo army,
                                                  int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // Dispatch success has the same layout as translate success: cityID, army, cimeliaID,
            // cimeliaConsumeNum.
            stream.WriteInt(-117583459);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);
            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求出征失败
        /// </summary>
        public static byte[] OnRequestDispatchFail(int errCode, string errMsg, int cityID,
                                                    int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Dispatch failure, using the shared five-field order-failure layout.
            stream.WriteInt(-334652400);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求掠夺
        /// </summary>
        public static byte[] OnRequestRobOK(int cityID, PtArmyInfo army,
                                             int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // Rob success has the same layout as dispatch success, with the two cimelia ints after
            // the army.
            stream.WriteInt(-87132451);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求掠夺失败
        /// </summary>
        public static byte[] OnRequestRobFail(int errCode, string errMsg, int cityID,
                                               int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Rob failure, using the shared five-field layout with target coordinates.
            stream.WriteInt(-360556682);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求攻占
        /// </summary>
        public static byte[] OnRequestOccupyOK(int cityID, PtArmyInfo army,
                                                int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // Occupy success has the same cityID, army, cimeliaID, cimeliaConsumeNum layout as the
            // other order replies.
            stream.WriteInt(577289684);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);
            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求攻占失败
        /// </summary>
        public static byte[] OnRequestOccupyFail(int errCode, string errMsg, int cityID,
                                                  int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Occupy failure, using the shared five-field layout.
            stream.WriteInt(1249460270);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 回复开战需要冻结城池选择
        /// </summary>
        public static byte[] OnNeedSelFrozenCityForOccupy(int cacheID, PtIntList canFrozenCityList)
        {
            InStream stream = new InStream();

            stream.WriteInt(1767308975);
            // cacheID is written before the list of city IDs offered for freezing. PtIntList.Write
            // then appends the list in its own format.
            stream.WriteInt(cacheID);
            PtIntList.Write(stream, canFrozenCityList);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 玩家在回合结束之后战斗需要更新数据
        /// </summary>
        public static byte[] RefreshEmperorAndCityInfoAfterFight(PtEmperorInfo emperor, PtCityInfo city)
        {
            InStream stream = new InStream();

            // Emperor info is written before city info. The two nested structures sit back to back
            // with nothing written between them, so their order must match on both ends.
            stream.WriteInt(-283879947);
            PtEmperorInfo.Write(stream, emperor);
            PtCityInfo.Write(stream, city);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 城池拥有者改变
        /// </summary>
        public static byte[] OnCityOwnerChange(int lastOwnerID, PtCityInfo newCityInfo, string occupyArmyID)
        {
            InStream stream = new InStream();

            stream.WriteInt(-485292820);
            // The previous owner's ID comes first, then the full new city info, then the occupying
            // army ID as a trailing string.
            stream.WriteInt(lastOwnerID);
            PtCityInfo.Write(stream, newCityInfo);
            stream.WriteString(occupyArmyID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 仆役主人改变
        /// </summary>
        public static byte[] OnLairdOwnerChange(int targetUserID, int targetCityID,
                                                int lastLairdUserID, int lastLairdCityID,
                                                PtCityEnslaveInfo newCityEnslaveInfo, string occupyArmyID)
        {
            InStream stream = new InStream();
            // Four plain ints follow the constant in two fixed pairs: target user and city, then
            // previous laird user and city. Since all four share one type, swapping any two writes
            // would misassign IDs with nothing to reveal it.
            stream.WriteInt(586382460);
            stream.WriteInt(targetUserID);
            stream.WriteInt(targetCityID);
            stream.WriteInt(lastLairdUserID);
            stream.WriteInt(lastLairdCityID);
            // The enslave structure is written after the four IDs, and occupyArmyID trails it as a
            // string, the same tail that OnCityOwnerChange uses.
            PtCityEnslaveInfo.Write(stream, newCityEnslaveInfo);
            stream.WriteString(occupyArmyID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 获得仆役称号
        /// </summary>
        public static byte[] OnSlaveSucc()
        {
            InStream stream = new InStream();

            // There is no payload, only the leading constant, so the whole meaning of this message
            // rests on that value.
            stream.WriteInt(-60607604);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求兴师
        /// </summary>
        public static byte[] OnRequestRevoltOK(int cityID, PtArmyInfo army,
                                                int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // Revolt success uses the four-part layout of the other order replies: cityID, army,
            // cimeliaID, cimeliaConsumeNum.
            stream.WriteInt(-1429872314);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);
            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求兴师失败
        /// </summary>
        public static byte[] OnRequestRevoltFail(int errCode, string errMsg, int cityID,
                                                  int targetPosX, int targetPosY)
        {
            InStream stream = new InStream();

            // Revolt failure, using the shared five-field layout with target coordinates.
            stream.WriteInt(1245931596);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(targetPosX);
            stream.WriteInt(targetPosY);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 请求班师
        /// </summary>
        public static byte[] OnRequestRepatriateOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Repatriate success carries only cityID and the army, like transit success.
            stream.WriteInt(526846007);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求班师失败
        /// </summary>
        public static byte[] OnRequestRepatriateFail(int errCode, string errMsg, int cityID,
                                                      int residencePosX, int residencePosY, string armyID)
        {
            InStream stream = new InStream();

            // Unlike the other order failures, this one reports the residence position rather than
            // a target position. It also appends armyID as a final string after the coordinates.
            stream.WriteInt(696120886);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(residencePosX);
            stream.WriteInt(residencePosY);
            stream.WriteString(armyID);

            return stream.GetByteStream();
        }
        #region 不周山
        /// <summary>
        /// 请求不周山的具体成功回调
        /// </summary>
        public static byte[] OnRequestBuZhouMountainOK(int cityID, int mountainID, PtArmyInfo army,
                                                       int cimeliaID, int cimeliaConsumeNum, int visitBuZhouMountainCount)
        {
            InStream stream = new InStream();

            // mountainID sits between cityID and the army structure. visitBuZhouMountainCount is a
            // third trailing int after the cimelia pair, so this layout is longer than the plain
            // dispatch-style OK replies.
            stream.WriteInt(264301234);
            stream.WriteInt(cityID);
            stream.WriteInt(mountainID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);
            stream.WriteInt(visitBuZhouMountainCount);
            return stream.GetByteStream();
        }

        /// <summary>
        /// Two ints only, the count and then cimeliaConsumeNum, with no city, army or mountain ID.
        /// </summary>
        public static byte[] OnRequestBuZhouMountainCountOK(int count, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            stream.WriteInt(1971565201);
            stream.WriteInt(count);
            stream.WriteInt(cimeliaConsumeNum);
            return stream.GetByteStream();
        }

        /// <summary>
        /// Failure reply with errCode, errMsg and the mountain ID, and no city or coordinates.
        /// </summary>
        public static byte[] OnRequestBuZhouMountainCountFail(int errCode, string errMsg, int buZhouMountainID)
        {
            InStream stream = new InStream();

            stream.WriteInt(-471434482);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(buZhouMountainID);

            return stream.GetByteStream();
        }
        #endregion

        #region 仙境
        /// <summary>
        /// 请求探索仙境成功
        /// </summary>
        public static byte[] OnRequestExploreElflandOK(int cityID, int elflandID, PtArmyInfo army,
                                                       int cimeliaID, int cimeliaConsumeNum)
        {
            InStream stream = new InStream();

            // elflandID is inserted between cityID and the army. This mirrors the BuZhou mountain
            // OK reply, minus its trailing visit count.
            stream.WriteInt(-1604180194);
            stream.WriteInt(cityID);
            stream.WriteInt(elflandID);
            PtArmyInfo.Write(stream, army);
            stream.WriteInt(cimeliaID);
            stream.WriteInt(cimeliaConsumeNum);
            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求探索仙境失败
        /// </summary>
        public static byte[] OnRequestExploreElflandFail(int errCode, string errMsg, int cityID,
                                                         int elflandID)
        {
            InStream stream = new InStream();

            // The elfland explore failure identifies the target by cityID and elflandID rather
            // than by coordinates.
            stream.WriteInt(-2138257598);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(elflandID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求探索不周山失败
        /// </summary>
        public static byte[] OnRequestBuZhouMountainFail(int errCode, string errMsg, int cityID,
                                                         int mountainID)
        {
            InStream stream = new InStream();

            // The mountain explore failure mirrors the elfland one: errCode, errMsg, cityID,
            // mountainID.
            stream.WriteInt(-136602291);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(mountainID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求探索仙境 - 用 posX. posY 探测
        /// </summary>
        public static byte[] OnRequestExploreElflandByPosFail(int errCode, string errMsg, int cityID,
                                                             int elflandPosX, int elflandPosY)
        {
            InStream stream = new InStream();

            // This matches the ID-based elfland failure, except the elfland is given as an X and Y
            // position instead of an ID.
            stream.WriteInt(2047410285);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(elflandPosX);
            stream.WriteInt(elflandPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 进入仙境成功
        /// </summary>
        public static byte[] OnRequestVisitElflandOK(string armyID, PtElflandInfo elflandInfo,
                                                      PtElflandFloorInfo floorInfo, byte afterChallenge)
        {
            InStream stream = new InStream();

            // The armyID string comes right after the constant, followed by the elfland and floor
            // structures and then afterChallenge as a single byte.
            stream.WriteInt(1727390587);
            stream.WriteString(armyID);
            PtElflandInfo.Write(stream, elflandInfo);
            PtElflandFloorInfo.Write(stream, floorInfo);
            stream.WriteByte(afterChallenge);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 进入不周山成功
        /// </summary>
        public static byte[] OnRequestVisitBuZhouMountainOK(string armyID, PtMountainInfo mountainInfo,
                                                             PtBuZhouMountainFloorInfo floorInfo, int leaveExploreCnt, byte afterChallenge)
        {
            InStream stream = new InStream();

            // This parallels the elfland visit reply, but with mountain and floor structures, and
            // it inserts leaveExploreCnt as an int before the afterChallenge byte.
            stream.WriteInt(-197388148);
            stream.WriteString(armyID);
            PtMountainInfo.Write(stream, mountainInfo);
            PtBuZhouMountainFloorInfo.Write(stream, floorInfo);
            stream.WriteInt(leaveExploreCnt);
            stream.WriteByte(afterChallenge);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 进入仙境失败
        /// </summary>
        public static byte[] OnRequestVisitElflandFail(int errCode, string errMsg, int elflandID)
        {
            InStream stream = new InStream();

            // Elfland visit failure: errCode, errMsg and the elfland ID only.
            stream.WriteInt(-1659664842);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(elflandID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 进入不周山失败
        /// </summary>
        public static byte[] OnRequestVisitBuZhouMountainFail(int errCode, string errMsg, int elflandID,
                                                                int buZhouMountainCount, int playerTobzmCountOfFree)
        {
            InStream stream = new InStream();

            // After the error fields come three ints: the ID passed as elflandID,
            // buZhouMountainCount and playerTobzmCountOfFree, written in that order.
            stream.WriteInt(-669639357);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(elflandID);
            stream.WriteInt(buZhouMountainCount);
            stream.WriteInt(playerTobzmCountOfFree);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 前往仙境某一层成功回调
        /// </summary>
        public static byte[] OnRequestGotoElflandFloorOK(string armyID, PtElflandFloorInfo floorInfo)
        {
            InStream stream = new InStream();

            // Floor-change success sends only the army ID and the new floor structure; the elfland
            // ID is not repeated.
            stream.WriteInt(-79316380);
            stream.WriteString(armyID);
            PtElflandFloorInfo.Write(stream, floorInfo);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 前往仙境某一层失败回调
        /// </summary>
        public static byte[] OnRequestGotoElflandFloorFail(int errCode, string errMsg, int elflandID,
                                                            byte targetFloorID)
        {
            InStream stream = new InStream();

            // targetFloorID is written as a byte, so floor IDs in this message are limited to
            // 0–255.
            stream.WriteInt(1591888799);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(elflandID);
            stream.WriteByte(targetFloorID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 挑战仙境某一层成功回调
        /// </summary>
        public static byte[] OnRequestChallengeElflandFloorOK(int elflandID, byte floorID, string armyID)
        {
            InStream stream = new InStream();

            // Challenge success writes the elfland ID, the floor byte and then the armyID string
            // last. By contrast, the goto-floor success puts armyID first.
            stream.WriteInt(482538570);
            stream.WriteInt(elflandID);
            stream.WriteByte(floorID);
            stream.WriteString(armyID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 前往不周山某一层失败回调
        /// </summary>
        public static byte[] OnRequestGotoBuZhouMountainFloorFail(int errCode, string errMsg, int mountainID,
                                                           byte targetFloorID)
        {
            InStream stream = new InStream();

            // Mountain floor-change failure, with the same field order as the elfland one:
            // errCode, errMsg, mountainID, floor byte.
            stream.WriteInt(66442458);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(mountainID);
            stream.WriteByte(targetFloorID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 前往不周山某一层成功回调
        /// </summary>
        public static byte[] OnRequestGotoBuZhouMountainFloorOK(string armyID, PtBuZhouMountainFloorInfo floorInfo)
        {
            InStream stream = new InStream();

            // Mountain floor-change success: the army ID string followed by the BuZhou mountain
            // floor structure.
            stream.WriteInt(-1073117640);
            stream.WriteString(armyID);
            PtBuZhouMountainFloorInfo.Write(stream, floorInfo);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 挑战仙境某一层失败回调
        /// </summary>
        public static byte[] OnRequestChallengeElflandFloorFail(int errCode, string errMsg, int elflandID,
                                                                        byte floorID)
        {
            InStream stream = new InStream();

            // Elfland challenge failure: errCode, errMsg, elflandID and the floor as a byte.
            stream.WriteInt(1568280696);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(elflandID);
            stream.WriteByte(floorID);

            return stream.GetByteStream();
        }


        /// <summary>
        /// 挑战不周山某一层成功回调
        /// </summary>
        public static byte[] OnRequestChallengeBuZhouMountainFloorOK(int mountainID, byte floorID, string armyID)
        {
            InStream stream = new InStream();

            // Same layout as the elfland challenge success: mountain ID, floor byte, armyID
            // string.
            stream.WriteInt(-1822455657);
            stream.WriteInt(mountainID);
            stream.WriteByte(floorID);
            stream.WriteString(armyID);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 挑战不周山某一层失败回调
        /// </summary>
        public static byte[] OnRequestChallengeBuZhouMountainFloorFail(int errCode, string errMsg, int mountainID, byte floorID)
        {
            InStream stream = new InStream();

            // Mountain challenge failure, with the same four-field layout as the elfland challenge
            // failure.
            stream.WriteInt(235325213);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(mountainID);
            stream.WriteByte(floorID);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 撤离仙境成功
        /// </summary>
        public static byte[] OnElflandEvacuateArmyOK(int elflandID, int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // elflandID is written before cityID, the reverse of the order the explore OK replies
            // use. A reader has to follow each message's own order.
            stream.WriteInt(53380938);
            stream.WriteInt(elflandID);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 撤离仙境失败
        /// </summary>
        public static byte[] OnElflandEvacuateArmyFail(int errCode, string errMsg, int elflandID)
        {
            InStream stream = new InStream();

            // Evacuation failure carries only the error and the elfland ID.
            stream.WriteInt(1853000400);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(elflandID);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 撤离不周山成功
        /// </summary>
        public static byte[] OnBuZhouMountainEvacuateArmyFailOK(int elflandID, int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // The layout matches elfland evacuation success: the ID passed as elflandID, then
            // cityID, then the army structure.
            stream.WriteInt(-1615054492);
            stream.WriteInt(elflandID);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }
        /// <summary>
        /// 撤离不周山失败
        /// </summary>
        public static byte[] OnBuZhouMountainEvacuateArmyFail(int errCode, string errMsg, int mountainID)
        {
            InStream stream = new InStream();

            // Mountain evacuation failure: errCode, errMsg and the mountain ID.
            stream.WriteInt(-1030037704);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(mountainID);

            return stream.GetByteStream();
        }

        #endregion

        #region 资源、耕种
        /// <summary>
        /// 请求开垦成功
        /// </summary>
        public static byte[] OnRequestExploreFieldOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Field clearing success uses the plain cityID-plus-army layout.
            stream.WriteInt(1999377241);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求开垦失败
        /// </summary>
        public static byte[] OnRequestExploreFieldFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Field-action failures write errCode, errMsg, cityID and then the field's X and Y,
            // the same shape as the order failures with the field position in place of a target.
            stream.WriteInt(-1620385711);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消开垦成功
        /// </summary>
        public static byte[] OnRequestAnnulExploreFieldOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Cancel-clearing success, using the cityID-plus-army layout.
            stream.WriteInt(-380476387);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消开垦失败
        /// </summary>
        public static byte[] OnRequestAnnulExploreFieldFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Cancel-clearing failure, using the five-field layout with field coordinates.
            stream.WriteInt(1977507205);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求采集成功
        /// </summary>
        public static byte[] OnRequestLookForOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Gathering success, using the cityID-plus-army layout.
            stream.WriteInt(2009071515);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求采集失败
        /// </summary>
        public static byte[] OnRequestLookForFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Gathering failure, using the five-field layout with field coordinates.
            stream.WriteInt(-311284749);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消采集成功
        /// </summary>
        public static byte[] OnRequestAnnulLookForOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Cancel-gathering success, using the cityID-plus-army layout.
            stream.WriteInt(-1097116259);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消采集失败
        /// </summary>
        public static byte[] OnRequestAnnulLookForFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Cancel-gathering failure, using the five-field layout with field coordinates.
            stream.WriteInt(1858454948);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求耕种成功
        /// </summary>
        public static byte[] OnRequestCultivateOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Farming success, using the cityID-plus-army layout.
            stream.WriteInt(-1027703905);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求耕种失败
        /// </summary>
        public static byte[] OnRequestCultivateFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Farming failure, using the five-field layout with field coordinates.
            stream.WriteInt(-2004740470);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消耕种成功
        /// </summary>
        public static byte[] OnRequestAnnulCultivateOK(int cityID, PtArmyInfo army)
        {
            InStream stream = new InStream();

            // Cancel-farming success, using the cityID-plus-army layout.
            stream.WriteInt(1501452360);
            stream.WriteInt(cityID);
            PtArmyInfo.Write(stream, army);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消耕种失败
        /// </summary>
        public static byte[] OnRequestAnnulCultivateFaild(int errCode, string errMsg, int cityID, int fieldPosX, int fieldPosY)
        {
            InStream stream = new InStream();

            // Cancel-farming failure, using the five-field layout with field coordinates.
            stream.WriteInt(804395704);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);
            stream.WriteInt(cityID);
            stream.WriteInt(fieldPosX);
            stream.WriteInt(fieldPosY);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消全部采集成功
        /// </summary>
        public static byte[] OnRequestAnnulAllGatherOK()
        {
            InStream stream = new InStream();

            // Bulk success replies have no payload, so the leading constant alone identifies the
            // outcome.
            stream.WriteInt(915839625);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求取消全部采集失败
        /// </summary>
        public static byte[] OnRequestAnnulAllGatherFaild(int errCode, string errMsg)
        {
            InStream stream = new InStream();

            // Bulk-action failures carry only errCode and errMsg, with no city or position to echo
            // back.
            stream.WriteInt(1011073108);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部军队返回成功
        /// </summary>
        public static byte[] OnRequestAllArmyBackOK()
        {
            InStream stream = new InStream();

            // No payload; only the leading constant is written.
            stream.WriteInt(630164884);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部军队返回失败
        /// </summary>
        public static byte[] OnRequestAllArmyBackFaild(int errCode, string errMsg)
        {
            InStream stream = new InStream();

            // Error code and message only, in that order.
            stream.WriteInt(1592567123);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部开垦成功
        /// </summary>
        public static byte[] OnRequestAllExploreFieldOK()
        {
            InStream stream = new InStream();

            // No payload; only the leading constant is written.
            stream.WriteInt(-758005774);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部开垦失败
        /// </summary>
        public static byte[] OnRequestAllExploreFieldFaild(int errCode, string errMsg)
        {
            InStream stream = new InStream();

            // Error code and message only, in that order.
            stream.WriteInt(231571843);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部采集成功
        /// </summary>
        public static byte[] OnRequestAllLookForOK()
        {
            InStream stream = new InStream();

            // No payload; only the leading constant is written.
            stream.WriteInt(-1693269762);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部采集失败
        /// </summary>
        public static byte[] OnRequestAllLookForFaild(int errCode, string errMsg)
        {
            InStream stream = new InStream();

            // Error code and message only, in that order.
            stream.WriteInt(259953375);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部耕种成功
        /// </summary>
        public static byte[] OnRequestAllCultivateOK()
        {
            InStream stream = new InStream();

            // No payload; only the leading constant is written.
            stream.WriteInt(411655602);

            return stream.GetByteStream();
        }

        /// <summary>
        /// 请求全部耕种失败
        /// </summary>
        public static byte[] OnRequestAllCultivateFaild(int errCode, string errMsg)
        {
            InStream stream = new InStream();

            // Error code and message only, the same two-field shape as the other bulk failures.
            stream.WriteInt(1950683187);
            stream.WriteInt(errCode);
            stream.WriteString(errMsg);

            return stream.GetByteStream();
        }
        #endregion
    }
};
