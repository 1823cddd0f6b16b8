/*
 * Builds the DbAccessItem objects that save a general's state, its equipment and soldier
 * assignment, and a player's map favourite through stored procedures; this part of DbAccessItemGen
 * holds only these builders. Each method reads fields from the game objects it is given and turns
 * each one into a named, typed StoredProcedureParam through the main channel's database component.
 * It collects them in an ArrayList in a fixed order, then wraps that list with the procedure name,
 * the callback and the callback arguments in a new DbAccessItem. Nothing is sent to the database
 * here: the item is only returned, and its Execute later runs the procedure with the list passed
 * by ref. Every value is read when the builder runs, not when the item executes. A missing
 * optional object is sent as 0, never as null.
 */
using System.Collections;
using HTDB = ServerUtility.HTDBBaseFunc;

namespace FengShenServer
{
    public partial class DbAccessItemGen
    {
        /// <summary>
        /// Builds the item for xsp_SaveGeneralUpgrade, keyed by city ID and general name. It sends
        /// level, experience and potential, the LastLevel/LastInterior/LastForce/LastBrains values,
        /// the UpdDelExp and UpdAddPotential amounts, the caller's skill string and FinalSkill.
        /// city and general are dereferenced, so both must be non-null; strSkill is not checked
        /// here.
        /// </summary>
        public DbAccessItem GenSaveGeneralUpgradeItem(PlayerCityInfo city, GeneralInfo general, string strSkill, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            // Every parameter in this file is made by the main channel's component, whichever
            // channel later runs the item. DbAccessPool.MainDbAccess must therefore be set before
            // any builder is called. Every call in this file passes false as the last argument.
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_level", "tinyint", general.Level, false);
            arr.Add(p);
            // When ConfigInfo.Instance.NoSave is true, the experience is sent as 0 whatever the
            // general holds: for example, CurrExp 12345 goes out as 0. When NoSave is false, the
            // real value is sent. The 0L literal keeps both branches of the conditional typed as
            // long for the bigint parameter.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_currExp", "bigint", ConfigInfo.Instance.NoSave ? 0L : general.CurrExp, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_potential", "double", general.Potential, false);
            arr.Add(p);
            // This timestamp is read from the city, not from the general. The cimelia builder
            // below sends the same city value.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastSaveExpTime", "datetime", city.LastSaveCityGuardExpTime, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastLevel", "tinyint", general.LastLevel, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_updDelExp", "int", general.UpdDelExp, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_updAddPotential", "double", general.UpdAddPotential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastInterior", "smallint", general.LastInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastForce", "smallint", general.LastForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastBrains", "smallint", general.LastBrains, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_strskill", "varchar", strSkill, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_finalskil", "int", general.FinalSkill, false);
            arr.Add(p);
            // The list object is handed to the item, which holds it as SpParams. After Execute,
            // SpParams holds the list that the stored procedure call hands back through its ref
            // argument.
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralUpgrade", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xspz_SaveGeneralFavor. Unlike the city-keyed builders, it is keyed
        /// by the emperor's user ID, and it adds the emperor's NumFavor to the general's name, the
        /// skill string, potential and an added amount. Potential is declared as int here, while
        /// the upgrade builder declares it as double.
        /// </summary>
        public DbAccessItem GenSaveGeneralFavorItem(EmperorInfo emperor, GeneralInfo general, string strSkill, int add, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", emperor.UserID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_numfavor", "int", emperor.NumFavor, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_name", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_skill", "varchar", strSkill, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_potential", "int", general.Potential, false);
            arr.Add(p);
            // The current potential and the added amount go as two separate parameters, and no sum
            // is formed here. For example, Potential 40 with add 5 sends p_potential 40 and
            // p_addpotential 5.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_addpotential", "int", add, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xspz_SaveGeneralFavor", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xspz_SaveGeneralPotential. It carries the same potential and
        /// added-amount pair as the favour builder, but it is keyed by city ID through a parameter
        /// named p_city rather than p_cityID.
        /// </summary>
        public DbAccessItem GenSaveGeneralPotentialItem(PlayerCityInfo city, GeneralInfo general, int add, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_city", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_name", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_potential", "int", general.Potential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_addpotential", "int", add, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xspz_SaveGeneralPotential", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralWashPoint. It sends potential and the base values of
        /// interior, force and brains, read from BaseInterior, BaseForce and BaseBrains, keyed by
        /// city ID and general name.
        /// </summary>
        public DbAccessItem GenSaveGeneralWashPointItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_potential", "double", general.Potential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_interior", "smallint", general.BaseInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_force", "smallint", general.BaseForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_brains", "smallint", general.BaseBrains, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralWashPoint", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralSavePoint. Its parameter names, types and values
        /// match the wash-point builder one for one; only the procedure name differs. A change to
        /// one list therefore does not carry over to the other.
        /// </summary>
        public DbAccessItem GenSaveGeneralSavePointItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_potential", "double", general.Potential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_interior", "smallint", general.BaseInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_force", "smallint", general.BaseForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_brains", "smallint", general.BaseBrains, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralSavePoint", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralUseCimelia. upgradeType and newVal are passed through
        /// exactly as the caller computed them, with newVal as a long sent as bigint. No general
        /// field is read here except the name.
        /// </summary>
        public DbAccessItem GenSaveGeneralUseCimeliaItem(PlayerCityInfo city, GeneralInfo general, int upgradeType, long newVal, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_upgradeType", "int", upgradeType, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newVal", "bigint", newVal, false);
            arr.Add(p);

            // As in the upgrade builder, the save time comes from the city's
            // LastSaveCityGuardExpTime.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastSaveExpTime", "datetime", city.LastSaveCityGuardExpTime, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralUseCimelia", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralLargessCimelia. Besides the city ID and general name,
        /// it sends only the general's Devotion.
        /// </summary>
        public DbAccessItem GenSaveGeneralLargessCimeliaItem(PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_devotion", "int", general.Devotion, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralLargessCimelia", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralAllotSoldier. It sends the general's new soldier
        /// type, count and AutoSupplySoldier setting, together with the city's soldier stock before
        /// the change (lastCitySoldier) and after it (citySoldier). city and general must be
        /// non-null; either soldier-stock argument may be null.
        /// </summary>
        public DbAccessItem GenSaveGeneralAllotSoldierItem(PlayerCityInfo city, GeneralInfo general, CitySoldierInfo lastCitySoldier, CitySoldierInfo citySoldier, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            // A general with no LeadSoldier sends soldier ID 0. The new soldier type is taken from
            // the general, not from citySoldier, whose SoldierItem is never read.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leadSoldierID", "smallint", general.LeadSoldier == null ? 0 : general.LeadSoldier.SoldierID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_leadSoldierNum", "int", general.LeadSoldierNum, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_autoSupplySoldier", "int", general.AutoSupplySoldier, false);
            arr.Add(p);
            // A null lastCitySoldier sends 0 for both its soldier ID and its count, and a null
            // citySoldier sends a new count of 0. For example, if the previous stock is null and
            // the new stock holds 300, the values sent are ID 0, previous count 0 and new count
            // 300.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastLeadSoldierID", "smallint", lastCitySoldier == null ? 0 : lastCitySoldier.SoldierItem.SoldierID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_lastLeadSoldierCurrNum", "int", lastCitySoldier == null ? 0 : lastCitySoldier.Num, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newLeadSoldierCurrNum", "int", citySoldier == null ? 0 : citySoldier.Num, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralAllotSoldier", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveGeneralEquip, which saves one equipment slot of a general.
        /// The new piece's full state is sent, while of the old piece only its position and unique
        /// ID are read. Either equip argument may be null; every new-equip field then goes as 0, or
        /// the old unique ID goes as 0.
        /// </summary>
        public DbAccessItem GenSaveGeneralEquipItem(PlayerCityInfo city, GeneralInfo general, GeneralEquipInfo newGeneralEquip, GeneralEquipInfo oldGeneralEquip, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            // city.Emperor is dereferenced, so the city must have its emperor set.
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", city.Emperor.UserID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            // The slot comes from the new equip and falls back to the old one, then to 0. For
            // example, with a null new equip and an old equip at position 3, the position sent is
            // 3, the new unique ID is 0 and the old unique ID is the old equip's.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipPos", "tinyint", newGeneralEquip != null ? newGeneralEquip.EquipPos : oldGeneralEquip != null ? oldGeneralEquip.EquipPos : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipUniqueID", "int", newGeneralEquip != null ? newGeneralEquip.EquipUniqueID : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipGoodsID", "smallint", newGeneralEquip != null ? newGeneralEquip.GoodsID : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipForgeLevel", "tinyint", newGeneralEquip != null ? newGeneralEquip.ForgeLevel : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipEndure", "smallint", newGeneralEquip != null ? newGeneralEquip.Endure : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipCurrMaxEndure", "smallint", newGeneralEquip != null ? newGeneralEquip.CurrMaxEndure : 0, false);
            arr.Add(p);
            // The nested conditional reads as newGeneralEquip != null ? (GiftCertificateOpen ? 1 :
            // 0) : 0. A bool is thus sent as 1 or 0 for the bit parameter, and a null equip sends
            // 0.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipGiftCertificateOpen", "bit", newGeneralEquip != null ? newGeneralEquip.GiftCertificateOpen ? 1 : 0 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem1", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem1 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem2", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem2 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem3", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem3 : 0, false);
            arr.Add(p);
            // This is the only old-equip field read here other than the position fallback.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_oldEquipUniqueID", "int", oldGeneralEquip != null ? oldGeneralEquip.EquipUniqueID : 0, false);
            arr.Add(p);
            // isTie uses the same bool-to-1/0 pattern as above, but it is declared as int, not
            // bit.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_isTie", "int", newGeneralEquip != null ? newGeneralEquip.isTie ? 1 : 0 : 0, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveGeneralEquip", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }


        /// <summary>
        /// Builds the item for xspz_SavePVPGeneralEquip. It is keyed by the given user ID and
        /// general name, and it takes no city and no old equip. With a null newGeneralEquip, every
        /// value after the name is 0, including the slot, because there is no old equip to fall
        /// back on.
        /// </summary>
        public DbAccessItem GenSavePVPGeneralEquipItem(int userID, GeneralInfo general, GeneralEquipInfo newGeneralEquip, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            arr.Add(p);
            // Unlike the city equip builder, a null equip here gives position 0 with no fallback.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipPos", "tinyint", newGeneralEquip != null ? newGeneralEquip.EquipPos : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipUniqueID", "int", newGeneralEquip != null ? newGeneralEquip.EquipUniqueID : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipGoodsID", "smallint", newGeneralEquip != null ? newGeneralEquip.GoodsID : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipForgeLevel", "tinyint", newGeneralEquip != null ? newGeneralEquip.ForgeLevel : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipEndure", "smallint", newGeneralEquip != null ? newGeneralEquip.Endure : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipCurrMaxEndure", "smallint", newGeneralEquip != null ? newGeneralEquip.CurrMaxEndure : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newEquipGiftCertificateOpen", "bit", newGeneralEquip != null ? newGeneralEquip.GiftCertificateOpen ? 1 : 0 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem1", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem1 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem2", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem2 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_newHoleGem3", "int", newGeneralEquip != null ? newGeneralEquip.HoleGem3 : 0, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_isTie", "int", newGeneralEquip != null ? newGeneralEquip.isTie ? 1 : 0 : 0, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xspz_SavePVPGeneralEquip", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xspz_SavePVPBagEquip from plain values, so no game object is
        /// dereferenced and nothing here can be null except p_generalName. p_equipID feeds the
        /// parameter named p_equipUniqueID, and the position is declared as int here rather than
        /// tinyint as in the two equip builders.
        /// </summary>
        public DbAccessItem GenSavePVPBagEquipItem(int p_userID, int p_equipID, int p_equipPos, string p_generalName, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", p_userID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipUniqueID", "int", p_equipID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipPos", "int", p_equipPos, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", p_generalName, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xspz_SavePVPBagEquip", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xspz_SaveGeneralMetempsychosisState, a wide snapshot of one general.
        /// It sends pay, GenGu, experience, current and base strength and energy, base, initial and
        /// last attributes, the transform-work fields, reinforcement, AddPoint and ProfessionType.
        /// The city comes in as a plain ID, and every numeric parameter is declared as int except
        /// the bigint experience. general must be non-null.
        /// </summary>
        public DbAccessItem GenSaveGeneralMetempsychosisStateItem(int cityID, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Name", "varchar", general.Name, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CityID", "int", cityID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Level", "int", general.Level, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Pay", "int", general.Pay, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_GenGu", "int", general.GenGu, false);
            arr.Add(p);
            // The same NoSave rule as in the upgrade builder applies: with NoSave true, experience
            // is sent as 0.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrExp", "bigint", ConfigInfo.Instance.NoSave ? 0L : general.CurrExp, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrStrength", "int", general.CurrStrength, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Strength", "int", general.BaseStrength, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_CurrEnergy", "int", general.CurrEnergy, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Energy", "int", general.BaseEnergy, false);
            arr.Add(p);
            // This timestamp is the general's own LastSaveCurrTime, unlike the city-derived save
            // time used by the upgrade and cimelia builders.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastSaveCurrTime", "datetime", general.LastSaveCurrTime, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Potential", "int", general.Potential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Interior", "int", general.BaseInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Force", "int", general.BaseForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_Brains", "int", general.BaseBrains, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitInterior", "int", general.InitInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitForce", "int", general.InitForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitBrains", "int", general.InitBrains, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastLevel", "int", general.LastLevel, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_UpdAddPotential", "int", general.UpdAddPotential, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_UpdDelExp", "int", general.UpdDelExp, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastInterior", "int", general.LastInterior, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastForce", "int", general.LastForce, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LastBrains", "int", general.LastBrains, false);
            arr.Add(p);
            // The state value itself is sent as the general holds it; no transition is computed
            // here.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MetempsychosisState", "int", general.MetempsychosisState, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_InitGenGu", "int", general.InitGenGu, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_FavorName", "varchar", general.FavorName, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_TransformWorkTimes", "int", general.TransformWorkTimes, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ReinforceSoldierID", "int", general.ReinforceSoldierID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ReinforceScale", "int", general.ReinforceScale, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_LevelBeforeTransformWork", "int", general.LevelBeforeTransformWork, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_PotentialAddByTransformWork", "int", general.PotentialAddByTransformWork, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_MoneyTransformWork", "int", general.MoneyTransformWork, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_AddPoint", "int", general.AddPoint, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_ProfessionType", "int", general.ProfessionType, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xspz_SaveGeneralMetempsychosisState", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        /// <summary>
        /// Builds the item for xsp_SaveEmperorFavorite, one favourite map spot for a user. The spot
        /// is identified by user ID and map X/Y sent as smallint, along with its collect name and
        /// description. fav must be non-null.
        /// </summary>
        public DbAccessItem GenSaveFavoriteItem(int userID, FavoriteInfo fav, bool removeIt, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList arr = new ArrayList();
            HTDB.StoredProcedureParam p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_userID", "int", userID, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_posX", "smallint", fav.MapPos.X, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_posY", "smallint", fav.MapPos.Y, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_collectName", "varchar", fav.CollectName, false);
            arr.Add(p);
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_describe", "varchar", fav.Describe, false);
            arr.Add(p);
            // The bool becomes the bit flag: removeIt true sends 1 and false sends 0. The same
            // name, description and position are sent in both cases.
            p = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_removeit", "bit", removeIt ? 1 : 0, false);
            arr.Add(p);
            DbAccessItem item = new DbAccessItem("xsp_SaveEmperorFavorite", arr, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
    }
}
