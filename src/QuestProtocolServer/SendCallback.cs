/*
 * Builds outgoing quest and hortation callback messages as byte arrays. Each method first calls
 * the optional static BeforeCallback hook with the current method and its arguments. It then
 * writes its callback ID from METHOD as an int into a fresh InStream, writes the payload, and
 * returns the stream's bytes. The write order is the message layout, so the receiver must read the
 * fields in the same order.
 */
using System.Reflection;
using VirtualWorld;

namespace QuestProtocolServer
{
    namespace QuestCallback
    {

        public class SendCallback
        {
            /// <summary>
            /// The hook receives the MethodBase of the sending method plus its arguments in
            /// parameter order, e.g. Page, Pages and Quests for GetQuestsList.
            /// </summary>
            public delegate void BeforeCallbackHandler(MethodBase method, params object[] arguments);

            /// <summary>
            /// One static hook is shared by every send; when it is null the message is still built,
            /// just without notification.
            /// </summary>
            public static BeforeCallbackHandler BeforeCallback;

            public static byte[] GetQuestsResult(QuestList Quests)
            {
                // MethodInfo.GetCurrentMethod returns the MethodBase of GetQuestsResult itself,
                // which lets a single hook tell the different sends apart.
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Quests });

                InStream stream = new InStream();

                // The leading callback ID tells the receiver how to parse the rest of the bytes.
                stream.WriteInt(METHOD.CallbackID_GetQuestsResult);


                QuestList.Write(stream, Quests);




                return stream.GetByteStream();
            }


            public static byte[] GetQuestsList(int Page, int Pages, QuestList Quests)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Page, Pages, Quests });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_GetQuestsList);


                // Page and Pages precede the list, so the receiver reads two ints before the
                // quests.
                stream.WriteInt(Page);
                stream.WriteInt(Pages);
                QuestList.Write(stream, Quests);




                return stream.GetByteStream();
            }


            public static byte[] CompleteQuestResult(int Result, int QuestId)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Result, QuestId });

                InStream stream = new InStream();

                // Result comes before QuestId in the message.
                stream.WriteInt(METHOD.CallbackID_CompleteQuestResult);


                stream.WriteInt(Result);
                stream.WriteInt(QuestId);




                return stream.GetByteStream();
            }


            public static byte[] NewQuests(QuestList Quests)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Quests });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_NewQuests);


                QuestList.Write(stream, Quests);




                return stream.GetByteStream();
            }

            public static byte[] RspRewardList(RewardList Rewards)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Rewards });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_RspRewardList);


                RewardList.Write(stream, Rewards);

                return stream.GetByteStream();
            }




            //发送登录赏赐结果
            public static byte[] GetHortationResult(OnLineHortationList HortationList, int OnlineTime)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { HortationList, OnlineTime });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_GetHortationResult);


                // OnlineTime follows the serialized list, so the list must be read in full before
                // the int.
                OnLineHortationList.Write(stream, HortationList);

                stream.WriteInt(OnlineTime);

                return stream.GetByteStream();
            }




            //发送获得赏赐过程中，出现错误 ，返回原始结构
            public static byte[] GetGetHortationFail(int FailID, int UseID)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { FailID, UseID });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_GetGetHortationFail);


                // FailID comes before UseID in the message.
                stream.WriteInt(FailID);
                stream.WriteInt(UseID);

                return stream.GetByteStream();
            }

            public static byte[] CompleteHortationResult(int Result, string Text)
            {
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod(), new object[] { Result, Text });

                InStream stream = new InStream();

                stream.WriteInt(METHOD.CallbackID_CompleteHortationResult);


                stream.WriteInt(Result);
                // Text is written with WriteString after the Result int.
                stream.WriteString(Text);

                return stream.GetByteStream();
            }



            //发送更新赏赐图槛
            public static byte[] UpdateHortationClue()
            {
                // With no arguments, params hands the hook an empty array.
                if (null != BeforeCallback) BeforeCallback(MethodInfo.GetCurrentMethod());

                InStream stream = new InStream();

                // This message carries only the callback ID, with no payload.
                stream.WriteInt(METHOD.CallbackID_UpdateHortationClue);


                return stream.GetByteStream();
            }
        }

    }
}
