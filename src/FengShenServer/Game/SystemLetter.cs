/*
 * Holds one system letter as a plain serializable record with an ID, a receiver, a title,
 * contents, a GMName string and three timestamps. Each property is a bare get and set over its
 * backing field, tagged with a DataField name equal to the property name, and no value is
 * validated.
 */
using System;
using System.Web;

namespace FengShenServer.Game
{
    [Serializable]
    public class SystemLetter
    {
        /// <summary>
        /// The ID is stored as given; nothing here assigns or checks it.
        /// </summary>
        private int _ID;

        [DataField("ID")]
        public int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _Receiver;

        [DataField("Receiver")]
        public string Receiver
        {
            get { return _Receiver; }
            set { _Receiver = value; }
        }

        private string _Title;

        [DataField("Title")]
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _Contents;

        [DataField("Contents")]
        public string Contents
        {
            get { return _Contents; }
            set { _Contents = value; }
        }

        /// <summary>
        /// DateTime fields that are never set keep default(DateTime), which is DateTime.MinValue,
        /// and string fields that are never set stay null.
        /// </summary>
        private DateTime _StartTime;

        [DataField("StartTime")]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        private DateTime _EndTime;

        [DataField("EndTime")]
        public DateTime EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }

        private DateTime _SendTime;

        [DataField("SendTime")]
        public DateTime SendTime
        {
            get { return _SendTime; }
            set { _SendTime = value; }
        }

        private string _GMName;

        [DataField("GMName")]
        public string GMName
        {
            get { return _GMName; }
            set { _GMName = value; }
        }
    }
}
