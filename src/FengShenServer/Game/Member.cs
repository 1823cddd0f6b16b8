/*
 * Describes a guild member. Guild, user and level come from DataField-bound columns. Contributor,
 * contributor history and skills have no attribute and are filled in by whoever builds the object.
 * Emperor is loaded lazily from EmperorManager.
 */
using System.Collections.Generic;
using System;

namespace FengShenServer.Game
{
    [Serializable]
    public class Member
    {

        private int guildId;
        [DataField("guildId")]
        public int GuildId
        {
            get { return guildId; }
            set { guildId = value; }
        }

        private int userId;
        [DataField("userId")]
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        private int level;
        [DataField("level")]
        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        private EmperorInfo emperor = null;
        public EmperorInfo Emperor
        {
            get 
            {
                // Keeps the first non-null lookup by userId. A null result is not stored, so the
                // lookup runs again on the next read. Changing UserId later does not refresh an
                // emperor that is already stored.
                if (emperor == null)
                    emperor = EmperorManager.Instance.GetEmperor(userId);
                return emperor;
            }
        }

        private GuildContributor contributor;
        public GuildContributor Contributor
        {
            get { return contributor; }
            set { contributor = value; }
        }

        private List<GuildContributorHistory> contributorHistory;
        public List<GuildContributorHistory> ContributorHistory
        {
            get { return contributorHistory; }
            set { contributorHistory = value; }
        }

        private List<MemberSkill> skills;
        public List<MemberSkill> Skills
        {
            get { return skills; }
            set { skills = value; }
        }
    }


}
