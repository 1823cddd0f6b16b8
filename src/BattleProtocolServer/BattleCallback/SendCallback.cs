/*
 * Builds the byte messages the battle server sends back to a client. Each static method first
 * hands its arguments to the optional BeforeCallback hook, then writes a callback ID and its
 * values into a fresh InStream and returns the stream's bytes. The methods share no state except
 * that static hook, so they can be called in any order and each result stands alone. The receiver
 * must read fields in exactly the order they are written here, so adding, removing or reordering a
 * write changes the wire format of that message.
 */
using System;

using VirtualWorld;

namespace BattleProtocolServer.BattleCallback
{
    /// <summary>
    /// 发送完整消息体的Callback类
    /// 1.InitBattleFeildInfo  初始化战场消息
    /// 2.ReadyPhase           准备回合消息
    /// 3.DuelPhase            交锋回合消息
    /// 4.UserReady            玩家准备好了消息
    /// 5.BattleEnd            战争结束消息
    /// 6.BattleError          战争错误消息
    /// </summary>
    public class SendCallback
    {
        /// <summary>
        /// 消息编码前调用的回调
        /// </summary>
        public static BeforeCallbackHandler BeforeCallback;

        /// <summary>
        /// Signature of the pre-encode hook: method is the MethodBase of the encoding method that
        /// raised it, and arguments holds that method's parameters in declaration order, with value
        /// types boxed into the params array.
        /// </summary>
        public delegate void BeforeCallbackHandler(System.Reflection.MethodBase method, params object[] arguments);

        /// <summary>
        /// 初始化战场信息
        /// </summary>
        /// <param name="Type">战斗协议类型（0为PVP,1为PVE）</param>
        /// <param name="Phase">当前战斗的阶段</param>
        /// <param name="Round">当前回合(读秒回合或者交锋回合)</param>
        /// <param name="MaxRound">战斗最大回合</param>
        /// <param name="Timeout">超时时间(主要是服务器和客服端相减的毫秒)</param>
        /// <param name="RoundTimeout">回合超时时间</param>
        /// <param name="Attacker">攻方队伍信息</param>
        /// <param name="Defender">守方队伍信息</param>
        /// <param name="AttackIndex">攻方攻击目标</param>
        /// <param name="DefendIndex">守方攻击目标</param>
        /// <param name="IsCompress">是否压缩</param>
        /// <param name="ByteMessage">当前战斗的所有数据</param>
        /// <param name="FieldInfo">战场信息用来判断游戏场景的逻辑</param>
        /// <param name="ElflandID">精灵岛ID</param>
        /// <param name="Isbzm">是否是变志明</param>
        /// <param name="IsbzmBattleEnd">变志明战斗胜利与否</param>
        /// <param name="bzmExploreInfo">变志明探索奖励</param>
        /// <returns></returns>

        public static byte[] InitBattleFeildInfo(int Type, int Phase, int Round, int MaxRound, int Timeout, int RoundTimeout,
            TeamInfoList Attacker, TeamInfoList Defender, int AttackIndex, int DefendIndex, bool IsCompress,
            BattleByteStream ByteMessage, int FieldInfo, int ElflandID, bool Isbzm, bool IsbzmBattleEnd, int bzmExploreInfo)
        {
            // The hook runs before any byte is written and sees the arguments exactly as passed.
            // With no handler assigned, this step is skipped and encoding proceeds the same way;
            // every method below opens with this pattern.
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Type, Phase, Round, MaxRound,
                    Timeout, RoundTimeout, Attacker, Defender, AttackIndex, DefendIndex, IsCompress, ByteMessage,
                    FieldInfo, ElflandID, Isbzm, IsbzmBattleEnd, bzmExploreInfo);

            // A new stream is created for each call, so nothing written for one message can leak
            // into another.
            InStream _stream = new InStream();
            // The callback ID always goes first so the receiver can pick the matching decoder
            // before reading the rest. Every method here starts its stream this way, each with its
            // own METHOD constant.
            _stream.WriteInt(METHOD.CallbackID_InitBattleFeildInfo);
            _stream.WriteInt(Type);
            _stream.WriteInt(Phase);
            _stream.WriteInt(Round);
            _stream.WriteInt(MaxRound);
            _stream.WriteInt(Timeout);
            _stream.WriteInt(RoundTimeout);
            // Team data is laid out by TeamInfoList.Write, attacker before defender; swapping
            // these two lines would swap the sides on the receiving end.
            TeamInfoList.Write(_stream, Attacker);
            TeamInfoList.Write(_stream, Defender);
            _stream.WriteInt(AttackIndex);
            _stream.WriteInt(DefendIndex);
            // The compression flag is written ahead of the battle data, so a reader has the flag
            // before it reaches ByteMessage.
            _stream.WriteBool(IsCompress);
            BattleByteStream.Write(_stream, ByteMessage);
            _stream.WriteInt(FieldInfo);
            _stream.WriteInt(ElflandID);
            _stream.WriteBool(Isbzm);
            _stream.WriteBool(IsbzmBattleEnd);
            _stream.WriteInt(bzmExploreInfo);

            // GetByteStream yields the finished message; the stream object itself is dropped once
            // this method returns.
            return _stream.GetByteStream();
        }

        /// <summary>
        /// 交锋阶段超过某些个回合时服务器的强制选择目标消息
        /// </summary>
        /// <param name="AttackIndex">攻击者目标</param>
        /// <param name="DefendIndex">防守者目标</param>
        /// <returns></returns>
        public static byte[] ForcingAttackCallback(int AttackIndex, int DefendIndex)
        {
            // Only the two target indexes form the payload. For example, ForcingAttackCallback(2,
            // 0) writes CallbackID_ForcingAttackCallback, then 2, then 0.
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), AttackIndex, DefendIndex);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_ForcingAttackCallback);
            _stream.WriteInt(AttackIndex);
            _stream.WriteInt(DefendIndex);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 神器法宝改变的回调
        /// </summary>
        /// <param name="Type">战斗协议类型（0为PVP,1为PVE）</param>
        /// <param name="Index">战斗队伍的index</param>
        /// <param name="succMagicChanged">神器法宝是否替换成功</param>
        /// <returns></returns>
        public static byte[] MagicChanged(int Type, int Index, int succMagicChanged)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Type, Index, succMagicChanged);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_MagicChanged);
            _stream.WriteInt(Type);
            _stream.WriteInt(Index);
            // succMagicChanged travels as an int, not a bool, so the receiver gets whatever
            // integer the caller passed.
            _stream.WriteInt(succMagicChanged);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 准备回合完成后的回调
        /// </summary>
        /// <param name="Round">回合数</param>
        /// <returns></returns>
        public static byte[] ReadyPhase(int Round)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Round);

            InStream _stream = new InStream();
            // This is the smallest layout in the class: the ID, then the round. ReadyPhase(3)
            // writes CallbackID_ReadyPhase followed by 3.
            _stream.WriteInt(METHOD.CallbackID_ReadyPhase);
            _stream.WriteInt(Round);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 交锋回合回合完成后的回调
        /// </summary>
        /// <param name="Round">回合数</param>
        /// <param name="Attacker">攻击方战斗信息</param>
        /// <param name="Defender">防守方战斗信息</param>
        /// <param name="AttackIndex">攻击方目标</param>
        /// <param name="DefendIndex">防守方目标</param>
        /// <param name="AttackMagicIndex">攻击方神器</param>
        /// <param name="DefendMagicIndex">防御方神器</param>
        /// <param name="Message">战斗信息</param>
        /// <returns></returns>
        public static byte[] DuelPhase(int Round, DuelInfo Attacker, DuelInfo Defender, int AttackIndex, int DefendIndex,
        int AttackMagicIndex, int DefendMagicIndex, String Message)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Round, Attacker, Defender, AttackIndex,
                    DefendIndex, AttackMagicIndex, DefendMagicIndex, Message);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_DuelPhase);
            _stream.WriteInt(Round);
            // Each side's DuelInfo is serialized by DuelInfo.Write, attacker first. The target
            // indexes and then the magic indexes follow as attacker/defender pairs.
            DuelInfo.Write(_stream, Attacker);
            DuelInfo.Write(_stream, Defender);
            _stream.WriteInt(AttackIndex);
            _stream.WriteInt(DefendIndex);
            _stream.WriteInt(AttackMagicIndex);
            _stream.WriteInt(DefendMagicIndex);
            // The free-form Message string is the last field, after all the fixed-layout values.
            _stream.WriteString(Message);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 玩家准备好的消息的回调
        /// </summary>
        /// <param name="Type">战斗协议类型</param>
        /// <returns></returns>
        public static byte[] UserReady(int Type)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Type);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_UserReady);
            _stream.WriteInt(Type);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 战斗结束后的回调
        /// </summary>
        /// <param name="Result">战斗结果标识</param>
        /// <param name="Winner">战斗胜利方</param>
        /// <returns></returns>
        public static byte[] BattleEnd(int Result, String Winner)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Result, Winner);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_BattleEnd);
            _stream.WriteInt(Result);
            // Winner goes as a string after the int Result, so the receiver reads Result before
            // Winner.
            _stream.WriteString(Winner);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 错误代码回调
        /// </summary>
        /// <param name="ErrorCode">错误代码</param>
        /// <returns></returns>
        public static byte[] BattleError(int ErrorCode)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), ErrorCode);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_BattleError);
            _stream.WriteInt(ErrorCode);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 撤回指令成功回调
        /// </summary>
        /// <param name="Position">退回指令成功的阵营</param>
        /// <param name="Index">阵营的index</param>
        /// <returns></returns>
        public static byte[] CancelNextAttackOK(string Position, int Index)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Position, Index);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_CancelNextAttackOK);
            // Position is written as a string before the index. The OK and Fail messages share
            // this prefix and differ only in their callback ID and the trailing error code.
            _stream.WriteString(Position);
            _stream.WriteInt(Index);

            return _stream.GetByteStream();
        }

        /// <summary>
        /// 撤回指令失败回调
        /// </summary>
        /// <param name="Position">退回指令失败的阵营</param>
        /// <param name="Index">阵营的index</param>
        /// <param name="ErrCode">错误的代码</param>
        /// <returns></returns>
        public static byte[] CancelNextAttackFail(string Position, int Index, int ErrCode)
        {
            if (BeforeCallback != null)
                BeforeCallback(System.Reflection.MethodBase.GetCurrentMethod(), Position, Index, ErrCode);

            InStream _stream = new InStream();
            _stream.WriteInt(METHOD.CallbackID_CancelNextAttackFail);
            _stream.WriteString(Position);
            _stream.WriteInt(Index);
            // ErrCode is appended only in the failure message, after the same Position and Index
            // fields that CancelNextAttackOK writes.
            _stream.WriteInt(ErrCode);

            return _stream.GetByteStream();
        }
    }
}
