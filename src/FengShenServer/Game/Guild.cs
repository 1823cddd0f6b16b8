/*
 * Defines two serializable data holders for the game server: a Report record whose properties
 * mostly carry DataField names, and a Guild that extends GuildLite with text fields, relation,
 * member, log, audit, invite, finance, skill and buff lists, plus an in-memory goods bag. Apart
 * from GoodsBag, the collections declared on Guild start null and must be assigned by whoever
 * builds the guild. Goods go through AddGuildGoods, which looks up an entry with GetGuildGoods and
 * either creates it under this guild's Id or adds to its count.
 */
namespace FengShenServer.Game
{
    using System;
    using System.Collections.Generic;
    using ServerUtility;
    

    /// <summary>
    /// Report keeps each value in a private backing field; most properties carry a DataField name
    /// equal to the field name, while Content and BlobContent carry none.
    /// </summary>
    [Serializable]
    public class Report
    {
        private int reportId;

        [DataField("reportId")]
        public int ReportId
        {
            get { return reportId; }
            set { reportId = value; }
        }

        private int userId;

        [DataField("userId")]
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private string category;

        [DataField("category")]
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        private string title;

        [DataField("title")]
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        private string start;

        [DataField("start")]
        public string Start
        {
            get { return start; }
            set { start = value; }
        }

        private string startPos;

        [DataField("startPos")]
        public string StartPos
        {
            get { return startPos; }
            set { startPos = value; }
        }

        private string occur;

        [DataField("occur")]
        public string Occur
        {
            get { return occur; }
            set { occur = value; }
        }

        private string occurPos;

        [DataField("occurPos")]
        public string OccurPos
        {
            get { return occurPos; }
            set { occurPos = value; }
        }

        private string content;

        public string Content
        {
            // The getter passes the stored value through HTBaseFunc.NullToStr instead of returning
            // it directly, while the setter stores whatever it is given.
            get { return HTBaseFunc.NullToStr(content); }
            set { content = value; }
        }

        private byte[] blobContent;

        public byte[] BlobContent
        {
            get { return blobContent; }
            set { blobContent = value; }
        }

        private DateTime createTime;

        [DataField("createTime")]
        public DateTime CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        private DateTime readTime;

        [DataField("readTime")]
        public DateTime ReadTime
        {
            get { return readTime; }
            set { readTime = value; }
        }

        /// <summary>
        /// Public field with an initial value of -1 and no DataField attribute; nothing in this
        /// class changes it.
        /// </summary>
        public long AutoCleanContentTimerID = -1;
    }

    /// <summary>
    /// 军团详细信息结构
    /// </summary>
    [Serializable]
    public class Guild : GuildLite
    {
        private string brief;

        [DataField("brief")]
        public string Brief
        {
            get { return brief; }
            set { brief = value; }
        }

        private string bulletin;

        [DataField("bulletin")]
        public string Bulletin
        {
            get { return bulletin; }
            set { bulletin = value; }
        }

        /// <summary>
        /// Friends, Neutrals and Enemies hold GuildLite entries rather than full Guild objects.
        /// </summary>
        private List<GuildLite> friends;

        public List<GuildLite> Friends
        {
            get { return friends; }
            set { friends = value; }
        }

        private List<GuildLite> neutrals;
        
        public List<GuildLite> Neutrals
        {
            get { return neutrals; }
            set { neutrals = value; }
        }

        private List<GuildLite> enemies;
        
        public List<GuildLite> Enemies
        {
            get { return enemies; }
            set { enemies = value; }
        }

        /// <summary>
        /// Computed from Members on every read rather than stored, so it always matches the list;
        /// reading it before Members is assigned throws NullReferenceException.
        /// </summary>
        public long MemberCount
        {
            get { return Members.Count; }
        }

        private List<Member> members;
        
        public List<Member> Members
        {
            get { return members; }
            set { members = value; }
        }

        private List<GuildLog> log;
        
        public List<GuildLog> Log
        {
            get { return log; }
            set { log = value; }
        }

        private List<AuditItem> audits;
        
        public List<AuditItem> Audits
        {
            get { return audits; }
            set { audits = value; }
        }

        private List<InviteItem> invites;
        
        public List<InviteItem> Invites
        {
            get { return invites; }
            set { invites = value; }
        }

        private List<GuildReport> reports;
        
        public List<GuildReport> Reports
        {
            get { return reports; }
            set { reports = value; }
        }

        private GuildAsset asset;
        
        public GuildAsset Asset
        {
            get { return asset; }
            set { asset = value; }
        }

        private List<GuildManifest> incomeManifest;
        
        public List<GuildManifest> IncomeManifest
        {
            get { return incomeManifest; }
            set { incomeManifest = value; }
        }

        private List<GuildManifest> payoutManifest;
        
        public List<GuildManifest> PayoutManifest
        {
            get { return payoutManifest; }
            set { payoutManifest = value; }
        }
        private List<GuildSkill> skills;

        public List<GuildSkill> Skills
        {
            get { return skills; }
            set { skills = value; }
        }

        /// <summary>
        /// Keyed by goods id and created with the object, so unlike the list properties it starts
        /// empty rather than null.
        /// </summary>
        public Dictionary<int, GuildGoods> GoodsBag = new Dictionary<int,GuildGoods>();
        private List<GuildHRLog> hrlog;

        public List<GuildHRLog> HRLog
        {
            get { return hrlog; }
            set { hrlog = value; }
        }

        private List<GuildElohimBuff> _lElohimBuffLst;

        public List<GuildElohimBuff> ElohimBuffLst
        {
            get { return _lElohimBuffLst; }
            set { _lElohimBuffLst = value; }
        }

        /// <summary>
        /// Returns the bag entry for goodsid, or null when the key is absent, so callers must check
        /// for null before using the result.
        /// </summary>
        public GuildGoods GetGuildGoods(int goodsid)
        {
            if (GoodsBag.ContainsKey(goodsid)) return GoodsBag[goodsid];
            else return null;
        }

        /// <summary>
        /// Adds num of a goods id to the bag and returns the entry. Example: with goods 5 absent,
        /// AddGuildGoods(5, 3) creates an entry with Num 3; a later AddGuildGoods(5, 2) finds that
        /// entry and raises Num to 5, and both calls return the same object.
        /// </summary>
        public GuildGoods AddGuildGoods(int goodsid, int num)
        {
            GuildGoods gd = GetGuildGoods(goodsid);
            if (gd == null)
            {
                gd = new GuildGoods();
                gd.GoodsID = goodsid;
                // The new entry takes GuildId from the inherited Id, so Id has to be set before
                // goods are added or the entry records whatever Id held at that moment.
                gd.GuildId = Id;
                gd.Num = num;
                GoodsBag.Add(goodsid, gd);
            }
            else
            {
                // The existing entry is changed in place, so any caller already holding it sees
                // the new count; num is not range-checked, so a negative value lowers the count.
                gd.Num += num;
            }

            return gd;
        }
    }
}
