/*
 * Defines mail records: PartialLetter carries the header fields plus body text, and Letter extends
 * it with status, type, fee, system ID and an attachment list. UserItem pairs a user ID with an
 * item ID and a type. All properties are plain field wrappers without checks. A Letter can be
 * built empty or from an existing PartialLetter, which copies the header fields across.
 */
using System;
using System.Collections.Generic;

namespace FengShenServer.Game
{
    /// <summary>
    /// 信件完整信息
    /// </summary>
    [Serializable]
    public class Letter : PartialLetter
    {
        public Letter()
        {
        }

        /// <summary>
        /// Copies the eight PartialLetter properties one by one. Status, Type, Fee and SysId stay 0
        /// and Attachments stays null, so callers that need them must set them afterwards. A null
        /// pl throws NullReferenceException at the first read.
        /// </summary>
        public Letter(PartialLetter pl)
        {
            Id = pl.Id;
            SenderId = pl.SenderId;
            Sender = pl.Sender;
            ReceiverId = pl.ReceiverId;
            Receiver = pl.Receiver;
            Title = pl.Title;
            Content = pl.Content;
            Time = pl.Time;
        }

        [DataField("status")]
        public int Status
        {
            get { return status; }
            set { status = value; }
        } private int status;

        [DataField("type")]
        public int Type
        {
            get { return type; }
            set { type = value; }
        } private int type;

        [DataField("fee")]
        public int Fee
        {
            get { return fee; }
            set { fee = value; }
        } private int fee;

        [DataField("sysId")]
        public int SysId
        {
            get { return sysId; }
            set { sysId = value; }
        } private int sysId;

        /// <summary>
        /// Attachments has no DataField tag and no initializer, so it is null rather than an empty
        /// list until assigned. Callers must check for null before iterating.
        /// </summary>
        public List<Attachment> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        } private List<Attachment> attachments;
    }

    /// <summary>
    /// 信件基本信息
    /// </summary>
    [Serializable]
    public class PartialLetter
    {
        [DataField("id")]
        public int Id
        {
            get { return id; }
            set { id = value; }
        } private int id;

        [DataField("senderId")]
        public int SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        } private int senderId;

        [DataField("receiverId")]
        public int ReceiverId
        {
            get { return receiverId; }
            set { receiverId = value; }
        } private int receiverId;

        [DataField("sender")]
        public string Sender
        {
            get { return sender; }
            set { sender = value; }
        } private string sender;

        [DataField("receiver")]
        public string Receiver
        {
            get { return receiver; }
            set { receiver = value; }
        } private string receiver;

        [DataField("title")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        } private string title;

        /// <summary>
        /// Content is the only PartialLetter property without a DataField tag.
        /// </summary>
        public string Content
        {
            get { return content; }
            set { content = value; }
        } private string content;

        /// <summary>
        /// Time is tagged create_ts and stored in the create_ts field. It holds DateTime.MinValue
        /// until set.
        /// </summary>
        [DataField("create_ts")]
        public DateTime Time
        {
            get { return create_ts; }
            set { create_ts = value; }
        } private DateTime create_ts;
    }

    /// <summary>
    /// 玩家物品
    /// </summary>
    [Serializable]
    public class UserItem
    {
        [DataField("userid")]
        public int UserId
        {
            get { return userid; }
            set { userid = value; }
        } private int userid;

        [DataField("uid")]
        public int UId
        {
            get { return uid; }
            set { uid = value; }
        } private int uid;

        [DataField("type")]
        public int Type
        {
            get { return type; }
            set { type = value; }
        } private int type;
    }
}
