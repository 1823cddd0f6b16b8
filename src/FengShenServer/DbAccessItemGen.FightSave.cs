/*
 * Builds DbAccessItem objects, each holding a stored-procedure name, an ordered ArrayList of
 * parameters, and the caller's completion callback, finish parameters and error-only flag; none of
 * these methods runs a query itself. Collection arguments are first flattened into one varchar
 * parameter: entries are joined with ";", a key is split from its values by "=", and values are
 * separated by ",". Army, battle, city and money items build their parameters through
 * DbAccessPool.MainDbAccess, while the mail and quest items use DbAccessPool.SecdDbAccess. The
 * DbAccessItem constructor receives no pool, so the caller decides where the returned item is
 * submitted.
 */
using System;
using System.Collections;
using FengShenServer;


namespace FengShenServer
{
	public partial class DbAccessItemGen
	{
		/// <summary>
		/// Flattens two lists into one string each. Soldiers with ID 3 (Num 100, InjuredNum 5,
		/// FleeNum 2) and ID 7 (50, 0, 1) give "3=100,5,2;7=50,0,1". A general named A leading 40
		/// of soldier 3 gives "A=3,40". Empty lists give empty strings, and the item is still
		/// built. A null list makes the foreach throw NullReferenceException. An element of another
		/// type throws InvalidCastException at the loop's cast.
		/// </summary>
		public DbAccessItem GenSaveArmySoldierAdjustItem( PlayerCityInfo city, ArrayList adjustSoldierList, ArrayList generalList, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			string adjustSoldierStr = "";
			foreach( CitySoldierInfo item in adjustSoldierList )
			{
				// Adds the separator only when something has already been written, so the string
				// has no leading or trailing ";". Each entry always contains "=", so the
				// accumulated string is never empty after the first entry.
				if( adjustSoldierStr != "" ) adjustSoldierStr += ";";
				adjustSoldierStr += item.SoldierItem.SoldierID + "=" + item.Num + "," + item.InjuredNum + "," + item.FleeNum;
			}
			string adjustGeneralStr = "";
			foreach( GeneralInfo item in generalList )
			{
				if( adjustGeneralStr != "" ) adjustGeneralStr += ";";
				// A general with no LeadSoldier is written with soldier ID 0, keeping every entry
				// in the same two-value shape.
				adjustGeneralStr += item.Name + "=" + (item.LeadSoldier == null ? 0 : item.LeadSoldier.SoldierID) + "," + item.LeadSoldierNum;
			}

			// The parameters are added in the order they are generated: city ID, soldier string,
			// general string.
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_adjustSoldierStr", "varchar", adjustSoldierStr, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_adjustGeneralStr", "varchar", adjustGeneralStr, false );
			paramList.Add( param );
			
			// The procedure name, parameter list and callback data are only packaged here; the
			// caller must submit the item for anything to reach the database.
			DbAccessItem item2 = new DbAccessItem( "xsp_SaveArmySoldierAdjust", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item2;
		}

		/// <summary>
		/// Each ArmyGeneralLeadInfo value in the table becomes "name=targetCityID". For example,
		/// generals A and B moving to city 12 give "A=12;B=12". Hashtable enumeration order is not
		/// defined, so entry order can differ between calls. A null table yields an empty string,
		/// and the item is still created. Unlike most builders here, onFinishOnlyDealError has no
		/// default.
		/// </summary>
		public DbAccessItem GenSaveArmyGeneralDispatchInItem( PlayerCityInfo city, PlayerCityInfo targetCity, Hashtable armyGeneralLeadList, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			string generalDispatchStr = "";
			// A null table is treated like an empty one instead of throwing.
			if( armyGeneralLeadList != null )
			{
				foreach( ArmyGeneralLeadInfo item in armyGeneralLeadList.Values )
				{
					if( generalDispatchStr != "" ) generalDispatchStr += ";";
					// targetCity is dereferenced once per entry, so a null targetCity only fails
					// when the table holds at least one general.
					generalDispatchStr += item.General.Name + "=" + targetCity.CityID;
				}
			}

			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_generalDispatchStr", "varchar", generalDispatchStr, false );
			paramList.Add( param );
			
			DbAccessItem item2 = new DbAccessItem( "xsp_SaveArmyGeneralDispatchIn", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item2;
		}

		/// <summary>
		/// Same procedure and string format as GenSaveArmyGeneralDispatchInItem, but the table's
		/// values must be GeneralInfo objects, not ArmyGeneralLeadInfo. Passing the other kind of
		/// table throws InvalidCastException in the loop. Here onFinishOnlyDealError defaults to
		/// false.
		/// </summary>
		public DbAccessItem GenSaveArmyGeneralDispatchInItemAfterOcuppy( PlayerCityInfo city, PlayerCityInfo targetCity, Hashtable armyGeneralLeadList, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			string generalDispatchStr = "";
			if( armyGeneralLeadList != null )
			{
				foreach( GeneralInfo item in armyGeneralLeadList.Values )
				{
					if( generalDispatchStr != "" ) generalDispatchStr += ";";
					generalDispatchStr += item.Name + "=" + targetCity.CityID;
				}
			}

			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_generalDispatchStr", "varchar", generalDispatchStr, false );
			paramList.Add( param );
			
			DbAccessItem item2 = new DbAccessItem( "xsp_SaveArmyGeneralDispatchIn", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item2;
		}

		/// <summary>
		/// Sends seven scalar parameters and builds no string. city.Emperor must be non-null
		/// because the user ID is read from it. saveType and fieldLevel are declared tinyint and
		/// the coordinates smallint, so values outside those ranges depend on how the parameter
		/// component and database handle them.
		/// </summary>
		public DbAccessItem GenSaveArmyOccupySuccItem( int saveType, PlayerCityInfo city, MapPosInfo targetPos, DateTime occupyTime, int fieldLevel, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_saveType", "tinyint", saveType, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_userID", "int", city.Emperor.UserID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_posX", "smallint", targetPos.X, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_posY", "smallint", targetPos.Y, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_occupyTime", "datetime", occupyTime, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_fieldLevel", "tinyint", fieldLevel, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveArmyOccupySucc", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
		 
		/// <summary>
		/// Only the city ID is sent.
		/// </summary>
		public DbAccessItem GenSaveFamousCityFirstOccupyItem( PlayerCityInfo city, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveFamousCityFirstOccupy", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

		/// <summary>
		/// Sends the revolting city, a laird city ID and the revolt time.
		/// </summary>
		public DbAccessItem GenSaveArmyRevoltSuccItem( PlayerCityInfo city, PlayerCityInfo targetCity, DateTime revoltTime, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			// Uses targetCity's ID when one is given; otherwise it falls back to the city's
			// current LairdCityID. For example, a null targetCity and LairdCityID 5 send 5.
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_lairdCityID", "int", targetCity != null ? targetCity.CityID : city.LairdCityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_revoltTime", "datetime", revoltTime, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveArmyRevoltSucc", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

		/// <summary>
		/// Reads the user ID through city.Emperor and the elfland ID through explore.Elfland, so
		/// both must be non-null. The floor values are sent as tinyint.
		/// </summary>
		public DbAccessItem GenSaveElflandExploreInfoItem( PlayerCityInfo city, ElflandExploreInfo explore, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_userID", "int", city.Emperor.UserID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_elflandID", "int", explore.Elfland.ElflandID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_exploredFloor", "tinyint", explore.ExploredFloor, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_residenceFloor", "tinyint", explore.ResidenceFloor, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_lastExploreTime", "datetime", explore.LastExploreTime, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveElflandExploreInfo", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

		/// <summary>
		/// Each general becomes "name=exp,devotion,strength,energy,time", with the time formatted
		/// as "yyyy-MM-dd HH:mm:ss.fff". For example, exp 1500, devotion 80, strength 30 and energy
		/// 20 give "A=1500,80,30,20," followed by the formatted time. A null table sends an empty
		/// string along with lastSaveExpTime.
		/// </summary>
		public DbAccessItem GenSaveArmyGeneralExpAndDevotionItem( PlayerCityInfo city, Hashtable armyGeneralLeadList, DateTime lastSaveExpTime, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			string generalStr = "";
			if( armyGeneralLeadList != null )
			{
				foreach( ArmyGeneralLeadInfo item in armyGeneralLeadList.Values )
				{
					if( generalStr != "" ) generalStr += ";";
					// When ConfigInfo.Instance.NoSave is set, only the experience value is
					// replaced by "0"; devotion, strength, energy and time are still written. The
					// strength and energy values come from the *Save properties, not from the base
					// stats.
					generalStr += item.General.Name + "=" + (ConfigInfo.Instance.NoSave?"0":item.General.CurrExp.ToString()) + "," + item.General.Devotion.ToString()
                        + "," + item.General.CurrStrengthSave.ToString()
                        + "," + item.General.CurrEnergySave.ToString()
                        + "," + item.General.LastSaveCurrTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
				}
			}

			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_generalStr", "varchar", generalStr, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_lastSaveExpTime", "datetime", lastSaveExpTime, false );
			paramList.Add( param );
			
			DbAccessItem item2 = new DbAccessItem( "xsp_SaveArmyGeneralExpAndDevotion", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item2;
		}

		/// <summary>
		/// Flattens the general's equipment into "uniqueID=endure" pairs, such as
		/// "1001=45;1002=60". A null EquipList sends an empty string, but general itself must be
		/// non-null because its Name is always sent.
		/// </summary>
		public DbAccessItem GenSaveArmyGeneralEquipEndureItem( PlayerCityInfo city, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
            string equipEndureStr = "";
            // A missing equipment table is skipped rather than dereferenced.
            if (general.EquipList != null)
            {
                foreach (GeneralEquipInfo item in general.EquipList.Values)
                {
                    if (equipEndureStr != "") equipEndureStr += ";";
                    equipEndureStr += item.EquipUniqueID.ToString() + "=" + item.Endure.ToString();
                }
            }

            ArrayList paramList = new ArrayList();
            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_cityID", "int", city.CityID, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_generalName", "varchar", general.Name, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_equipEndureStr", "varchar", equipEndureStr, false);
            paramList.Add(param);

            DbAccessItem item2 = new DbAccessItem("xsp_SaveArmyGeneralEquipEndure", paramList, onFinish, finishParam, onFinishOnlyDealError);
			return item2;
		}

		/// <summary>
		/// Sends a full snapshot of one general as separate scalar parameters, tied to both the old
		/// and new city IDs. city may be null and is then sent as 0, but targetCity and general are
		/// dereferenced unconditionally.
		/// </summary>
		public DbAccessItem GenSaveArmyGeneralCaptivedItem( PlayerCityInfo city, PlayerCityInfo targetCity, GeneralInfo general, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			ArrayList paramList = new ArrayList();
			// A null source city becomes city ID 0 instead of throwing.
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", (city == null)?0:city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_newCityID", "int", targetCity.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_generalName", "varchar", general.Name, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_ShowName", "varchar", general.ShowName, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Gender", "tinyint", general.Gender, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Icon", "int", general.Icon, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Church", "tinyint", general.Church, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_GeneralType", "tinyint", general.GeneralType, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_professionType", "tinyint", general.ProfessionType, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Level", "tinyint", general.Level, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Pay", "int", general.Pay, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_genGu", "int", general.GenGu, false );
			paramList.Add( param );
			// Experience is the only bigint parameter. It is forced to 0 under
			// ConfigInfo.Instance.NoSave, the same rule applied in the exp-and-devotion string.
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_CurrExp", "bigint", ConfigInfo.Instance.NoSave?0:general.CurrExp, false );
			paramList.Add( param );
			// Current strength and energy come from the *Save properties, while the maximums come
			// from the Base* properties.
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_CurrStrength", "smallint", general.CurrStrengthSave, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Strength", "smallint", general.BaseStrength, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_CurrEnergy", "smallint", general.CurrEnergySave, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Energy", "smallint", general.BaseEnergy, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_LastSaveCurrTime", "datetime", general.LastSaveCurrTime, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Devotion", "tinyint", general.Devotion, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Potential", "smallint", general.Potential, false );
			paramList.Add( param );

			// These are the Base* attribute values; the Init* values sent next are separate
			// parameters.
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Interior", "smallint", general.BaseInterior, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Force", "smallint", general.BaseForce, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_Brains", "smallint", general.BaseBrains, false );
			paramList.Add( param );

			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_InitInterior", "smallint", general.InitInterior, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_InitForce", "smallint", general.InitForce, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_InitBrains", "smallint", general.InitBrains, false );
			paramList.Add( param );
			// The State enum is cast to int and declared tinyint, so its numeric values must fit
			// that column type.
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_State", "tinyint", (int)general.State, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_RaptiveTime", "datetime", general.RaptiveTime, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveArmyGeneralCaptived", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

		/// <summary>
		/// Identifies the building by city ID, its NamedID (cast to int for a smallint parameter)
		/// and its position. OperData is passed through as a string without being parsed here.
		/// </summary>
		public DbAccessItem GenSaveManageBuildOperDataItem( PlayerCityInfo city, CityManageBuildInfo manageBuild, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_namedID", "smallint", (int)manageBuild.BuildItem.NamedID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_position", "tinyint", manageBuild.Position, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_operdata", "varchar", manageBuild.OperData, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveManageBuildOperData", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

        /// <summary>
        /// Passes loginname and password unchanged as two varchar parameters. The only difference
        /// from the NewFlow builder below is the procedure name.
        /// </summary>
        public DbAccessItem GenGetPlayerTempDataForMergedServerItem(string loginname, string password, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "varchar", password, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_GetPlayerTempDataForMergedServer", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }


        /// <summary>
        /// Same two parameters as GenGetPlayerTempDataForMergedServerItem, but bound to the NewFlow
        /// procedure.
        /// </summary>
        public DbAccessItem GenGetPlayerTempDataForMergedServerItemNewFlow(string loginname, string password, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();
            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_user", "varchar", loginname, false);
            paramList.Add(param);
            param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam("p_pass", "varchar", password, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_GetPlayerTempDataForMergedServerNewFlow", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }

        
        /// <summary>
        /// treatStr is built by the caller and passed through untouched, together with the
        /// treatment cost.
        /// </summary>
        public DbAccessItem GenSaveTreatInjuredSoldierItem( PlayerCityInfo city, string treatStr, int treatPay, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_treatStr", "varchar", treatStr, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_treatPay", "int", treatPay, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveTreatInjuredSoldier", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

		/// <summary>
		/// Same shape as the treatment builder: a caller-built string plus a cost, for a different
		/// procedure.
		/// </summary>
		public DbAccessItem GenSaveSuasiveFleeSoldierItem( PlayerCityInfo city, string suasiveStr, int suasivePay, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_cityID", "int", city.CityID, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_suasiveStr", "varchar", suasiveStr, false );
			paramList.Add( param );
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_suasivePay", "int", suasivePay, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveSuasiveFleeSoldier", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
		
		// 修改铜钱
		public DbAccessItem GenModifyMoneyItem(int userid, int money, DbAccess.MoneyLogOp type, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			// The money amount is passed as given, with no sign or range check. The MoneyLogOp
			// value is cast to int for p_type.
			ArrayList paramList = new ArrayList();
			
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_userid", "int", userid, false );
			paramList.Add( param );

			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_money", "int", money, false );
			paramList.Add( param );

			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_type", "int", (int)type, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_ModifyMoney", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
		
		// 赠送礼金
		public DbAccessItem GenAddGiftItem(int userid, int gift, DbAccess.MoneyLogOp type, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			// Mirrors GenModifyMoneyItem with a gift amount instead of money. The MoneyLogOp enum
			// is again sent as int.
			ArrayList paramList = new ArrayList();
			
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_userid", "int", userid, false );
			paramList.Add( param );
			
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_gift", "int", gift, false );
			paramList.Add( param );
			
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_type", "int", (int)type, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_AddGift", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
		
		// 铜钱兑换潜力
		public DbAccessItem GenDealMoneyExchangePotential(int t_userID, string t_generalName, int t_money, int t_potential, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			// Sends the user, the general's name, the money amount and the potential amount as
			// given; no conversion between the two amounts is calculated here.
			ArrayList paramList = new ArrayList();
							
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_userID", "int", t_userID, false );
			paramList.Add( param );
							
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_generalName", "varchar", t_generalName, false );
			paramList.Add( param );
			
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_money", "int", t_money, false );
			paramList.Add( param );
			
			param = DbAccessPool.MainDbAccess.DbComponent.GenStoredProcedureParam( "p_potential", "int", t_potential, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xspz_moneyexchangepotential", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
        #region 邮箱
		/// <summary>
		/// Mail and quest builders create their parameters with DbAccessPool.SecdDbAccess instead
		/// of MainDbAccess. The caller should submit these items where that database is reachable.
		/// </summary>
		public DbAccessItem GenLoadMailItem(int userid, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false )
		{
			ArrayList paramList = new ArrayList();
			
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam( "p_userid", "int", userid, false );
			paramList.Add( param );

			DbAccessItem item = new DbAccessItem( "xsp_LoadMail", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

        /// <summary>
        /// Same user-ID parameter as GenLoadMailItem, bound to the sent-mail procedure.
        /// </summary>
        public DbAccessItem GenLoadSendMailItem(int userid, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            ArrayList paramList = new ArrayList();

            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_userid", "int", userid, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_LoadSendMail", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
		
 		/// <summary>
 		/// Identifies one mail by its ID through p_id; the received and sent mailboxes each have
 		/// their own delete procedure.
 		/// </summary>
 		public DbAccessItem GenDeleteMailItem(int mailId, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam( "p_id", "int", mailId, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_DeleteMail", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

        /// <summary>
        /// Uses the same p_id parameter as GenDeleteMailItem, for the sent-mail procedure.
        /// </summary>
        public DbAccessItem GenDeleteSendMailItem(int mailId, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();

            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_id", "int", mailId, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_DeleteSendMail", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
		
		/// <summary>
		/// Uses the same p_id parameter as the delete builders, but a separate procedure aimed at
		/// attachments.
		/// </summary>
		public DbAccessItem GenDeleteMailAttachmentsItem(int mailId, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
			
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam( "p_id", "int", mailId, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_DeleteMailAttachments", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}
		
		/// <summary>
		/// Sends the mail ID and the new status. Status is passed as int, and its meaning is left
		/// to the caller and the procedure.
		/// </summary>
		public DbAccessItem GenSaveMailStatusItem(int mailId, int status, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError )
		{
			ArrayList paramList = new ArrayList();
				
			ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam( "p_id", "int", mailId, false );
			paramList.Add( param );

			param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam( "p_status", "int", status, false );
			paramList.Add( param );
			
			DbAccessItem item = new DbAccessItem( "xsp_SaveMailStatus", paramList, onFinish, finishParam, onFinishOnlyDealError );
			return item;
		}

        /// <summary>
        /// The parameter list stays empty but is still a non-null ArrayList, so DbAccessItem
        /// receives the same shape as in the other builders.
        /// </summary>
        public DbAccessItem GenLoadSystemMailItem(DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError = false)
        {
            ArrayList paramList = new ArrayList();

            DbAccessItem item = new DbAccessItem("xsp_LoadSysMail", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
        #endregion
        /// <summary>
        /// Builds its user-ID parameter through SecdDbAccess, like the mail builders above,
        /// although it sits outside the mail region.
        /// </summary>
        public DbAccessItem GenLoadUserQuestItem(int userid, DbAccessItem.OnFinishAsync onFinish, object[] finishParam, bool onFinishOnlyDealError)
        {
            ArrayList paramList = new ArrayList();

            ServerUtility.HTDBBaseFunc.StoredProcedureParam param = DbAccessPool.SecdDbAccess.DbComponent.GenStoredProcedureParam("p_userId", "int", userid, false);
            paramList.Add(param);

            DbAccessItem item = new DbAccessItem("xsp_LoadUserQuest", paramList, onFinish, finishParam, onFinishOnlyDealError);
            return item;
        }
	}
}
