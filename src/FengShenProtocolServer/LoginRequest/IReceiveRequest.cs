/*
 * Server-side contract for account and session start: login-name checks, registration, login,
 * logout, emperor setup, entering a city and guide reports, each with the session ID.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace FengShenProtocolServer.LoginRequest
{
	[SuppressMessage("Microsoft.Maintainability", "CA1502")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506")]
	[SuppressMessage("Microsoft.Usage", "CA2235")]
	public interface IReceiveRequest
    {
		void OnVerifyLoginName( string loginName, short sessionID);

		/// <summary>
		/// Registration takes two structured records, main info and attending info, rather than
		/// separate fields.
		/// </summary>
		void OnPlayerRegister( FengShenServer.PtMainRegisterInfo mainInfo, FengShenServer.PtAttendRegisterInfo attendInfo, short sessionID);

		/// <summary>
		/// OnPlayerLogin carries the password, while OnPlayerLoginTry carries only the login name.
		/// </summary>
		void OnPlayerLogin( string loginName, string password, short sessionID);

		void OnPlayerLoginTry( string loginName, short sessionID);

		void OnPlayerLogout( short sessionID);

		/// <summary>
		/// Emperor setup passes gender, camp and profession as bytes and the icon as an int, along
		/// with the emperor, flag, area and city names.
		/// </summary>
		void OnInitEmperor( string emperorName, byte gender, int icon, byte camp, string flagName, string area, string cityName, byte professionType, short sessionID);

		void OnEnterCity( int cityID, short sessionID);

		void OnRequestCityTechnology( int cityID, short sessionID);

        //向导进城后点击跳过向导按钮，把将会在后面发现“在线时长”的bug
        void OnDisableInduct(string emperorName, short sessionID);
        //修复掉线玩家重登后无法继续向导的bug，现在进要向导了就计时，如果掉线或退出就记下当前向导进度，继续向导时努力还原进度和现场
        void OnReportInductStep(String emperorName, string Step, short sessionID);
        /// <summary>
        /// PLC协议,回调方法
        /// </summary>
        /// <param name="LoginNanme"></param>
        /// <param name="OnLineTime"></param>
        /// <param name="NumPlayer"></param>
        void OnCallbackPLCResult(string LoginNanme, int OnLineTime, int NumPlayer, short sessionID);
    }
}
