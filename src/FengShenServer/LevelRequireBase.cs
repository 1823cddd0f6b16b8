/*
 * Collects the requirements for one level of an item in five lists: property, building, resource,
 * technology and cimelia. Each list stays null until its first Add call creates it, so readers
 * must treat null as no requirements of that kind. Every kind has two Add overloads. One builds
 * the info object from an ID and a number, and the other stores an object prepared elsewhere. Both
 * append without checking for duplicates and always return true, so callers learn nothing from the
 * result.
 */
using System.Collections;

namespace FengShenServer
{
    /// <summary>
    /// 等级要求基类（建造要求和升级要求都要集成此类）
    /// </summary>
    public class LevelRequireBase
    {
        public int Level;
        /// <summary>
        /// These are untyped ArrayLists: the Add methods store ProperityRequireInfo,
        /// BuildRequireInfo and similar objects, and readers must cast each item to the matching
        /// type.
        /// </summary>
        public System.Collections.ArrayList ProperityRequireList = null;
        public System.Collections.ArrayList BuildRequireList = null;
        public System.Collections.ArrayList ResourceRequireList = null;
        public System.Collections.ArrayList TechnologyRequireList = null;
        public System.Collections.ArrayList CimeliaRequireList = null;

        public bool AddProperityRequire(int iNamedID, int requireNum)
        {
            ProperityRequireInfo requireInfo = new ProperityRequireInfo();
            // The int is cast straight to EnumNamed without a range check, so any int value is
            // stored.
            requireInfo.NamedID = (EnumNamed)iNamedID;
            requireInfo.RequireNum = requireNum;
            if (ProperityRequireList == null)
                ProperityRequireList = new ArrayList();

            ProperityRequireList.Add(requireInfo);
            return true;
        }

        public bool AddProperityRequire(ProperityRequireInfo require)
        {
            if (ProperityRequireList == null)
                ProperityRequireList = new ArrayList();

            ProperityRequireList.Add(require);
            return true;
        }

        /// <summary>
        /// Building and technology requirements carry a required level. Property, resource and
        /// cimelia requirements carry a required count instead.
        /// </summary>
        public bool AddBuildRequire(int iNamedID, int requireLevel)
        {
            BuildRequireInfo requireInfo = new BuildRequireInfo();
            requireInfo.NamedID = (EnumNamed)iNamedID;
            requireInfo.RequireLevel = requireLevel;
            if (BuildRequireList == null)
                BuildRequireList = new ArrayList();

            BuildRequireList.Add(requireInfo);
            return true;
        }

        public bool AddBuildRequire(BuildRequireInfo require)
        {
            if (BuildRequireList == null)
                BuildRequireList = new ArrayList();

            BuildRequireList.Add(require);
            return true;
        }

        public bool AddResourceRequire(int iNamedID, int requireNum)
        {
            ResourceRequireInfo requireInfo = new ResourceRequireInfo();
            requireInfo.NamedID = (EnumNamed)iNamedID;
            requireInfo.RequireNum = requireNum;
            if (ResourceRequireList == null)
                ResourceRequireList = new ArrayList();

            ResourceRequireList.Add(requireInfo);
            return true;
        }

        public bool AddResourceRequire(ResourceRequireInfo require)
        {
            if (ResourceRequireList == null)
                ResourceRequireList = new ArrayList();

            ResourceRequireList.Add(require);
            return true;
        }

        public bool AddTechnologyRequire(int iNamedID, int requireLevel)
        {
            TechnologyRequireInfo requireInfo = new TechnologyRequireInfo();
            requireInfo.NamedID = (EnumNamed)iNamedID;
            requireInfo.RequireLevel = requireLevel;
            if (TechnologyRequireList == null)
                TechnologyRequireList = new ArrayList();

            TechnologyRequireList.Add(requireInfo);
            return true;
        }

        public bool AddTechnologyRequire(TechnologyRequireInfo require)
        {
            if (TechnologyRequireList == null)
                TechnologyRequireList = new ArrayList();

            TechnologyRequireList.Add(require);
            return true;
        }

        /// <summary>
        /// Cimelia requirements keep the raw int ID rather than converting it to an EnumNamed
        /// value.
        /// </summary>
        public bool AddCimeliaRequire(int cimeliaID, int requireNum)
        {
            CimeliaRequireInfo require = new CimeliaRequireInfo();
            require.CimeliaID = cimeliaID;
            require.RequireNum = requireNum;
            if (CimeliaRequireList == null)
                CimeliaRequireList = new ArrayList();

            CimeliaRequireList.Add(require);
            return true;
        }

        /// <summary>
        /// The passed object is stored as given, so later changes the caller makes to it show up in
        /// the list.
        /// </summary>
        public bool AddCimeliaRequire(CimeliaRequireInfo require)
        {
            if (CimeliaRequireList == null)
                CimeliaRequireList = new ArrayList();

            CimeliaRequireList.Add(require);
            return true;
        }
    }

}
