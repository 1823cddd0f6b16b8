/*
 * Builds the byte payloads for the strong-point, guild point-fight, bonus-shop and battle
 * messages. Each static method creates a fresh InStream, writes one fixed leading integer that
 * differs from method to method, writes its arguments in exactly their parameter order, and
 * returns GetByteStream(). Nothing is shared between methods or between calls, so they can be
 * called in any order and from any caller. Success variants carry result data. Most failure
 * variants carry an error code, an error text and the request identifiers echoed back.
 */
using System;
using VirtualWorld;
using ServerUtility;
 

namespace FengShenProtocolServer.PointCallback
{
	/// <summary>
	/// Stateless set of static encoders. A reader that reads fields back in sequence, as
	/// PtStrongPointInfo.Read does for its Write, must take them in the order written here.
	/// Inserting, removing, reordering or retyping a field in any method therefore changes that
	/// message's layout.
	/// </summary>
	public class SendCallback
	{
		

		#region OnSendPointFightStartTime
		/// <summary>
		/// Both times are written as raw strings, start time first and then current time. Nothing
		/// here parses or checks their format, so the caller decides what text they hold.
		/// </summary>
		static public byte[] OnSendPointFightStartTime( System.String startTime,System.String currTime)
		{
			InStream ins = new InStream( );

			ins.WriteInt(98482660);

			ins.WriteString( startTime );
			ins.WriteString( currTime );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendInfluenceMap
		/// <summary>
		/// The payload is only the leading integer plus the whole list. PtStrongPointList.Write
		/// puts the element count first and then each PtStrongPointInfo field by field. An empty
		/// list still yields the leading integer followed by a count of 0.
		/// </summary>
		static public byte[] OnSendInfluenceMap(FengShenServer.PtStrongPointList pointList)
		{
			InStream ins = new InStream();

			ins.WriteInt(1551686966);

			FengShenServer.PtStrongPointList.Write( ins,pointList );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildMemberVotePointOK
		/// <summary>
		/// Smallest success shape: for pointID 12 the stream holds the leading integer and then 12,
		/// nothing more.
		/// </summary>
		static public byte[] OnGuildMemberVotePointOK(System.Int32 pointID)
		{
			InStream ins = new InStream();

			ins.WriteInt(-30980822);

			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildMemberVotePointFail
		/// <summary>
		/// This is the failure layout repeated by many methods below: errCode, then errMsg, then
		/// the identifier from the request. The echoed pointID lets a receiver tie the error to the
		/// point it concerns.
		/// </summary>
		static public byte[] OnGuildMemberVotePointFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream(); 
			ins.WriteInt(-115795968);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildChairmanSetPointOK
		/// <summary>
		/// The compressed flag is written as given, between pointID and the byte list. Nothing here
		/// compresses guildPointInfo or checks that its contents match the flag.
		/// </summary>
		static public byte[] OnGuildChairmanSetPointOK( System.Int32 pointID, System.Boolean compressed, FengShenServer.PtByteList guildPointInfo )
		{
			InStream ins = new InStream();

			ins.WriteInt(929667874);

			ins.WriteInt( pointID );

			ins.WriteBool( compressed );

			FengShenServer.PtByteList.Write( ins,guildPointInfo );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildChairmanSetPointFail
		/// <summary>
		/// Same errCode, errMsg, pointID layout as the vote failure; only the leading integer
		/// differs.
		/// </summary>
		static public byte[] OnGuildChairmanSetPointFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(-990446506);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildReceivePointRewardOK
		/// <summary>
		/// rewardGold follows pointID as a plain Int32. The amount is not range-checked here, so a
		/// negative value is written unchanged.
		/// </summary>
		static public byte[] OnGuildReceivePointRewardOK(System.Int32 pointID,System.Int32 rewardGold)
		{
			InStream ins = new InStream();

			ins.WriteInt(233802473);

			ins.WriteInt( pointID );
			ins.WriteInt( rewardGold );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildReceivePointRewardFail
		/// <summary>
		/// Failure layout with the point identifier echoed last.
		/// </summary>
		static public byte[] OnGuildReceivePointRewardFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();

			ins.WriteInt(1654300601);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildPointSoldierOK
		/// <summary>
		/// pointID is written ahead of the soldier list. How the list itself is laid out is left to
		/// PtGuildSoldierList.Write.
		/// </summary>
		static public byte[] OnViewGuildPointSoldierOK(System.Int32 pointID,FengShenServer.PtGuildSoldierList ptGuildSoldierList)
		{
			InStream ins = new InStream();

			ins.WriteInt(-727076265);

			ins.WriteInt( pointID );

			FengShenServer.PtGuildSoldierList.Write( ins,ptGuildSoldierList );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildPointSoldierFail
		/// <summary>
		/// Echoes pointID after the error code and text.
		/// </summary>
		static public byte[] OnViewGuildPointSoldierFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(-1627926663);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildPointInfoOK
		/// <summary>
		/// Unlike OnGuildChairmanSetPointOK, no pointID is written, only the compressed flag and
		/// then the byte list.
		/// </summary>
		static public byte[] OnViewGuildPointInfoOK( System.Boolean compressed, FengShenServer.PtByteList guildPointInfo )
		{
			InStream ins = new InStream();

			ins.WriteInt(803738409);

			ins.WriteBool( compressed );

			FengShenServer.PtByteList.Write( ins,guildPointInfo );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildPointInfoFail
		/// <summary>
		/// Only errCode and errMsg are written, because this failure has no identifier to echo.
		/// </summary>
		static public byte[] OnViewGuildPointInfoFail(System.Int32 errCode,System.String errMsg)
		{
			InStream ins = new InStream();

			ins.WriteInt(52838268);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointGuildSetListOK
		/// <summary>
		/// pointID precedes the participating-guild list, which is encoded by
		/// PtPointPartInGuildList.Write.
		/// </summary>
		static public byte[] OnViewPointGuildSetListOK(System.Int32 pointID , FengShenServer.PtPointPartInGuildList partlist )
		{
			InStream ins = new InStream();
			ins.WriteInt(-875895705);

			ins.WriteInt( pointID );

			FengShenServer.PtPointPartInGuildList.Write( ins,partlist );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointGuildSetListFail
		/// <summary>
		/// Standard failure layout with pointID last.
		/// </summary>
		static public byte[] OnViewPointGuildSetListFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(-1246711619);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetGuildGeneralPageOK
		/// <summary>
		/// guildGeneralCount is supplied by the caller, not computed from guildGeneralList. It is
		/// written after the list, so a reader meets it only once the list has been consumed.
		/// </summary>
		static public byte[] OnGetGuildGeneralPageOK(System.Int32 pageID , FengShenServer.PtGuildGeneralList guildGeneralList , System.Int32 guildGeneralCount )
		{
			InStream ins = new InStream();
			ins.WriteInt(-1015474588);

			ins.WriteInt( pageID );

			FengShenServer.PtGuildGeneralList.Write( ins,guildGeneralList );

			ins.WriteInt( guildGeneralCount );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetGuildGeneralPageFail
		/// <summary>
		/// The failure echoes pageID in the slot where the other failures put a point or user
		/// identifier.
		/// </summary>
		static public byte[] OnGetGuildGeneralPageFail(System.Int32 errCode,System.String errMsg,System.Int32 pageID)
		{
			InStream ins = new InStream();
			ins.WriteInt(-1175047400);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pageID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetOfferGeneralListOK
		/// <summary>
		/// userID is written first, then the string list through PtStringList.Write.
		/// </summary>
		static public byte[] OnGetOfferGeneralListOK( System.Int32 userID , FengShenServer.PtStringList offerGeneralList )
		{
			InStream ins = new InStream();
			ins.WriteInt(-1766683192);

			ins.WriteInt( userID );

			FengShenServer.PtStringList.Write( ins,offerGeneralList );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetOfferGeneralListFail
		/// <summary>
		/// The failure echoes userID after the error code and text.
		/// </summary>
		static public byte[] OnGetOfferGeneralListFail(System.Int32 errCode,System.String errMsg,System.Int32 userID)
		{
			InStream ins = new InStream();
			ins.WriteInt(-117615459);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( userID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildMemberOfferOK
		/// <summary>
		/// Three plain ints follow the leading integer. For example, cityID 3 with bonuses 10 and
		/// 20 produces the leading integer, then 3, 10, 20.
		/// </summary>
		static public byte[] OnGuildMemberOfferOK(System.Int32 cityID,System.Int32 offerSoldierBouns,System.Int32 offerGoodsBouns)
		{
			InStream ins = new InStream();

			ins.WriteInt(865462059);

			ins.WriteInt( cityID );
			ins.WriteInt( offerSoldierBouns );
			ins.WriteInt( offerGoodsBouns );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildMemberOfferFail
		/// <summary>
		/// The failure echoes cityID only, not the bonus values.
		/// </summary>
		static public byte[] OnGuildMemberOfferFail(System.Int32 errCode,System.String errMsg,System.Int32 cityID)
		{
			InStream ins = new InStream();

			ins.WriteInt(1301121935);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( cityID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildMemberOfferOK
		/// <summary>
		/// Paging values are written as passed: pagenum, then rowperpage, then pagecount. Nothing
		/// checks that pagenum lies within pagecount or that the list length matches rowperpage.
		/// </summary>
		static public byte[] OnViewGuildMemberOfferOK(System.Int32 pagenum , System.Int32 rowperpage , System.Int32 pagecount , FengShenServer.PtGuildMemberOfferList offerlist )
		{
			InStream ins = new InStream();
			ins.WriteInt(1900537514);

			ins.WriteInt( pagenum );
			ins.WriteInt( rowperpage );
			ins.WriteInt( pagecount );

			FengShenServer.PtGuildMemberOfferList.Write( ins,offerlist );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewGuildMemberOfferFail
		/// <summary>
		/// Echoes pagenum and rowperpage but, unlike the success form, writes no pagecount and no
		/// list.
		/// </summary>
		static public byte[] OnViewGuildMemberOfferFail(System.Int32 errCode,System.String errMsg,System.Int32 pagenum,System.Int32 rowperpage)
		{
			InStream ins = new InStream();
			ins.WriteInt(2190852);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pagenum );
			ins.WriteInt( rowperpage );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildPointPartInOK
		/// <summary>
		/// No top-level pointID is written. Three composite blocks follow in fixed order
		/// (participation info, selected generals, soldiers), then cimeliaID and consumeNum as
		/// ints.
		/// </summary>
		static public byte[] OnGuildPointPartInOK( FengShenServer.PtGuildPartInPointInfo partin ,  FengShenServer.PtGuildGeneralList seledGeneralList , FengShenServer.PtGuildSoldierList guildSoldierList ,System.Int32 cimeliaID, System.Int32 consumeNum )
		{
			InStream ins = new InStream();

			ins.WriteInt(1626330039);

			FengShenServer.PtGuildPartInPointInfo.Write( ins,partin );

			FengShenServer.PtGuildGeneralList.Write( ins,seledGeneralList );

			FengShenServer.PtGuildSoldierList.Write( ins,guildSoldierList );

			ins.WriteInt( cimeliaID );
			ins.WriteInt( consumeNum );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildPointPartInFail
		/// <summary>
		/// partinMode goes through WriteByte, so it takes the byte-sized slot of the stream rather
		/// than an int. A reader must read one byte there before assitTargetGuildID.
		/// </summary>
		static public byte[] OnGuildPointPartInFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID,System.Byte partinMode,System.Int32 assitTargetGuildID)
		{
			InStream ins = new InStream();
			ins.WriteInt(262955069);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );
			ins.WriteByte( partinMode );
			ins.WriteInt( assitTargetGuildID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildPointPartInRemoveOK
		/// <summary>
		/// pointID and then the soldier list, mirroring the layout of OnViewGuildPointSoldierOK
		/// under a different leading integer.
		/// </summary>
		static public byte[] OnGuildPointPartInRemoveOK(System.Int32 pointID , FengShenServer.PtGuildSoldierList guildSoldierList )
		{
			InStream ins = new InStream();
			ins.WriteInt(-1132979150);

			ins.WriteInt( pointID );

			FengShenServer.PtGuildSoldierList.Write( ins,guildSoldierList );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildPointPartInRemoveFail
		/// <summary>
		/// Standard failure layout with pointID echoed.
		/// </summary>
		static public byte[] OnGuildPointPartInRemoveFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(1636431767);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetGuildMembersForPointFightOK
		/// <summary>
		/// Order is pointID, page, totalpages, then the member list, and selUserID comes last,
		/// after the list.
		/// </summary>
		static public byte[] OnGetGuildMembersForPointFightOK(System.Int32 pointID , System.Int32 page , System.Int32 totalpages , FengShenServer.PtGuildMemberList ptmlist,System.Int32 selUserID )
		{
			InStream ins = new InStream();
			ins.WriteInt(1024180506);

			ins.WriteInt( pointID );
			ins.WriteInt( page );
			ins.WriteInt( totalpages );

			FengShenServer.PtGuildMemberList.Write( ins,ptmlist );

			ins.WriteInt( selUserID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGetGuildMembersForPointFightFail
		/// <summary>
		/// Echoes the request's pointID, page and size after the error text.
		/// </summary>
		static public byte[] OnGetGuildMembersForPointFightFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID,System.Int32 page,System.Int32 size)
		{
			InStream ins = new InStream();
			ins.WriteInt(-1532375439);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );
			ins.WriteInt( page );
			ins.WriteInt( size );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSetPointFightControllerOK
		/// <summary>
		/// Two ints after the leading integer: pointID first, then the userID set as controller.
		/// </summary>
		static public byte[] OnSetPointFightControllerOK(System.Int32 pointID,System.Int32 userID)
		{
			InStream ins = new InStream();

			ins.WriteInt(2120006973);

			ins.WriteInt( pointID );
			ins.WriteInt( userID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSetPointFightControllerFail
		/// <summary>
		/// Echoes both pointID and userID so a receiver can tell which assignment failed.
		/// </summary>
		static public byte[] OnSetPointFightControllerFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID,System.Int32 userID)
		{
			InStream ins = new InStream();

			ins.WriteInt(159984965);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );
			ins.WriteInt( userID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildAssitSetOK
		/// <summary>
		/// isAttack is written last, after the assist-set list.
		/// </summary>
		static public byte[] OnGuildAssitSetOK(System.Int32 pointID,FengShenServer.PtGuildAssitSetList assitSetList,System.Boolean isAttack)
		{
			InStream ins = new InStream();
			ins.WriteInt(545313152);

			ins.WriteInt( pointID );

			FengShenServer.PtGuildAssitSetList.Write( ins,assitSetList );

			ins.WriteBool( isAttack );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildAssitSetFail
		/// <summary>
		/// The failure sends a PtIntList in place of the success form's PtGuildAssitSetList, still
		/// followed by isAttack.
		/// </summary>
		static public byte[] OnGuildAssitSetFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID,FengShenServer.PtIntList assitList,System.Boolean isAttack)
		{
			InStream ins = new InStream();
			ins.WriteInt(-1566913483);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			FengShenServer.PtIntList.Write( ins,assitList );

			ins.WriteBool( isAttack );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildGeneralSetOK
		/// <summary>
		/// pointID is followed by three lists in fixed order: generals, goods taken, soldiers.
		/// </summary>
		static public byte[] OnGuildGeneralSetOK(System.Int32 pointID,FengShenServer.PtGuildGeneralList seledGeneralList,FengShenServer.PtGuildGoodsTakeList goodsTakeList,FengShenServer.PtGuildSoldierList guildSoldierList)
		{
			InStream ins = new InStream();
			ins.WriteInt(368023436);

			ins.WriteInt( pointID );

			FengShenServer.PtGuildGeneralList.Write( ins,seledGeneralList );

			FengShenServer.PtGuildGoodsTakeList.Write( ins,goodsTakeList );

			FengShenServer.PtGuildSoldierList.Write( ins,guildSoldierList );

			return ins.GetByteStream();
		}
		#endregion

		#region OnGuildGeneralSetFail
		/// <summary>
		/// Standard failure layout with pointID echoed.
		/// </summary>
		static public byte[] OnGuildGeneralSetFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(1014428810);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnReceivePointFightAwardOK
		/// <summary>
		/// pointName is a string placed between the pointID int and partInMode, which is written as
		/// a single byte. bouns and rank follow as ints, then the award key-value list.
		/// </summary>
		static public byte[] OnReceivePointFightAwardOK(System.Int32 pointID , System.String pointName , System.Byte partInMode,System.Int32 bouns,System.Int32 rank , FengShenServer.PtKeyValueList awardlist )
		{
			InStream ins = new InStream();
			ins.WriteInt(-291457261);

			ins.WriteInt( pointID );
			ins.WriteString( pointName );
			ins.WriteByte( partInMode );
			ins.WriteInt( bouns );
			ins.WriteInt( rank );

			FengShenServer.PtKeyValueList.Write( ins,awardlist );

			return ins.GetByteStream();
		}
		#endregion

		#region OnReceivePointFightAwardFail
		/// <summary>
		/// Standard failure layout with pointID echoed.
		/// </summary>
		static public byte[] OnReceivePointFightAwardFail(System.Int32 errCode,System.String errMsg,System.Int32 pointID)
		{
			InStream ins = new InStream();
			ins.WriteInt(557145484);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendBounsGoods
		/// <summary>
		/// groupType comes first, then the mall goods list, then the user bonus info block.
		/// </summary>
		static public byte[] OnSendBounsGoods(System.Int32 groupType , FengShenServer.PtMallGoodsList mallGoodsList , FengShenServer.PtGuildUserBounsInfo userBouns )
		{
			InStream ins = new InStream();
			ins.WriteInt(-1432710794);

			ins.WriteInt( groupType );

			FengShenServer.PtMallGoodsList.Write( ins,mallGoodsList );

			FengShenServer.PtGuildUserBounsInfo.Write( ins,userBouns );

			return ins.GetByteStream();
		}
		#endregion

		#region OnBugGoodsUseBounsOK
		/// <summary>
		/// leftBouns is written as a string, not an int. It sits between the bought-goods record
		/// and the two weekly limit ints.
		/// </summary>
		static public byte[] OnBugGoodsUseBounsOK( System.Int32 goodsID , System.Int32 buyNum , FengShenServer.PtBagGoodsInfo buyedGoods ,System.String leftBouns,System.Int32 weekLimitNum,System.Int32 weekAvailable)
		{
			InStream ins = new InStream();
			ins.WriteInt(-348220772);

			ins.WriteInt( goodsID );
			ins.WriteInt( buyNum );

			FengShenServer.PtBagGoodsInfo.Write( ins,buyedGoods );

			ins.WriteString( leftBouns );

			ins.WriteInt( weekLimitNum );
			ins.WriteInt( weekAvailable );

			return ins.GetByteStream();
		}
		#endregion

		#region OnBugGoodsUseBounsFail
		/// <summary>
		/// Echoes goodsID and buyNum after the error code and text.
		/// </summary>
		static public byte[] OnBugGoodsUseBounsFail(System.Int32 errCode,System.String errMsg,System.Int32 goodsID,System.Int32 buyNum)
		{
			InStream ins = new InStream();
			ins.WriteInt(505893103);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );
			ins.WriteInt( goodsID );
			ins.WriteInt( buyNum );

			return ins.GetByteStream();
		}
		#endregion

		#region NotifyPointOwnerChanged
		/// <summary>
		/// The previous owner's guild ID is written before the new owner's.
		/// </summary>
		static public byte[] NotifyPointOwnerChanged( System.Int32 lastOwnerGuildID, System.Int32 newOwnerGuildID )
		{
			InStream ins = new InStream();

			ins.WriteInt(-1705924973);

			ins.WriteInt( lastOwnerGuildID );
			ins.WriteInt( newOwnerGuildID );

			return ins.GetByteStream();
		}

		#endregion

		
		#region OnViewPointFightBattleOK
		/// <summary>
		/// pointID precedes the round list encoded by PtBigRoundList.Write.
		/// </summary>
		static public byte[] OnViewPointFightBattleOK(System.Int32 pointID, FengShenServer.PtBigRoundList pointFaightBattle)
		{
			InStream ins = new InStream();

			ins.WriteInt(-1373541175);

			ins.WriteInt( pointID );

			FengShenServer.PtBigRoundList.Write( ins,pointFaightBattle );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointFightBattleFail
		/// <summary>
		/// This failure writes no error text, only errCode and pointID.
		/// </summary>
		static public byte[] OnViewPointFightBattleFail(System.Int32 errCode,System.Int32 pointID)
		{
			InStream ins = new InStream();

			ins.WriteInt(-1270249109);

			ins.WriteInt( errCode );
			ins.WriteInt( pointID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointFightReportOK
		/// <summary>
		/// Four ints are written as given (PointID, RoundID, roundID, sRoundID), then the report as
		/// one string.
		/// </summary>
		static public byte[] OnViewPointFightReportOK(System.Int32 PointID , System.Int32 RoundID , System.Int32 roundID , System.Int32 sRoundID , System.String report )
		{
			InStream ins = new InStream();

			ins.WriteInt(-230933117);

			ins.WriteInt( PointID );
			ins.WriteInt( RoundID );
			ins.WriteInt( roundID );
			ins.WriteInt( sRoundID );
			ins.WriteString( report );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointFightBlobReportOK
		/// <summary>
		/// Same four-int prefix as OnViewPointFightReportOK, but the report is a PtByteList instead
		/// of a string and a different leading integer is used.
		/// </summary>
		static public byte[] OnViewPointFightBlobReportOK(System.Int32 PointID , System.Int32 RoundID , System.Int32 roundID , System.Int32 sRoundID , FengShenServer.PtByteList report )
		{
			InStream ins = new InStream();

			ins.WriteInt(-1877917112);

			ins.WriteInt( PointID );
			ins.WriteInt( RoundID );
			ins.WriteInt( roundID );
			ins.WriteInt( sRoundID );

			FengShenServer.PtByteList.Write( ins,report );

			return ins.GetByteStream();
		}
		#endregion

		#region OnViewPointFightReportFail
		/// <summary>
		/// No error text is written. After errCode come four ints in the same slots as the report
		/// prefix, with roundNum in the second slot.
		/// </summary>
		static public byte[] OnViewPointFightReportFail(System.Int32 errCode,System.Int32 pointID,System.Int32 roundNum,System.Int32 roundID,System.Int32 sRoundID)
		{
			InStream ins = new InStream();

			ins.WriteInt(-1163682607);

			ins.WriteInt( errCode );
			ins.WriteInt( pointID );
			ins.WriteInt( roundNum );
			ins.WriteInt( roundID );
			ins.WriteInt( sRoundID );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendBeachHeadInfo
		/// <summary>
		/// The whole body after the leading integer is delegated to BeachheadInfo.Write.
		/// </summary>
		static public byte[] OnSendBeachHeadInfo(FengShenServer.BeachheadInfo Data)
		{
			InStream ins = new InStream();

            ins.WriteInt( -1554679461 );

			FengShenServer.BeachheadInfo.Write( ins, Data );

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendPrepareForBattle
		/// <summary>
		/// leftTime is written as a single int. Its unit is not determined by this code.
		/// </summary>
		static public byte[] OnSendPrepareForBattle(int leftTime)
		{
			InStream ins = new InStream();

            ins.WriteInt(-1764946062);

            ins.WriteInt(leftTime);

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendBattleStart
		/// <summary>
		/// Only the leading integer is written; this message has no payload.
		/// </summary>
		static public byte[] OnSendBattleStart()
		{
			InStream ins = new InStream();

			ins.WriteInt(-367401924);		

			return ins.GetByteStream();
		}
		#endregion

		#region OnSendBattleIcon
		/// <summary>
		/// PointID is written as an int, then Poision as a string.
		/// </summary>
		static public byte[] OnSendBattleIcon(int PointID, string Poision)
		{
			InStream ins = new InStream();

			ins.WriteInt(-1269914303);
			ins.WriteInt(PointID);
			ins.WriteString(Poision);

			return ins.GetByteStream();
		}
		#endregion

		#region OnCancelBattleIcon
		/// <summary>
		/// Same layout as OnSendBattleIcon, distinguished only by the leading integer.
		/// </summary>
		static public byte[] OnCancelBattleIcon(int PointID, string Poision)
		{
			InStream ins = new InStream();

			ins.WriteInt(-1287100187);
            ins.WriteInt(PointID);
			ins.WriteString(Poision);

			return ins.GetByteStream();
		}
		#endregion

		#region OnRequestBattleFail
		/// <summary>
		/// errCode and errMsg only, with no identifier echoed.
		/// </summary>
		static public byte[] OnRequestBattleFail(int errCode, string errMsg)
		{
			InStream ins = new InStream();

			ins.WriteInt(-677045870);

			ins.WriteInt( errCode );
			ins.WriteString( errMsg );

			return ins.GetByteStream();
		}
		#endregion

		#region OnCancelPointFlag
		/// <summary>
		/// Only PointID follows the leading integer.
		/// </summary>
		static public byte[] OnCancelPointFlag(int PointID)
		{
			InStream ins = new InStream();

			ins.WriteInt(1240474461);

			ins.WriteInt( PointID );

			return ins.GetByteStream();
		}
		#endregion
	}
}
