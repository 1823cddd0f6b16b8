/*
 * Builds the byte payloads the server sends to a client about login, registration, emperor setup,
 * city entry, recharge and account status. Every method follows one pattern: it creates a new
 * InStream, writes a fixed integer constant that differs for each method, appends its arguments in
 * a set order with typed writes, and returns GetByteStream(). Nested records such as player, area,
 * emperor, city and technology data are written into the same stream by those types' own static
 * Write methods. The methods share no state, so they can be called in any order, but a reader must
 * take the fields back in exactly the order written.
 */
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.LoginCallback
{
    /// <summary>
    /// Stateless holder of static builders; each call fills its own stream, so one returned array
    /// never depends on another call.
    /// </summary>
    public class SendCallback
    {
        // 1. 返回登录名是否可用
        public static byte[] OnVerifyLoginName(string loginName, int result)
        {
            InStream ins = new InStream();
            // Every payload starts with its own fixed constant; altering it, or reordering the
            // writes after it, changes the byte layout that any reader of this message has to
            // match.
            ins.WriteInt(-1331417156);
            ins.WriteString(loginName);
            ins.WriteInt(result);
            // The stream is local to the call, so nothing written here can end up in another
            // message.
            return ins.GetByteStream();
        }

        // 2. 返回玩家注册成功
        public static byte[] OnPlayerRegisterOK(string loginName)
        {
            InStream ins = new InStream();
            ins.WriteInt(-938749333);
            ins.WriteString(loginName);
            return ins.GetByteStream();
        }
        // 3. 返回玩家注册失败
        public static byte[] OnPlayerRegisterFail(int errCode, string errMsg, string loginName)
        {
            InStream ins = new InStream();
            // Error replies put the code first, then the text, then the login name;
            // OnPlayerLoginFail uses the same three-field order under a different constant.
            ins.WriteInt(-1216464421);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(loginName);
            return ins.GetByteStream();
        }
        // 4. 返回登录成功
        public static byte[] OnPlayerLoginOK(PtPlayerInfo playerInfo, string chatServerAddress,
            int chatServerPort, string serverTime, int vipType)
        {
            InStream ins = new InStream();
            ins.WriteInt(-224699831);

            // The player record is written inline by PtPlayerInfo.Write, so its length is set by
            // that method and the chat server fields begin right after it.
            PtPlayerInfo.Write(ins, playerInfo);

            ins.WriteString(chatServerAddress);
            ins.WriteInt(chatServerPort);
            // Server time is written as a string, not as a number.
            ins.WriteString(serverTime);
            ins.WriteInt(vipType);
            return ins.GetByteStream();
        }

        // 5. 发送密钥给客户端
        public static byte[] OnSendKeyToClient(string keyValue)
        {
            InStream ins = new InStream();
            ins.WriteInt(-137384751);
            ins.WriteString(keyValue);
            return ins.GetByteStream();
        }

        // 6. 返回玩家在其它地方登录了本帐号
        public static byte[] OnPlayerSqueezedOut()
        {
            InStream ins = new InStream();
            // Carries no fields: the constant alone is the whole payload.
            ins.WriteInt(437202746);
            return ins.GetByteStream();
        }
        
         // 7. 返回登录失败
        public static byte[] OnPlayerLoginFail(int errCode, string errMsg, string loginName)
        {
            InStream ins = new InStream();
            ins.WriteInt(37377083);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteString(loginName);
            return ins.GetByteStream();
        }

        // 8. 返回需要玩家设置帝国名称和帝王姓名
        public static byte[] NeedInitEmperor(byte initType, string emperorName, byte gender, int icon, byte camp,
            string flagName, PtAreaList areaList)
        {
            InStream ins = new InStream();
            ins.WriteInt(1748707605);
            // initType, gender and camp go out through WriteByte while icon uses WriteInt, so the
            // field widths differ and must be matched one for one on read.
            ins.WriteByte(initType);
            ins.WriteString(emperorName);
            ins.WriteByte(gender);
            ins.WriteInt(icon);
            ins.WriteByte(camp);
            ins.WriteString(flagName);
            // The area list comes last, after the flag name; OnSendAreaList writes the same list
            // on its own.
            PtAreaList.Write(ins, areaList);                 
            return ins.GetByteStream();
        }

        // 9. 返回设置数据成功
        public static byte[] OnInitEmperorOK(int presentMoney, int presentGiftCertificate, int vipType)
        {
            InStream ins = new InStream();
            ins.WriteInt(-399652714);
            ins.WriteInt(presentMoney);
            ins.WriteInt(presentGiftCertificate);
            ins.WriteInt(vipType);
            return ins.GetByteStream();
        }

        // 10. 返回初始化帝王数据失败
        public static byte[] OnInitEmperorFail(int errCode, string errMsg)
        {
            InStream ins = new InStream();
            ins.WriteInt(1256025017);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            return ins.GetByteStream();
        }

        // 11. 返回帝王信息和城市列表
        public static byte[] RefreshEmperorAndCityList(PtEmperorInfo emperor, bool cityListCompressed,
            PtByteList cityList, int currentCityID)
        {
            InStream ins = new InStream();
            ins.WriteInt(1577649378);
            PtEmperorInfo.Write(ins, emperor);
            // Only the flag is written here; this method compresses nothing and hands cityList to
            // PtByteList.Write exactly as given.
            ins.WriteBool(cityListCompressed);
            PtByteList.Write(ins, cityList);
            ins.WriteInt(currentCityID);
            return ins.GetByteStream();
        }

        // 12. 发送区域列表
        public static byte[] OnSendAreaList(PtAreaList areaList)
        {
            InStream ins = new InStream();
            ins.WriteInt(-667403662);
            PtAreaList.Write(ins, areaList);
            return ins.GetByteStream();
        }

        // 13. 进入城市成功
        public static byte[] OnEnterCityOK(PtCityInfo city)
        {
            InStream ins = new InStream();
            ins.WriteInt(-1989413877);
            PtCityInfo.Write(ins, city);
            return ins.GetByteStream();
        }
        // 14. 进入城市失败
        public static byte[] OnEnterCityFail(int errCode, string errMsg, int cityID)
        {
            InStream ins = new InStream();
            ins.WriteInt(-1721139447);
            ins.WriteInt(errCode);
            ins.WriteString(errMsg);
            ins.WriteInt(cityID);
            return ins.GetByteStream();
        }

        // 15. 返回城市的科技列表
        public static byte[] OnSendCityTechnology(int cityID, PtCityTechnologyList techList)
        {
            InStream ins = new InStream();
            ins.WriteInt(-589465090);
            ins.WriteInt(cityID);
            PtCityTechnologyList.Write(ins, techList);
            return ins.GetByteStream();
        }
        
        // 20. 返回玩家充值成功
        public static byte[] OnPlayerRechargeAccept(int Money, int GiftCertificate)
        {
            InStream ins = new InStream();
            ins.WriteInt(1092935811);
            // Same two-int layout as OnUpdatePlayer; only the leading constant tells the two
            // messages apart.
            ins.WriteInt(Money);
            ins.WriteInt(GiftCertificate);
            return ins.GetByteStream();
        }
        // 18.刷新玩家
        public static byte[] OnUpdatePlayer(int Money, int GiftCertificate)
        {
            InStream ins = new InStream();
            ins.WriteInt(1622059257);
            ins.WriteInt(Money);
            ins.WriteInt(GiftCertificate);
            return ins.GetByteStream();
        }
        // 21.玩家体验限制
        public static byte[] OnPlayerLimitMessage(int TimeSum, int PlayerNum)
        {
            InStream ins = new InStream();
            ins.WriteInt(1016591482);
            ins.WriteInt(TimeSum);
            ins.WriteInt(PlayerNum);
            return ins.GetByteStream();
        }
        // 22.玩家在线状态
        public static byte[] OnPLCMessageIn(string LoginName, string PlayerCardID)
        {
            InStream ins = new InStream();
            ins.WriteInt(-558435288);
            ins.WriteString(LoginName);
            ins.WriteString(PlayerCardID);
            return ins.GetByteStream();
        }
        /// <summary>
        /// Counterpart of OnPLCMessageIn with its own constant, carrying only the login name and no
        /// card ID.
        /// </summary>
        public static byte[] OnPLCMessageOut(string LoginName)
        {
            InStream ins = new InStream();
            ins.WriteInt(-177408993);
            ins.WriteString(LoginName);
            return ins.GetByteStream();
        }
    }
}
