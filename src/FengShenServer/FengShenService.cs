/*
 * Console host of the game server. Main hooks a console control handler, titles the window, wraps
 * a new FengShenService in a BasicServiceRunner, registers fatal logging for unhandled exceptions
 * and runs it. The runner drives the overridden InitInstance, Update and ExitInstance, and each of
 * them forwards to the FengShenNetwork singleton. The static _Runner is shared with the console
 * handler so that a close event can stop the service.
 */
using System;
using VirtualWorld;
using ServerUtility;
using System.Diagnostics;
using FengShenServer.Game;
using FengShenServer.Game.AI;

namespace FengShenServer
{  
    public class FieldArmyGenLevelConfigInfo
    {
        public int SoldierID = 0;
        public int GenConsume = 1;
        public int MinGenNum = 0;
        public int MaxGenNum = 0;
    }

  public  class FengShenService : BasicService
    {
        #region 其它服务接口
        public override void InitInstance(string[] args)
        {

            // When the version check fails, the network is never initialised and the method just
            // returns.
            if (!FengShenNetwork.VersionCheck())
                return;
            Console.WriteLine("InitInstance ...");
            // With no argument, the config is taken from the process name with ".vshost" removed,
            // e.g. "GameServer.vshost" gives "Config/GameServer.exe.xml".
            if (args.Length == 0)
                FengShenNetwork.Instance.InitInstance(this, "Config/" + Process.GetCurrentProcess().ProcessName.Replace(".vshost", "") + ".exe.xml");
            else
                FengShenNetwork.Instance.InitInstance(this, args[0]);
        }

        public override void ExitInstance()
        {
            Console.WriteLine("ExitInstance ...");
            FengShenNetwork.Instance.DestoryInstance();
        }

        public override int Update()
        {
            FengShenNetwork.Instance.Update();
            return base.Update();
        }
        #endregion


        static BasicServiceRunner _Runner = null;

        #region 系统事件

        /// <summary>
        /// For any event other than Ctrl+C, the handler blocks on ReadLine until the operator
        /// presses Enter, then stops the runner; returning true reports the event as handled.
        /// </summary>
        public static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            if (ctrlType != CtrlTypes.CTRL_C_EVENT)
            {
                Console.WriteLine();
                Console.Write("警告：系统非默认方式关闭，请确认是否正常，如果正常请按回车后关闭，否则请立即联系开发人员！！！");
                Console.ReadLine();
            }
            //Cleanup processing here
            if (_Runner != null)
                _Runner.StopService();
            return true;
        }
        #endregion



        #region 系统入口

        [STAThread]
        private static void Main(string[] args)
        {

            HandlerRoutine hr = new HandlerRoutine(ConsoleCtrlCheck);
            PInvoker.SetConsoleCtrlHandler(hr, true);
            PInvoker.SetConsoleTitle("GameServer");
            // 启动服务
            FengShenService mainService = new FengShenService();
            _Runner = new BasicServiceRunner(mainService, args);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            _Runner.RunService();
            // Keeps the handler delegate reachable until RunService returns, so the native
            // callback pointer stays valid for the whole run.
            GC.KeepAlive(hr);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SvLogger.Fatal((Exception)e.ExceptionObject, "UnhandledException");
        }

        public FengShenService()
        {
        }

        #endregion

    }
}
