/*
 * Builds the byte messages this server sends to a GM tool or payment server, plus the list codec
 * for bulletins. Each SendCallback method creates a fresh InStream, writes its MsgCode as an int
 * first and then its arguments in a fixed order, and returns the bytes. A receiver must read the
 * fields in exactly that order to decode the message. PtBulletinList writes a count followed by
 * its items, and its Read reverses that layout from an OutStream.
 */
using System;
using System.Collections;
using VirtualWorld;
using FengShenServer;

namespace GmProtocolServer
{
    /// <summary>
    /// This is an untyped ArrayList, so Add accepts any object. Write casts every element to
    /// PtBulletinInfo, so any other element type makes Write throw InvalidCastException.
    /// </summary>
    public class PtBulletinList : ArrayList
    {
        public static void Write(InStream ins, PtBulletinList v)
        {
            // The count goes first so that Read knows how many entries follow. A null v throws
            // here before anything is written.
            ins.WriteInt(v.Count);
            // Entries are written in list order, each through PtBulletinInfo.Write, and Read
            // appends them back in that same order.
            foreach (PtBulletinInfo bulletinInfo in v)
            {
                PtBulletinInfo.Write(ins, bulletinInfo);
            }
        }

        public static void Read(OutStream os, out PtBulletinList v)
        {
            v = new PtBulletinList();
            // Reads the count that Write put first. A count of zero or below skips the loop, and v
            // stays the new empty list.
            int n = os.ReadInt();
            PtBulletinInfo bulletinInfo;
            for (int i = 0; i < n; i++)
            {
                PtBulletinInfo.Read(os, out bulletinInfo);
                v.Add(bulletinInfo);
            }
        }
    }
}

namespace GmProtocolServer.GmCallback
{

    /// <summary>
    /// Every method here is static, allocates its own InStream and shares no state with the others.
    /// Calls therefore need no particular order.
    /// </summary>
    public class SendCallback
    {

        /// <summary>
        /// 通知充值成功，服务器更改玩家金钱
        /// </summary>
        /// <param name="userFrom">谁的</param>
        /// <param name="orderId">交易ID</param>
        /// <param name="status">状态</param>
        /// <param name="webSessionId">webSessionId</param>
        public static byte[] OnRechargeMoneyResult(string userFrom, string orderId, int status, int webSessionId)
        {
            // The layout is: int message code, string userFrom, string orderId, int status, int
            // webSessionId. OnRechargeGiftResult and OnPresentGoodsResult use this exact layout
            // and differ only in the message code, so a reader tells the three apart by the first
            // int alone.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.RechargeMoney);
            ins.WriteString(userFrom);
            ins.WriteString(orderId);
            ins.WriteInt(status);
            ins.WriteInt(webSessionId);
            return ins.GetByteStream();
        }
       
        /// <summary>
        /// 通知礼券线下充值成功，服务器更改玩家数据
        /// </summary>
        /// <param name="userFrom">谁的</param>
        /// <param name="orderId">交易ID</param>
        /// <param name="status">状态</param>
        /// <param name="webSessionId">webSessionId</param>
        public static byte[] OnRechargeGiftResult(string userFrom, string orderId, int status, int webSessionId)
        {
            // Writes the same five fields in the same order as OnRechargeMoneyResult, only under
            // MsgCode.RechargeGift.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.RechargeGift);
            ins.WriteString(userFrom);
            ins.WriteString(orderId);
            ins.WriteInt(status);
            ins.WriteInt(webSessionId);
            return ins.GetByteStream();
        }
     
        /// <summary>
        /// 表示赠送道具成功，要生成道具，和充值差不多
        /// </summary>
        /// <param name="userFrom">赠送给谁</param>
        /// <param name="orderId">赠送内容编号</param>
        /// <param name="status">赠送状态</param>
        /// <param name="webSessionId">webSessionId</param>
        public static byte[] OnPresentGoodsResult(string userFrom, string orderId, int status, int webSessionId)
        {
            // The parameter docs give userFrom as the recipient and orderId as the present's
            // content number. The wire layout is still the code, two strings, then two ints.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PresentGoods);
            ins.WriteString(userFrom);
            ins.WriteString(orderId);
            ins.WriteInt(status);
            ins.WriteInt(webSessionId);
            return ins.GetByteStream();
        }
        /// <summary>
        /// 查询账号执行
        /// </summary>
        public static byte[] OnCheckAccoutResult(string account, int status, int webSessionId)
        {
            // Has no orderId field: the code, the account, the status, then webSessionId. That
            // makes it one string shorter than the recharge replies.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.CheckAccount);
            ins.WriteString(account);
            ins.WriteInt(status);
            ins.WriteInt(webSessionId);
            return ins.GetByteStream();
        }
        /// <summary>
        /// Ping支付服务器，防止因超时而掉线
        /// </summary>
        public static byte[] OnPingPayServer()
        {
            // The ping carries no payload, so the message code alone is the whole message.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PingPayServer);
            return ins.GetByteStream();
        }
        /// <summary>
        /// 支付服务器向服务器发出注册请求，必须收到此注册请求才可以给服务器充值，发送道具
        /// </summary>
        /// <param name="gameId">游戏ID</param>
        /// <param name="zoneId">游戏分区ID</param>
        public static byte[] OnPayServerRegister(int gameId, int zoneId, string authCode)
        {
            // Writes gameId and zoneId as ints before authCode as a string. authCode is passed
            // through as given, with no check or encoding here.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PayServierRegister);
            ins.WriteInt(gameId);
            ins.WriteInt(zoneId);
            ins.WriteString(authCode);
            return ins.GetByteStream();
        }


        public static byte[] OnGetGuildReputationList(PtGuildReputationList PtGuildReputationList, PtOverTimeGuildUserList PtOverTimeGuildUserList)
        {
            // Writes the reputation list first, then the over-time user list, each through its own
            // static Write. The parameters share the type names, so the types are reached through
            // the FengShenServer namespace.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GetGuildReputationList);
            FengShenServer.PtGuildReputationList.Write(ins, PtGuildReputationList);
            FengShenServer.PtOverTimeGuildUserList.Write(ins, PtOverTimeGuildUserList);
            return ins.GetByteStream();
        }

        #region 停机维护
        /// <summary>
        /// 通知gm工具当前服务器的关闭时间
        /// </summary>
        public static byte[] OnGetServerShutDownTimeOK(string shutdownTime, int leftSeconds)
        {
            // shutdownTime travels as a ready-made string and leftSeconds as an int. This method
            // and OnSetServerShutDownTimeOK share this layout and differ only in the message code.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GetServerShutDownTimeOK);
            ins.WriteString(shutdownTime);
            ins.WriteInt(leftSeconds);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 通知gm工具成功设置了服务器的关闭时间
        /// </summary>
        public static byte[] OnSetServerShutDownTimeOK(string shutdownTime, int leftSeconds)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SetServerShutDownTimeOK);
            ins.WriteString(shutdownTime);
            ins.WriteInt(leftSeconds);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 通知gm工具设置服务器关闭时间失败
        /// </summary>
        public static byte[] OnSetServerShutDownTimeFail(int errCode, string errMsg, string shutdownTime)
        {
            // Failure replies here and below put errCode and errMsg right after the message code,
            // then echo the request's own fields, here the requested shutdownTime.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SetServerShutDownTimeFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(shutdownTime);
            return ins.GetByteStream();
        }
        #endregion

        #region 公告
        /// <summary>
        /// 发送当前所有公告列表给GM工具
        /// </summary>
        public static byte[] OnSendBulletinList(PtBulletinList bulletinList)
        {
            // Writes the list as a count followed by each bulletin, so an empty list yields only
            // the code and a zero count.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SendBulletinList);
            PtBulletinList.Write(ins, bulletinList);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 发送公告成功，返回给GM工具公告信息
        /// </summary>
        public static byte[] OnSendBulletinOK(PtBulletinInfo bulletin)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SendBulletinOK);
            // Writes a single bulletin with the same PtBulletinInfo.Write used for each list
            // entry. A bulletin therefore decodes the same way alone or inside a list.
            PtBulletinInfo.Write(ins, bulletin);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 发布公告失败
        /// </summary>
        public static byte[] OnSendBulletinFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SendBulletinFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 移除公告成功
        /// </summary>
        public static byte[] OnRemoveBulletinOK(int bulletinID)
        {
            InStream ins = new InStream();
            // Success carries only the bulletin ID. The failure reply below appends the same ID
            // after errCode and errMsg.
            ins.WriteInt((int)MsgCode.RemoveBulletinOK);
            ins.WriteInt(bulletinID);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 移除公告失败
        /// </summary>
        public static byte[] OnRemoveBulletinFail(int errCode, string errMsg, int bulletinID)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.RemoveBulletinFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteInt(bulletinID);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 发送即时公告成功
        /// </summary>
        public static byte[] OnSendInstantBulletinOK()
        {
            // The instant-bulletin success reply carries no data beyond its code, and its failure
            // reply adds only errCode and errMsg.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SendInstantBulletinOK);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 发送即时公告失败
        /// </summary>
        public static byte[] OnSendInstantBulletinFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SendInstantBulletinFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }
        #endregion

        #region 聊天
        /// <summary>
        /// 禁言指定皇帝成功
        /// </summary>
        public static byte[] OnForbidChatOK(string emperorName, int forbidMinutes)
        {
            // Writes the emperor's name and the ban length in minutes. OnForbidChatFail repeats
            // both after the error fields.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ForbidChatOK);
            ins.WriteString(emperorName);
            ins.WriteInt(forbidMinutes);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 禁言消息
        /// </summary>
        public static byte[] OnForbidedChat(int forbidMinutes)
        {
            // Carries only the minutes, with no emperor name, unlike the replies around it.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ForbidedChat);
            ins.WriteInt(forbidMinutes);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 禁言指定皇帝失败
        /// </summary>
        public static byte[] OnForbidChatFail(int errCode, string errMsg, string emperorName, int forbidMinutes)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ForbidChatFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            ins.WriteInt(forbidMinutes);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 解除该玩家禁言成功
        /// </summary>
        public static byte[] OnCancelForbidChatOK(string emperorName)
        {
            // Cancelling a ban echoes only the emperor name, and the failure reply puts the error
            // fields before that name.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.CancelForbidChatOK);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 解除该玩家禁言失败
        /// </summary>
        public static byte[] OnCancelForbidChatFail(int errCode, string errMsg, string emperorName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.CancelForbidChatFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }
        #endregion

        /// <summary>
        /// GM发送系统邮件回复
        /// </summary>
        public static byte[] GMSendMailResult(int Result)
        {
            InStream ins = new InStream();
            // Result is written as a bare int, with no separate error message.
            ins.WriteInt((int)MsgCode.GMSendMailResult);
            ins.WriteInt(Result);
            return ins.GetByteStream();
        }

        #region 踢下线
        /// <summary>
        /// 踢下线成功
        /// </summary>
        public static byte[] OnKickOffOK(string emperorName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.KickOffOK);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 提示玩家被踢下线了
        /// </summary>
        public static byte[] OnKickedOff()
        {
            // Only the code is sent, with no name or reason.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.KickedOff);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 踢下线失败
        /// </summary>
        public static byte[] OnKickOffFail(int errCode, string errMsg, string emperorName)
        {
            InStream ins = new InStream();
            // Follows the same failure layout as the others: errCode, errMsg, then the emperor
            // name that was targeted.
            ins.WriteInt((int)MsgCode.KickOffFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }
        #endregion

        #region GM工具查询玩家军队信息
        /// <summary>
        /// 成功回调指定皇帝玩家军队信息
        /// </summary>
        public static byte[] OnGmQueryArmyOK(string emperorName, PtArmyList armyList)
        {
            InStream ins = new InStream();
            // The emperor name comes before the army list written by PtArmyList.Write, so a reader
            // must consume the string before decoding the list.
            ins.WriteInt((int)MsgCode.GmQueryArmyOK);
            ins.WriteString(emperorName);
            PtArmyList.Write(ins, armyList);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 回调指定玩家军队信息失败
        /// </summary>
        public static byte[] OnGmQueryArmyFail(int errCode, string errMsg, string emperorName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmQueryArmyFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 强制回调指定皇帝此军队返回当前所在城
        /// </summary>
        public static byte[] OnGmCallbackArmyOK(string armyID)
        {
            InStream ins = new InStream();
            // Both this reply and its failure identify the army by a string armyID, not an int.
            ins.WriteInt((int)MsgCode.GmCallbackArmyOK);
            ins.WriteString(armyID);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 强制回调指定皇帝军队失败
        /// </summary>
        public static byte[] OnGmCallbackArmyFail(int errCode, string errMsg, string armyID)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmCallbackArmyFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(armyID);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 回调玩家将领到玩家所在的城成功
        /// </summary>
        public static byte[] OnGmCallbackGeneralOK(string emperorName, string generalName)
        {
            // Writes two strings in order: the emperor name, then the general name. The failure
            // reply adds errCode and errMsg before the same pair.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmCallbackGeneralOK);
            ins.WriteString(emperorName);
            ins.WriteString(generalName);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 强制回调指定玩家将领失败
        /// </summary>
        public static byte[] OnGmCallbackGeneralFail(int errCode, string errMsg, string emperorName, string generalName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmCallbackGeneralFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            ins.WriteString(generalName);
            return ins.GetByteStream();
        }
        #endregion

        #region 工具重新拉取
        /// <summary>
        /// 重新拉取物品成功
        /// </summary>
        public static byte[] OnReloadGoodsOK()
        {
            // For the reload replies, success carries only its code, and failure adds errCode and
            // errMsg and nothing else.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ReloadGoodsOK);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 重新拉取物品失败
        /// </summary>
        public static byte[] OnReloadGoodsFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ReloadGoodsFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 重新拉取敏感词成功
        /// </summary>
        public static byte[] OnReloadDirtyWordsOK()
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ReloadDirtyWordsOK);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 重新拉取敏感词失败
        /// </summary>
        public static byte[] OnReloadDirtyWordsFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.ReloadDirtyWordsFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }
        #endregion

        #region 道具发奖
        /// <summary>
        /// 赠送道具成功
        /// </summary>
        public static byte[] OnPresendGoodsOK(string accountName, int presentGoodsID, int presentNum)
        {
            // Writes the account name, goods ID and count under PresentGoodsByAccountOK.
            // OnPresendGoods2OK writes the same three fields under PresentGoodsByAccount2OK, so
            // only the first int tells the two apart.
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PresentGoodsByAccountOK);
            ins.WriteString(accountName);
            ins.WriteInt(presentGoodsID);
            ins.WriteInt(presentNum);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 赠送道具失败
        /// </summary>
        public static byte[] OnPresendGoodsFail(int errCode, string errMsg, string accountName, int presentGoodsID, int presentNum)
        {
            InStream ins = new InStream();
            // Gift failure replies echo all three request fields after errCode and errMsg.
            ins.WriteInt((int)MsgCode.PresentGoodsByAccountFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(accountName);
            ins.WriteInt(presentGoodsID);
            ins.WriteInt(presentNum);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 通过帐号赠送道具成功
        /// </summary>
        public static byte[] OnPresendGoods2OK(string accountName, int presentGoodsID, int presentNum)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PresentGoodsByAccount2OK);
            ins.WriteString(accountName);
            ins.WriteInt(presentGoodsID);
            ins.WriteInt(presentNum);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 通过帐号赠送道具失败
        /// </summary>
        public static byte[] OnPresendGoods2Fail(int errCode, string errMsg, string accountName, int presentGoodsID, int presentNum)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.PresentGoodsByAccount2Fail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(accountName);
            ins.WriteInt(presentGoodsID);
            ins.WriteInt(presentNum);
            return ins.GetByteStream();
        }
        #endregion

        #region 设置消耗道具在世界聊天中
        /// <summary>
        /// 查询成功，是否需要使用道具
        /// </summary>
        public static byte[] OnQueryConsumeGoodsInWorldChatOK(bool consumeGoods)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.QueryConsumeGoodsInWorldChatOK);
            // The flag is written with WriteBool. The query and set replies share this one-bool
            // layout and differ only in the message code.
            ins.WriteBool(consumeGoods);
            return ins.GetByteStream();
        }

        /// <summary>
        ///设置是否需要道具成功
        /// </summary>
        public static byte[] OnSetConsumeGoodsInWorldChatOK(bool consumeGoods)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.SetConsumeGoodsInWorldChatOK);
            ins.WriteBool(consumeGoods);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 设置是否需要道具失败
        /// </summary>
        public static byte[] OnSetConsumeGoodsInWorldChatFail(int errCode, string errMsg, bool consumeGoods)
        {
            InStream ins = new InStream();
            // The order here is errCode, errMsg, then the bool that was requested.
            ins.WriteInt((int)MsgCode.SetConsumeGoodsInWorldChatFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteBool(consumeGoods);
            return ins.GetByteStream();
        }
        #endregion

        #region 查询玩家将领/皇帝信息
        /// <summary>
        /// 成功回调指定玩家所有将领信息
        /// </summary>
        public static byte[] OnGmQueryGeneralOK(string emperorName, PtGeneralList generalList)
        {
            InStream ins = new InStream();
            // Has the same name-then-list shape as OnGmQueryArmyOK, with the list written by
            // PtGeneralList.Write.
            ins.WriteInt((int)MsgCode.GmQueryGeneralOK);
            ins.WriteString(emperorName);
            PtGeneralList.Write(ins, generalList);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 回调指定玩家所有将领信息失败
        /// </summary>
        public static byte[] OnGmQueryGeneralFail(int errCode, string errMsg, string emperorName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmQueryGeneralFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 成功回调指定皇帝信息
        /// </summary>
        public static byte[] OnGmQueryEmperorOK(PtEmperorInfo emperor, PtCityList cityList)
        {
            InStream ins = new InStream();
            // Writes no emperor name string. The emperor record comes first and the city list
            // second, each through its own Write.
            ins.WriteInt((int)MsgCode.GmQueryEmperorOK);
            PtEmperorInfo.Write(ins, emperor);
            PtCityList.Write(ins, cityList);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 回调指定皇帝信息失败
        /// </summary>
        public static byte[] OnGmQueryEmperorFail(int errCode, string errMsg, string emperorName)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmQueryEmperorFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(emperorName);
            return ins.GetByteStream();
        }
        #endregion

        #region 任务
        /// <summary>
        /// GM工具更新任务成功
        /// </summary>
        public static byte[] OnGmUpdateQuestOK()
        {
            InStream ins = new InStream();
            // For quest updates, the success reply has no payload and the failure reply carries
            // errCode then errMsg.
            ins.WriteInt((int)MsgCode.GmUpdateQuestOK);
            return ins.GetByteStream();
        }

        /// <summary>
        /// GM工具更新任务失败
        /// </summary>
        public static byte[] OnGmUpdateQuestFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmUpdateQuestFail);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }
        #endregion

        #region 释放俘虏
        /// <summary>
        /// 释放目标将领成功
        /// </summary>
        public static byte[] OnGmReleaseCaptiveGeneralOK()
        {
            InStream ins = new InStream();
            ins.WriteInt((int)MsgCode.GmReleaseCaptiveGeneralOk);
            return ins.GetByteStream();
        }

        /// <summary>
        /// 释放目标将领失败
        /// </summary>
        public static byte[] OnGmReleaseCaptiveGeneralFail(string errMsg)
        {
            InStream ins = new InStream();
            // Unlike the other failure replies, this one writes no errCode, only errMsg after the
            // message code.
            ins.WriteInt((int)MsgCode.GmReleaseCaptiveGeneralFail);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }
        #endregion
    }
}
