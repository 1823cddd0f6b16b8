/*
 * Builds outgoing reply packets for city, name, status and card operations as byte arrays. Each
 * static method creates its own InStream, writes a distinct int constant first, then its arguments
 * in parameter order, and returns the bytes from GetByteStream. Nothing is shared between calls.
 * Most operations come as a pair: an OK reply carrying the changed values, and a Fail reply
 * carrying an int error code then a message string. A few failure replies also send request fields
 * back, and one reply embeds a list written by the list type's own Write method, so the reader
 * must decode fields in exactly this order.
 */
using System.Net.Sockets;
using VirtualWorld;
using FengShenServer;

namespace FengShenProtocolServer.OperCallback
{
    public class SendCallback
    {
        /// <summary>
        /// The new name string comes before the two cimelia ints. This is the reverse of the
        /// failure layout, which writes an int and then a string.
        /// </summary>
        static public byte[] OnChangeEmperorNameOK(
			string      newEmperorName,
			int         cimeliaID,
			int         cimeliaConsumeNum)
		{
			InStream stm = new InStream();
			stm.WriteInt(1411788548);
            stm.WriteString( newEmperorName );
            stm.WriteInt( cimeliaID );
            stm.WriteInt( cimeliaConsumeNum );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeEmperorNameFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(1623810871);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeFlagNameOK(
			string      newFlagName,
			int         cimeliaID,
			int         cimeliaConsumeNum)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1387518245);
            stm.WriteString( newFlagName );
            stm.WriteInt( cimeliaID );
            stm.WriteInt( cimeliaConsumeNum );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeFlagNameFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(892525381);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// Field widths are mixed: newPlayerStatus is a single byte and playerStatusEndTime is a
		/// string. The wire order is byte, int, string, int, int, int.
		/// </summary>
		static public byte[] OnChangePlayerStatusOK(
			byte        newPlayerStatus,
			int         num,
			string      playerStatusEndTime,
			int         leftMoney,
			int         cimeliaID,
			int         cimeliaConsumeNum)
		{
			InStream stm = new InStream();
			stm.WriteInt(-619810357);
            stm.WriteByte( newPlayerStatus );
            stm.WriteInt( num );
            stm.WriteString( playerStatusEndTime );
            stm.WriteInt( leftMoney );
            stm.WriteInt( cimeliaID );
            stm.WriteInt( cimeliaConsumeNum );
			return stm.GetByteStream();
		}

		static public byte[] OnChangePlayerStatusFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(1322629542);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeCityNameOK(
			int         cityID,
			string      newCityName)
		{
			InStream stm = new InStream();
			stm.WriteInt(389518453);
            stm.WriteInt( cityID );
            stm.WriteString( newCityName );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeCityNameFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-659685220);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// The four rates go out in the order food, wood, stone, iron after cityID. All of them are
		/// ints, so swapping arguments at a call site silently swaps them on the wire.
		/// </summary>
		static public byte[] OnModifyOpenRateOK(
			int         cityID,
			int         foodOpenRate,
			int         woodOpenRate,
			int         stoneOpenRate,
			int         ironOpenRate)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1265354177);
            stm.WriteInt( cityID );
            stm.WriteInt( foodOpenRate );
            stm.WriteInt( woodOpenRate );
            stm.WriteInt( stoneOpenRate );
            stm.WriteInt( ironOpenRate );
			return stm.GetByteStream();
		}
        
		static public byte[] OnModifyOpenRateFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(321874423);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnModifyTaxRateOK(
			int         cityID,
			int         taxRate)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1601400504);
            stm.WriteInt( cityID );
            stm.WriteInt( taxRate );
			return stm.GetByteStream();
		}
        
		static public byte[] OnModifyTaxRateFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1748539911);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// appeaseOper is written as a single byte after the int cityID, giving a packet of
		/// constant, int, byte.
		/// </summary>
		static public byte[] OnAppeasePeopleOK(
			int         cityID,
			byte        appeaseOper)
		{
			InStream stm = new InStream();
			stm.WriteInt(1193019489);
            stm.WriteInt( cityID );
            stm.WriteByte( appeaseOper );
			return stm.GetByteStream();
		}

		static public byte[] OnAppeasePeopleFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1723445905);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// Four ints in this order: cityID, resourceID, currMorale, currResourceNum.
		/// </summary>
		static public byte[] OnLevyResourceOK(
			int         cityID,
			int         resourceID,
			int         currMorale,
			int         currResourceNum)
		{
			InStream stm = new InStream();
			stm.WriteInt(-461640448);
            stm.WriteInt( cityID );
            stm.WriteInt( resourceID );
            stm.WriteInt( currMorale );
            stm.WriteInt( currResourceNum );
			return stm.GetByteStream();
		}

		static public byte[] OnLevyResourceFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1461175719);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		/// <summary>
		/// depotPosition is one byte placed between cityID and the four int rates, so the layout is
		/// int, byte, then four ints.
		/// </summary>
		static public byte[] OnModifyDepotSaveRateOK(
			int         cityID,
            byte        depotPosition,
			int         foodSaveRate,
			int         woodSaveRate,
			int         stoneSaveRate,
			int         ironSaveRate)
		{
			InStream stm = new InStream();
			stm.WriteInt(-80112581);
            stm.WriteInt( cityID );
            stm.WriteByte( depotPosition );
            stm.WriteInt( foodSaveRate );
            stm.WriteInt( woodSaveRate );
            stm.WriteInt( stoneSaveRate );
            stm.WriteInt( ironSaveRate );
			return stm.GetByteStream();
		}

		static public byte[] OnModifyDepotSaveRateFail(
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(1389644205);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnGetDepotSpaceOK(
			int         cityID,
			int         depotSpace)
		{
			InStream stm = new InStream();
			stm.WriteInt(1118282827);
            stm.WriteInt( cityID );
            stm.WriteInt( depotSpace );
			return stm.GetByteStream();
		}

		/// <summary>
		/// Unlike the other Fail replies, this one writes cityID before the error code and message.
		/// </summary>
		static public byte[] OnGetDepotSpaceFail(
			int         cityID,
			int         errCode,
			string      errMsg)
		{
			InStream stm = new InStream();
			stm.WriteInt(1490881295);
            stm.WriteInt( cityID );
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
			return stm.GetByteStream();
		}

		static public byte[] OnChangeFeudNameOK(
			int         cityID,
			int         enslavedCityID,
			string      newFeudName)
		{
			InStream stm = new InStream();
			stm.WriteInt(-1714248538);
            stm.WriteInt( cityID );
            stm.WriteInt( enslavedCityID );
            stm.WriteString( newFeudName );
			return stm.GetByteStream();
		}
        
		/// <summary>
		/// The error code and message come first. The request's cityID, enslavedCityID and
		/// newFeudName follow, in the same order the OK reply uses.
		/// </summary>
		static public byte[] OnChangeFeudNameFail(
			int         errCode,
			string      errMsg,
			int         cityID,
			int         enslavedCityID,
			string      newFeudName)
		{
			InStream stm = new InStream();
			stm.WriteInt(-104132024);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
            stm.WriteInt( cityID );
            stm.WriteInt( enslavedCityID );
            stm.WriteString( newFeudName );
			return stm.GetByteStream();
		}

		/// <summary>
		/// The bag goods list sits between the card number string and the giftCertificate int. Its
		/// size and item layout are set by PtBagGoodsList.Write.
		/// </summary>
		static public byte[] OnExchangeNewCardOK(
			string      cardNo,
			PtBagGoodsList      bagGoodsList,
			int         giftCertificate)
		{
			InStream stm = new InStream();
			stm.WriteInt(-406681381);
            stm.WriteString( cardNo );
            PtBagGoodsList.Write( stm, bagGoodsList );
            stm.WriteInt( giftCertificate );
			return stm.GetByteStream();
		}

		/// <summary>
		/// The card number string follows the usual error code and message.
		/// </summary>
		static public byte[] OnExchangeNewCardFail(
			int         errCode,
			string      errMsg,
			string      cardNo)
		{
			InStream stm = new InStream();
			stm.WriteInt(850615800);
            stm.WriteInt( errCode );
            stm.WriteString( errMsg );
            stm.WriteString( cardNo );
			return stm.GetByteStream();
		}

        /// <summary>
        /// Writes Result and then Message after the constant, which is the same int-then-string
        /// shape as the Fail replies.
        /// </summary>
        static public byte[] LimitClientButtonResult( int Result, string Message )
        {
            InStream stm = new InStream();
            stm.WriteInt( -1222192640 );
            stm.WriteInt( Result );
            stm.WriteString( Message );

            return stm.GetByteStream();
        }
    }
}
