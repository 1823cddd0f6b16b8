/*
 * Decodes one quest request and runs its handler inside the receiver's BeforeCall/AfterCall hooks.
 * Parse reads a leading int id from a fresh VirtualWorld.OutStream and switches on
 * METHOD.RequestID_* constants. The chosen __parse method reads that request's fields and passes
 * them, without the session id, to BeforeCall. A non-null result lets the On handler run, followed
 * by AfterCall with that same result.
 */
namespace QuestProtocolServer.QuestRequest {
    public sealed class ReceiveRequest {
        public static void __parseGetQuests(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            EnumQuestType qType;
            // The quest type is read through METHOD.EnumQuestType_Read into an out variable rather
            // than as a plain int.
            METHOD.EnumQuestType_Read(os, out qType);
            // The string must match the handler's name on the receiver's runtime type, otherwise
            // GetMethod returns null. A null result from BeforeCall skips both OnGetQuests and
            // AfterCall.
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetQuests"), new object[] { qType });
            if (sk___fun == null) return;
            receiver.OnGetQuests(qType, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetQuests"), new object[] { qType });
        }

        public static void __parseGetFinishQuests(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            // Reads skip before fetch; swapping the two would swap their meanings at the receiver.
            int skip = os.ReadInt();
            int fetch = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetFinishQuests"), new object[] { skip, fetch });
            if (sk___fun == null) return;
            receiver.OnGetFinishQuests(skip, fetch, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetFinishQuests"), new object[] { skip, fetch });
        }

        public static void __parseCompleteQuest(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int QuestID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnCompleteQuest"), new object[] { QuestID });
            if (sk___fun == null) return;
            receiver.OnCompleteQuest(QuestID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnCompleteQuest"), new object[] { QuestID });
        }

        /// <summary>
        /// This has the same single-int layout as __parseCompleteQuest, routed to
        /// OnCompleteHortation instead.
        /// </summary>
        public static void __parseCompleteHortation(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            int QuestID = os.ReadInt();
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnCompleteHortation"), new object[] { QuestID });
            if (sk___fun == null) return;
            receiver.OnCompleteHortation(QuestID, sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnCompleteHortation"), new object[] { QuestID });
        }

        /// <summary>
        /// No fields are read. BeforeCall still gets a chance to veto, with an empty argument
        /// array.
        /// </summary>
        public static void __parseGetHortation(IReceiveRequest receiver, VirtualWorld.OutStream os, short sessionID)
        {
            object sk___fun = receiver.BeforeCall(sessionID, receiver.GetType().GetMethod("OnGetHortation"), new object[] { });
            if (sk___fun == null) return;
            receiver.OnGetHortation(sessionID);
            receiver.AfterCall(sessionID, sk___fun, receiver.GetType().GetMethod("OnGetHortation"), new object[] {  });
        }

        /// <summary>
        /// Returns false only when the id matches none of the five cases. A vetoed request still
        /// returns true.
        /// </summary>
        public static bool Parse(IReceiveRequest receiver, byte[] stream, short sessionID)
        {
            VirtualWorld.OutStream os = new VirtualWorld.OutStream(stream);
            int id = 0;
            id = os.ReadInt();

            switch (id)
            {
                // These constants must be compile-time values and distinct from one another, and
                // each must equal the id the sender writes.
                case METHOD.RequestID_GetQuests:
                    __parseGetQuests(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetFinishQuests:
                    __parseGetFinishQuests(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_CompleteQuest:
                    __parseCompleteQuest(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_CompleteHortation:
                    __parseCompleteHortation(receiver, os, sessionID);
                    return true;
                case METHOD.RequestID_GetHortation:
                    __parseGetHortation(receiver, os, sessionID);
                    return true;
                default:
                    return false;
            }
        }
    }
}
