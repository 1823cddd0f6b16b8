/*
 * Builds binary payloads for city construction, technology research, soldier recruitment, defence
 * building, rampart repair and a player status change, with one static method per message. Each
 * method creates a fresh VirtualWorld.InStream and writes a fixed int constant first. It then
 * writes its parameters in declaration order through WriteInt, WriteByte, WriteBool, WriteString
 * or a nested type's static Write, and returns GetByteStream. The class has no fields, so calls
 * share no state and can be made in any order. Every Fail variant except
 * OnRequestRepairRampartFail writes errCode and errMsg ahead of the other identifiers.
 */
namespace FengShenProtocolServer.BuildCallback
{
    /// <summary>
    /// Static payload builders whose format is only the sequence of write calls in each method.
    /// Swapping two writes of the same type still compiles but shifts every later value.
    /// </summary>
    public class SendCallback
    {
        /// <summary>
        /// The whole body after the constant comes from PtCityRefreshInfo.Write, so this payload's
        /// layout is set by that type and not by this method.
        /// </summary>
        public static byte[] OnRefreshResource(FengShenServer.PtCityRefreshInfo cityRefreshInfo)
        {
            // A new stream per call keeps one message's bytes from mixing into another's, even
            // when the same method runs again.
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            // Payloads with an identical remaining layout, such as OnBuildUpgradeDone and
            // OnBuildBackoutDone (int, int, byte, byte), differ only in this leading constant.
            // Each method's constant must therefore stay distinct from every other one in this
            // class.
            __instream.WriteInt(-1106786255);
            FengShenServer.PtCityRefreshInfo.Write(__instream, cityRefreshInfo);
            // GetByteStream returns what has been written so far, so it has to come after the last
            // field write or that field is lost from the result.
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Same layout as OnTechnologyResearchQueryDone and OnDefenceBuildQueryDone (int cityID,
        /// byte result, upgrade query list); only the leading constant tells them apart.
        /// </summary>
        public static byte[] OnBuildUpgradeQueryDone(int cityID, byte result, FengShenServer.PtUpgradeQueryResultList upgradeQueryResultList)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1777473562);
            __instream.WriteInt(cityID);
            // result is a byte, so a caller holding a wider status value must bring it into 0 to
            // 255 before calling.
            __instream.WriteByte(result);
            // The query list is written last and its length and contents are encoded entirely by
            // PtUpgradeQueryResultList.Write.
            FengShenServer.PtUpgradeQueryResultList.Write(__instream, upgradeQueryResultList);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Layout is int cityID, int buildNamedID, byte buildPos, byte targetLevel, then the time
        /// spend struct closing the payload.
        /// </summary>
        public static byte[] OnRequestBuildUpgradeOK(int cityID, int buildNamedID, byte buildPos, byte targetLevel, FengShenServer.PtTimeSpend timeSpend)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(614447503);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(targetLevel);
            FengShenServer.PtTimeSpend.Write(__instream, timeSpend);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Example: OnRequestBuildUpgradeFail(3, "msg", 7, 1001, 2, 1) writes the constant, then 3,
        /// "msg", 7, 1001, 2 and 1 in that order. The request identifiers follow the error pair,
        /// and doubleNum trails as the last byte.
        /// </summary>
        public static byte[] OnRequestBuildUpgradeFail(int errCode, string errMsg, int cityID, int buildNamedID, byte buildPos, byte doubleNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1695257369);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(doubleNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The constant is the only difference from OnBuildBackoutDone, so that value must not be
        /// reused when editing either method.
        /// </summary>
        public static byte[] OnBuildUpgradeDone(int cityID, int buildNamedID, byte buildPos, byte doneLevel)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-429314519);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(doneLevel);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Shares its int, int, byte, byte layout with OnRequestCancelBackoutBuildOK and with both
        /// Done messages for buildings.
        /// </summary>
        public static byte[] OnRequestCancelBuildUpgradeOK(int cityID, int buildNamedID, byte buildPos, byte level)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-444292414);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(level);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Same layout as OnRequestCancelBackoutBuildFail. Unlike OnRequestBuildUpgradeFail, it
        /// ends at buildPos with no doubleNum byte.
        /// </summary>
        public static byte[] OnRequestCancelBuildUpgradeFail(int errCode, string errMsg, int cityID, int buildNamedID, byte buildPos)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1687188796);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// directBackout is written between buildPos and targetLevel, so in the stream the bool
        /// sits before the level byte, and the time spend follows last.
        /// </summary>
        public static byte[] OnRequestBackoutBuildOK(int cityID, int buildNamedID, byte buildPos, bool directBackout, byte targetLevel, FengShenServer.PtTimeSpend
             timeSpend)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1979273386);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteBool(directBackout);
            __instream.WriteByte(targetLevel);
            FengShenServer.PtTimeSpend.Write(__instream, timeSpend);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The bool closes this payload in the same relative place as in the OK variant, with
        /// targetLevel and the time spend left out.
        /// </summary>
        public static byte[] OnRequestBackoutBuildFail(int errCode, string errMsg, int cityID, int buildNamedID, byte buildPos, bool directBackout)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-922518248);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteBool(directBackout);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Identical field sequence to OnBuildUpgradeDone; doneLevel is the final byte in both.
        /// </summary>
        public static byte[] OnBuildBackoutDone(int cityID, int buildNamedID, byte buildPos, byte doneLevel)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(645782298);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(doneLevel);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Carries the level as the last byte, the same shape as OnRequestCancelBuildUpgradeOK.
        /// </summary>
        public static byte[] OnRequestCancelBackoutBuildOK(int cityID, int buildNamedID, byte buildPos, byte level)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(202909774);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteByte(level);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Ends at buildPos, with the error pair first, matching OnRequestCancelBuildUpgradeFail
        /// field for field.
        /// </summary>
        public static byte[] OnRequestCancelBackoutBuildFail(int errCode, string errMsg, int cityID, int buildNamedID, byte
             buildPos)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(2048731436);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// prolongTime follows the nested time spend. The struct's full encoding therefore sits
        /// between cimeliaID and that trailing int, and any change to PtTimeSpend's layout moves
        /// where prolongTime lands.
        /// </summary>
        public static byte[] OnRequestBuildAccelerateOK(int cityID, int buildNamedID, byte buildPos, int cimeliaID, FengShenServer.PtTimeSpend
             newTimeSpend, int prolongTime)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-809615001);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteInt(cimeliaID);
            FengShenServer.PtTimeSpend.Write(__instream, newTimeSpend);
            __instream.WriteInt(prolongTime);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// cimeliaID is the last field here; the Fail variant carries no time values.
        /// </summary>
        public static byte[] OnRequestBuildAccelerateFail(int errCode, string errMsg, int cityID, int buildNamedID, byte buildPos, int
             cimeliaID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1062145738);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(buildNamedID);
            __instream.WriteByte(buildPos);
            __instream.WriteInt(cimeliaID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Identical layout to the building query message; only the constant marks it as a research
        /// result.
        /// </summary>
        public static byte[] OnTechnologyResearchQueryDone(int cityID, byte result, FengShenServer.PtUpgradeQueryResultList upgradeQueryResultList)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(456411820);
            __instream.WriteInt(cityID);
            __instream.WriteByte(result);
            FengShenServer.PtUpgradeQueryResultList.Write(__instream, upgradeQueryResultList);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// No position byte is written for research, so the layout is int cityID, int techNamedID,
        /// byte targetLevel, then the time spend.
        /// </summary>
        public static byte[] OnRequestTechnologyResearchOK(int cityID, int techNamedID, byte targetLevel, FengShenServer.PtTimeSpend
             timeSpend)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1911808448);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            __instream.WriteByte(targetLevel);
            FengShenServer.PtTimeSpend.Write(__instream, timeSpend);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// doubleNum trails the identifiers, in the same place as in the building upgrade Fail
        /// payload.
        /// </summary>
        public static byte[] OnRequestTechnologyResearchFail(int errCode, string errMsg, int cityID, int techNamedID, byte doubleNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1409544534);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            __instream.WriteByte(doubleNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Leads with userID where the other research messages put cityID; it fills the same int
        /// slot, so the value written decides its meaning.
        /// </summary>
        public static byte[] OnTechnologyResearchDone(int userID, int techNamedID, byte doneLevel)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(2114410831);
            __instream.WriteInt(userID);
            __instream.WriteInt(techNamedID);
            __instream.WriteByte(doneLevel);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Three fields after the constant: cityID, techNamedID and the level byte.
        /// </summary>
        public static byte[] OnRequestCancelTechnologyResearchOK(int cityID, int techNamedID, byte level)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1752987380);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            __instream.WriteByte(level);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Has no level or count byte; the payload ends at techNamedID.
        /// </summary>
        public static byte[] OnRequestCancelTechnologyResearchFail(int errCode, string errMsg, int cityID, int techNamedID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-433889985);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Same shape as the building accelerate OK payload minus buildPos: three ints, the time
        /// spend, then prolongTime.
        /// </summary>
        public static byte[] OnRequestTechnologyResearchAccelerateOK(int cityID, int techNamedID, int cimeliaID, FengShenServer.PtTimeSpend
             newTimeSpend, int prolongTime)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1944109208);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            __instream.WriteInt(cimeliaID);
            FengShenServer.PtTimeSpend.Write(__instream, newTimeSpend);
            __instream.WriteInt(prolongTime);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// All three identifiers after the error pair are ints; cimeliaID is last.
        /// </summary>
        public static byte[] OnRequestTechnologyResearchAccelerateFail(int errCode, string errMsg, int cityID, int techNamedID,
             int cimeliaID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-307378862);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(techNamedID);
            __instream.WriteInt(cimeliaID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// barrackPosPos is written between cityID and result, while the other query-done messages
        /// put result straight after cityID.
        /// </summary>
        public static byte[] OnSoliderRecruitQueryDone(int cityID, byte barrackPosPos, byte result, FengShenServer.PtUpgradeQueryResultList
             upgradeQueryResultList)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(128446533);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPosPos);
            __instream.WriteByte(result);
            FengShenServer.PtUpgradeQueryResultList.Write(__instream, upgradeQueryResultList);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// recruitNum is written before the recruitID string here, but OnSoldierTrainDone writes
        /// recruitID first. Each method's order must be kept on its own when editing. waitSequence
        /// is the final bool after the time spend.
        /// </summary>
        public static byte[] OnRequestRecruitSoliderOK(int cityID, byte barrackPos, int soldierID, int recruitNum, string recruitID,
             FengShenServer.PtTimeSpend timeSpend, bool waitSequence)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-360427754);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteInt(soldierID);
            __instream.WriteInt(recruitNum);
            __instream.WriteString(recruitID);
            FengShenServer.PtTimeSpend.Write(__instream, timeSpend);
            __instream.WriteBool(waitSequence);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Mixes widths: byte barrackPos, int soldierID, int recruitNum, then byte doubleNum last.
        /// </summary>
        public static byte[] OnRequestRecruitSoliderFail(int errCode, string errMsg, int cityID, byte barrackPos, int soldierID,
             int recruitNum, byte doubleNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-917129333);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteInt(soldierID);
            __instream.WriteInt(recruitNum);
            __instream.WriteByte(doubleNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The two strings are separated by recruitNum, and nextRecruitID closes the payload.
        /// </summary>
        public static byte[] OnSoldierTrainDone(int cityID, byte barrackPos, int soldierID, string recruitID, int recruitNum,
             string nextRecruitID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1832155038);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteInt(soldierID);
            __instream.WriteString(recruitID);
            __instream.WriteInt(recruitNum);
            __instream.WriteString(nextRecruitID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// No soldierID is written, so the two strings follow barrackPos back to back.
        /// </summary>
        public static byte[] OnRequestCancelSoldierTrainOK(int cityID, byte barrackPos, string recruitID, string nextRecruitID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-643885932);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteString(recruitID);
            __instream.WriteString(nextRecruitID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// recruitID is the last field, written as a string after the barrack byte.
        /// </summary>
        public static byte[] OnRequestCancelSoldierTrainFail(int errCode, string errMsg, int cityID, byte barrackPos, string recruitID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1557661505);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteString(recruitID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The recruitID string sits between barrackPos and cimeliaID. prolongTime again trails the
        /// nested time spend.
        /// </summary>
        public static byte[] OnRequestRecruitSoliderAccelerateOK(int cityID, byte barrackPos, string recruitID, int cimeliaID,
             FengShenServer.PtTimeSpend newTimeSpend, int prolongTime)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1159237635);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteString(recruitID);
            __instream.WriteInt(cimeliaID);
            FengShenServer.PtTimeSpend.Write(__instream, newTimeSpend);
            __instream.WriteInt(prolongTime);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Ends with cimeliaID after the recruitID string, mirroring the OK variant without time
        /// values.
        /// </summary>
        public static byte[] OnRequestRecruitSoliderAccelerateFail(int errCode, string errMsg, int cityID, byte barrackPos, string
             recruitID, int cimeliaID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(98642508);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteByte(barrackPos);
            __instream.WriteString(recruitID);
            __instream.WriteInt(cimeliaID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Both counts are passed in and written as given; leftNum is not derived from dismissNum
        /// here, so the caller must supply consistent values. The four-int layout matches
        /// OnRequestBackoutDefenceOK.
        /// </summary>
        public static byte[] OnRequestDismissSoliderOK(int cityID, int soldierID, int dismissNum, int leftNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(2037213844);
            __instream.WriteInt(cityID);
            __instream.WriteInt(soldierID);
            __instream.WriteInt(dismissNum);
            __instream.WriteInt(leftNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Same int, string, int, int, int layout as OnRequestBackoutDefenceFail.
        /// </summary>
        public static byte[] OnRequestDismissSoliderFail(int errCode, string errMsg, int cityID, int soldierID, int dismissNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-424151568);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(soldierID);
            __instream.WriteInt(dismissNum);
            return __instream.GetByteStream();
        }

        public static byte[] OnDefenceBuildQueryDone(int cityID, byte result, FengShenServer.PtUpgradeQueryResultList upgradeQueryResultList)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1085422409);
            __instream.WriteInt(cityID);
            __instream.WriteByte(result);
            FengShenServer.PtUpgradeQueryResultList.Write(__instream, upgradeQueryResultList);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// buildNum is written before the buildID string, the reverse of OnDefenceBuildDone.
        /// waitSequence ends the payload after the time spend.
        /// </summary>
        public static byte[] OnRequestBuildDefenceOK(int cityID, int defenceID, int buildNum, string buildID, FengShenServer.PtTimeSpend
             timeSpend, bool waitSequence)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1632563904);
            __instream.WriteInt(cityID);
            __instream.WriteInt(defenceID);
            __instream.WriteInt(buildNum);
            __instream.WriteString(buildID);
            FengShenServer.PtTimeSpend.Write(__instream, timeSpend);
            __instream.WriteBool(waitSequence);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// doubleNum trails as a byte after the three int fields.
        /// </summary>
        public static byte[] OnRequestBuildDefenceFail(int errCode, string errMsg, int cityID, int defenceID, int buildNum,
             byte doubleNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-204847028);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(defenceID);
            __instream.WriteInt(buildNum);
            __instream.WriteByte(doubleNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// buildID, then buildNum, then nextBuildID: the count sits between the two strings.
        /// </summary>
        public static byte[] OnDefenceBuildDone(int cityID, int defenceID, string buildID, int buildNum, string nextBuildID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1997679032);
            __instream.WriteInt(cityID);
            __instream.WriteInt(defenceID);
            __instream.WriteString(buildID);
            __instream.WriteInt(buildNum);
            __instream.WriteString(nextBuildID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// No defenceID is included; the two strings follow cityID directly.
        /// </summary>
        public static byte[] OnRequestCancelBuildDefenceOK(int cityID, string buildID, string nextBuildID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(212938509);
            __instream.WriteInt(cityID);
            __instream.WriteString(buildID);
            __instream.WriteString(nextBuildID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Ends with the buildID string after cityID.
        /// </summary>
        public static byte[] OnRequestCancelBuildDefenceFail(int errCode, string errMsg, int cityID, string buildID)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(787396869);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteString(buildID);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// leftNum is written as given, not computed from backoutNum, just as in the soldier
        /// dismiss OK payload.
        /// </summary>
        public static byte[] OnRequestBackoutDefenceOK(int cityID, int defenceID, int backoutNum, int leftNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(1417573176);
            __instream.WriteInt(cityID);
            __instream.WriteInt(defenceID);
            __instream.WriteInt(backoutNum);
            __instream.WriteInt(leftNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The final int is backoutNum, the count carried in the request.
        /// </summary>
        public static byte[] OnRequestBackoutDefenceFail(int errCode, string errMsg, int cityID, int defenceID, int backoutNum)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1381349944);
            __instream.WriteInt(errCode);
            __instream.WriteString(errMsg);
            __instream.WriteInt(cityID);
            __instream.WriteInt(defenceID);
            __instream.WriteInt(backoutNum);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The smallest payload here: the constant plus one byte, so newPlayerStatus is limited to
        /// 0 to 255.
        /// </summary>
        public static byte[] OnEmperorBreakAwayNewStatus(byte newPlayerStatus)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1973864617);
            __instream.WriteByte(newPlayerStatus);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// Two ints after the constant: cityID, then repairPoint.
        /// </summary>
        public static byte[] OnRequestRepairRampartOK(int cityID, int repairPoint)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-1381276111);
            __instream.WriteInt(cityID);
            __instream.WriteInt(repairPoint);
            return __instream.GetByteStream();
        }

        /// <summary>
        /// The only Fail payload without an errCode and errMsg pair. cityID comes first and backMsg
        /// is the single string, so its layout differs from every other Fail message.
        /// </summary>
        public static byte[] OnRequestRepairRampartFail(int cityID, string backMsg)
        {
            VirtualWorld.InStream __instream = new VirtualWorld.InStream();
            __instream.WriteInt(-979555744);
            __instream.WriteInt(cityID);
            __instream.WriteString(backMsg);
            return __instream.GetByteStream();
        }
    }
}
