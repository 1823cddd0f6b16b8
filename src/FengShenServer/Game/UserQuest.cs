/*
 * Tracks one user's progress on one quest, along with whether the record has changed since IsDirty
 * was last cleared. Every property setter except the one for UserId sets the dirty flag, so
 * callers can read IsDirty to find pending changes and assign false to reset it. Status is a typed
 * view over the int stored through InnerStatus, and the constructor that takes questId fills in a
 * fresh accepted record.
 */
using System;
using System.Web;

namespace FengShenServer.Game
{
    [Serializable]
    public class UserQuest
    {
        private int userId;

        [DataField("userId")]
        public int UserId
        {
            get
            { 
                return userId;
            }
            // Unlike the other setters, this one leaves the dirty flag alone, so changing only
            // UserId does not make IsDirty true.
            set
            {
                userId = value;
            }
        }

        private int questId;

        [DataField("questId")]
        public int QuestId
        {
            get
            { 
                return questId;
            }
            set
            {
                questId = value;
                dirty = true;
            }
        }

        private int status;

        [DataField("status")]
        public int InnerStatus
        {
            get
            { 
                return status;
            }
            set
            {
                status = value;
                dirty = true;
            }
        }

        /// <summary>
        /// The cast accepts any int, so an InnerStatus outside the defined QuestStatus values reads
        /// back as an undefined enum value. Setting Status goes through InnerStatus and so marks
        /// the record dirty.
        /// </summary>
        public QuestStatus Status
        {
            get { return (QuestStatus)InnerStatus; }
            set { InnerStatus = (int)value; }
        }

        private DateTime acceptTime;

        [DataField("acceptTime")]
        public DateTime AcceptTime
        {
            get
            {
                return acceptTime;
            }
            set
            {
                acceptTime = value;
                dirty = true;
            }
        }

        private DateTime lastFinishTime;

        [DataField("lastFinishTime")]
        public DateTime LastFinishTime
        {
            get
            {
                return lastFinishTime;
            }
            set
            {
                lastFinishTime = value;
                dirty = true;
            }
        }

        private int finishCount;

        [DataField("finishCount")]
        public int FinishCount
        {
            get
            {
                return finishCount;
            }
            set
            {
                finishCount = value;
                dirty = true;
            }
        }

        private DateTime lastFailTime;

        [DataField("lastFailTime")]
        public DateTime LastFailTime
        {
            get
            {
                return lastFailTime;
            }
            set
            {
                lastFailTime = value;
                dirty = true;
            }
        }

        private int failCount;

        [DataField("failCount")]
        public int FailCount
        {
            get
            {
                return failCount;
            }
            set
            {
                failCount = value;
                dirty = true;
            }
        }

        private bool dirty;
		
		public bool IsDirty
		{
			get { return dirty; }
			set { dirty = value; }
		}
		
		/// <summary>
		/// Leaves dirty false, but assigning any property other than UserId afterwards sets it, so
		/// a record filled in field by field stays dirty until IsDirty is set to false.
		/// </summary>
		public UserQuest()
		{
		}
		
		public UserQuest(int questId)
        {
            QuestId = questId;
            Status = QuestStatus.Accept;
            AcceptTime = DateTime.Now;
            // Both last-event times start at DateTime.MaxValue instead of the default MinValue,
            // and both counters start at 0.
            LastFailTime = DateTime.MaxValue;
            LastFinishTime = DateTime.MaxValue;
            FinishCount = 0;
            FailCount = 0;
            dirty = true;
        }
    }
}
