/*
 * Defines serializable data records for guild features, each a set of private fields behind
 * get/set properties. Apart from one getter that routes through a helper, the properties store and
 * return values exactly as given, with no range, null or duplicate checks, so any validation has
 * to happen in the code that fills them. Most properties carry a DataField attribute whose key is
 * lower-case or underscored and can differ from the property name, so renaming a property leaves
 * its key unchanged.
 */
using System;
using ServerUtility;

namespace FengShenServer.Game
{
    /// <summary>
    /// Pairs a name with a timestamp; both DataField keys match the backing field names exactly.
    /// </summary>
    [Serializable]
    public class GuildLog
    {
        /// <summary>
        /// Both fields start at their defaults, a null name and DateTime.MinValue, until set.
        /// </summary>
        private string name;
        private DateTime logTime;
        [DataField("name")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [DataField("logTime")]
        public DateTime LogTime
        {
            get { return logTime; }
            set { logTime = value; }
        }
    }
    /// <summary>
    /// The attribute sits before the doc comment but still applies to AuditItem. Each item is one
    /// pending join request, keyed by the applicant's user ID and its creation time.
    /// </summary>
    [Serializable]
    /// <summary>
    /// 加入帮派申请玩家条目
    /// </summary>
    public class AuditItem
    {
        private int userId;
        private DateTime createTime;
        /// <summary>
        /// 入帮申请者的UserID
        /// </summary>
        [DataField("userId")]
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// 条目创建时间
        /// </summary>
        [DataField("createTime")]
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
    }
    /// <summary>
    /// 帮派招人楼宇信息
    /// </summary>
    [Serializable]
    public class InviteItem
    {
        /// <summary>
        /// One item links a guild ID, a user ID and an invite ID; nothing here stops two items from
        /// carrying the same combination.
        /// </summary>
        private int guildId;
        private int userId;
        private int inviteId;
        /// <summary>
        /// inviteTime is stored as passed; no local-versus-UTC conversion happens in this class.
        /// </summary>
        private DateTime inviteTime;
        /// <summary>
        /// 所属帮派的ID
        /// </summary>
        [DataField("guildId")]
        public int GuildId
        {
            get { return guildId; }
            set { guildId = value; }
        }
        /// <summary>
        /// 入帮申请者的UserID
        /// </summary>
        [DataField("userId")]
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// 招聘ID
        /// </summary>
        [DataField("inviteId")]
        public int InviteId
        {
            get { return inviteId; }
            set { inviteId = value; }
        }
        /// <summary>
        /// 条目创建时间
        /// </summary>
        [DataField("inviteTime")]
        public DateTime InviteTime
        {
            get { return inviteTime; }
            set { inviteTime = value; }
        }
    }
    /// <summary>
    /// 帮派战报条目
    /// </summary>
    [Serializable]
    public class GuildReport
    {
        /// <summary>
        /// The backing fields hold raw values. Only content is read through a helper rather than
        /// returned directly.
        /// </summary>
        private int reportId;//ID
        private int guildId;//帮派ID
        private string category;//类型
        private string title;//标题
        private string start;//发起人
        private string startPos;//发起人的职务
        private string occur;//发生人名
        private string occurPos;//发生人名的职务
        private string content;//内容
        /// <summary>
        /// blobContent and content are separate fields; setting one does not update the other.
        /// </summary>
        private byte[] blobContent;//压缩后的字节块
        private DateTime createTime;//创建时间
        private string startUser;//发起人名字
        private string occurUser;//发生人名字
        private string opponentGuild;//对手帮派名字
        /// <summary>
        /// 自动清理帮派战报正文内容Timer
        /// </summary>
        public long AutoCleanContentTimerID = -1L;
        /// <summary>
        /// ID
        /// </summary>
        [DataField("id")]
        public int ReportId
        {
            // The key "id" differs from the property name ReportId, so renaming the property does
            // not change the key.
            get { return reportId; }
            set { reportId = value; }
        }
        /// <summary>
        /// 帮派ID
        /// </summary>
        [DataField("guildid")]
        public int GuildId
        {
            // The key "guildid" is all lower-case, while the property is GuildId.
            get { return guildId; }
            set { guildId = value; }
        }
        /// <summary>
        /// 类型
        /// </summary>
        [DataField("category")]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary>
        /// 标题
        /// </summary>
        [DataField("title")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        /// <summary>
        /// 发起人
        /// </summary>
        [DataField("start")]
        public string Start
        {
            get { return start; }
            set { start = value; }
        }
        /// <summary>
        /// 发起人的帮派职务
        /// </summary>
        [DataField("startPos")]
        public string StartPos
        {
            get { return startPos; }
            set { startPos = value; }
        }
        /// <summary>
        /// 发生人
        /// </summary>
        [DataField("occur")]
        public string Occur
        {
            get { return occur; }
            set { occur = value; }
        }
        /// <summary>
        /// 发生人的帮派职务
        /// </summary>
        [DataField("occurPos")]
        public string OccurPos
        {
            get { return occurPos; }
            set { occurPos = value; }
        }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content
        {
            // Unlike every other getter in this file, this one routes the stored value through
            // HTBaseFunc.NullToStr. The setter stores the value as given, and this property
            // carries no DataField attribute.
            get { return HTBaseFunc.NullToStr(content); }
            set { content = value; }
        }
        /// <summary>
        /// 压缩后的字节块
        /// </summary>
        public byte[] BlobContent
        {
            // BlobContent has no DataField attribute either. The array reference is stored and
            // returned as is, so the caller and this object share the same bytes.
            get { return blobContent; }
            set { blobContent = value; }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DataField("createTime")]
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }
        /// <summary>
        /// 发起人
        /// </summary>
        [DataField("startUser")]
        public string StartUser
        {
            // StartUser and OccurUser are separate from Start and Occur; setting one pair leaves
            // the other untouched.
            get { return startUser; }
            set { startUser = value; }
        }
        /// <summary>
        /// 发生人
        /// </summary>
        [DataField("occurUser")]
        public string OccurUser
        {
            get { return occurUser; }
            set { occurUser = value; }
        }
        /// <summary>
        /// 对手帮派名字
        /// </summary>
        [DataField("opponentGuild")]
        public string OpponentGuild
        {
            get { return opponentGuild; }
            set { opponentGuild = value; }
        }
    }
    /// <summary>
    /// Each entry is one personnel change line with its ID and timestamp. The text is free-form and
    /// is not checked here.
    /// </summary>
    [Serializable]
    /// <summary>
    /// 人事变动(晋升、加入、离开)
    /// </summary>
    public class GuildHRLog
    {
        private int id;
        private string log;
        private DateTime logTime;
        /// <summary>
        /// 自增ID
        /// </summary>
        [DataField("id")]
        public int Id
        {
            // Id is stored as given; this class assigns no value of its own.
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// 人事日志
        /// </summary>
        [DataField("log")]
        public string Log
        {
            get { return log; }
            set { log = value; }
        }
        /// <summary>
        /// 日志生成时间
        /// </summary>
        [DataField("logTime")]
        public DateTime LogTime
        {
            get { return logTime; }
            set { logTime = value; }
        }
    }
    /// <summary>
    /// 帮派账本记录
    /// </summary>
    [Serializable]
    public class GuildManifest
    {
        /// <summary>
        /// Fields without an access modifier are private. The int unit and the long amount are
        /// independent, so nothing here ties an amount to a particular currency value.
        /// </summary>
        int userid;
        string category;
        int unit;
        long amount;
        DateTime create_ts;

        /// <summary> 玩家id </summary>
        [DataField("userid")]
        public int UserId
        {
            get { return userid; }
            set { userid = value; }
        }
        /// <summary> 事件类别 </summary>
        [DataField("category")]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary> 货币类型 </summary>
        [DataField("unit")]
        public int Unit
        {
            get { return unit; }
            set { unit = value; }
        }
        /// <summary> 数量 </summary>
        [DataField("amount")]
        public long Amount
        {
            // Amount is a long, so values beyond the int range fit without overflow.
            get { return amount; }
            set { amount = value; }
        }

        /// <summary> 创建时间 </summary>
        [DataField("create_ts")]
        public DateTime CreateTime
        {
            // The property CreateTime is bound to the key "create_ts", which matches the
            // underscored backing field name.
            get { return create_ts; }
            set { create_ts = value; }
        }
    }
    /// <summary>
    /// 帮派账本
    /// </summary>
    [Serializable]
    public class GuildContributorHistory
    {
        /// <summary>
        /// This class has the same shape as GuildManifest but without a unit field, and its long
        /// amount is named cost.
        /// </summary>
        int userid;
        string category;
        long cost;
        DateTime create_ts;

        /// <summary> 玩家id </summary>
        [DataField("userid")]
        public int UserId
        {
            get { return userid; }
            set { userid = value; }
        }
        /// <summary> 事件类别 </summary>
        [DataField("category")]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        /// <summary> 银两数 </summary>
        [DataField("cost")]
        public long Cost
        {
            // Cost is a long, so large sums fit; no sign check is made.
            get { return cost; }
            set { cost = value; }
        }

        /// <summary> 创建时间 </summary>
        [DataField("create_ts")]
        public DateTime CreateTime
        {
            get { return create_ts; }
            set { create_ts = value; }
        }

    }
    /// <summary>
    /// 成员技能
    /// </summary>
    [Serializable]
    public class MemberSkill
    {
        /// <summary>
        /// Pairs a guild and a member with one skill, a finish time and an int status. No field
        /// constrains status to any range.
        /// </summary>
        int guildid;
        int memberid;
        int skillid;
        DateTime finish;
        int status;

        /// <summary> 帮派id </summary>
        [DataField("guildid")]
        public int GuildId
        {
            get { return guildid; }
            set { guildid = value; }
        }
        /// <summary> 成员id </summary>
        [DataField("memberid")]
        public int MemberId
        {
            get { return memberid; }
            set { memberid = value; }
        }

        /// <summary> 生活技能id </summary>
        [DataField("skillid")]
        public int SkillId
        {
            get { return skillid; }
            set { skillid = value; }
        }

        /// <summary> 完成时间 </summary>
        [DataField("finish")]
        public DateTime Finish
        {
            // finish stays DateTime.MinValue until it is set.
            get { return finish; }
            set { finish = value; }
        }

        /// <summary> 状态 </summary>
        [DataField("status")]
        public int Status
        {
            get { return status; }
            set { status = value; }
        }

    }
}
