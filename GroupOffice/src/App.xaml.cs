/*
 * Keeps one running copy per Windows user. A named mutex detects a second launch, which forwards
 * its arguments over a named pipe and exits, while the first copy listens on a background thread
 * and raises ReplicateExeEvent for each message it receives. The first copy then stores the --key
 * arguments in the shared data, starts logging and unhandled-exception logging, checks the local
 * database version, applies the host, protocol and rendering settings from the config, and shows
 * the main window. It also owns the signed-in user's XmppService, which is created on demand and
 * discarded on logout or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Service;
using GroupOffice.Util;

namespace GroupOffice
{
    public partial class App : Application
    {
        /** 로그인한 사용자의 XMPP 서비스 */
        public XmppService mXmppService;

        /// <summary>
        /// The id is used only when the service is first created; later calls return the existing
        /// service whatever id they pass.
        /// </summary>
        public XmppService GetXmppService(string id)
        {
            if (mXmppService == null)
            {
                mXmppService = new XmppService(id);
            }
            return mXmppService;
        }

        /// <summary>
        /// 로그아웃, 재로그인, 서버 초기화 : XMPP 연결을 끊고 서비스를 버린다.
        /// </summary>
        public void StopXmppService()
        {
            // Logout and login failure go through the same teardown.
            DestroyXmppService();
        }

        /// <summary>
        /// XMPP 로그인 실패 : 서비스를 닫고 버린다. 다음 로그인 때 새로 만든다.
        /// </summary>
        public void DestroyXmppService()
        {
            if (mXmppService != null)
            {
                // The service is closed before the reference is cleared, so the next
                // GetXmppService builds a fresh one.
                mXmppService.close();
                mXmppService = null;
            }
        }

        /// <summary>
        /// The Windows user name is appended to this prefix, so each user gets their own mutex and
        /// pipe, and the two share the same name.
        /// </summary>
        private const string SINGLE_INSTANCE_NAME = "GroupOffice.SingleInstance.";
        private const string ARG_SSO_KEY = "--sso-key";

        /// <summary>
        /// Kept in a field so the mutex stays referenced, and therefore held, for the life of the
        /// process.
        /// </summary>
        private Mutex mSingleInstanceMutex;

        /** 두 번째 실행이 넘긴 인자를 받았을 때 (MainWindow 가 창을 연다) */
        public event Action<string> ReplicateExeEvent = delegate { };

        /** 이미 실행 중이라 종료하는 두 번째 실행 */
        public bool isDuplication = false;

        /// <summary>
        /// Hides Application.MainWindow with a typed version; the getter returns null if the main
        /// window is some other type.
        /// </summary>
        public new Main.MainWindow MainWindow
        {
            get { return base.MainWindow as Main.MainWindow; }
            set { base.MainWindow = value; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 한 사용자에 하나만 실행: 두 번째 실행은 인자를 첫 실행에 넘기고 끝낸다
            bool createdNew;
            // initiallyOwned is true; createdNew comes back false when another process already
            // holds this name, which marks this launch as the duplicate.
            mSingleInstanceMutex = new Mutex(true, SINGLE_INSTANCE_NAME + Environment.UserName, out createdNew);
            if (!createdNew)
            {
                isDuplication = true;
                // All arguments are joined with single spaces into one message for the first copy.
                SendToFirstInstance(string.Join(" ", e.Args));
                // Shuts down before the logger, database or any window is set up, and the return
                // skips the rest of startup.
                Shutdown();
                return;
            }
            // A background thread, so the endless listening loop does not keep the process alive
            // when the application exits.
            new Thread(ReceiveFromOtherInstance) { IsBackground = true }.Start();

            // Runs before the logger is initialized.
            ReadStartArguments(e.Args);

            Logger.initLogger();
            // Both handlers only log; neither marks the exception as handled.
            DispatcherUnhandledException += (sender, ue) => Logger.writeError("App/DispatcherUnhandledException ", ue.Exception.ToString());
            AppDomain.CurrentDomain.UnhandledException += (sender, ue) => Logger.writeError("App/UnhandledException ", ue.ExceptionObject.ToString());

            ControlUtil.ResetMaxConnection();

            // The database version is checked and the connection closed before any window opens.
            SqliteData sqliteData = new SqliteData();
            sqliteData.CheckDatabaseVersion();
            sqliteData.Close();

            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            ApplicationCommonData.data.WasHost = config.GetHost();
            // Only the exact string "https" switches the shared data to HTTPS for every request;
            // any other value leaves those flags unchanged.
            if ("https".Equals(config.GetInitProtocal()))
            {
                ApplicationCommonData.data.IsHttps = true;
                ApplicationCommonData.data.HttpsScope = HttpsScope.ALL;
            }
            if (!config.IsHardwareAccel())
            {
                // When the config disables hardware acceleration, WPF renders in software for the
                // whole process.
                System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            new Main.MainWindow().Show();
        }

        // --key=value, --key value
        private void ReadStartArguments(string[] args)
        {
            Dictionary<string, string> arguments = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                // Tokens that do not start with -- are skipped, including values that do not
                // follow a flag.
                if (!args[i].StartsWith("--"))
                {
                    continue;
                }
                int idx = args[i].IndexOf('=');
                // Split at the first "=": "--sso-key=abc" gives key "--sso-key" and value "abc",
                // and the key keeps its dashes. idx > 0 is always true here because the token
                // starts with "--".
                if (idx > 0)
                {
                    arguments[args[i].Substring(0, idx)] = args[i].Substring(idx + 1);
                }
                else if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                {
                    // "--sso-key abc" gives the same pair; i++ consumes the value so it is not
                    // read again as a token. A repeated key overwrites the earlier value.
                    arguments[args[i]] = args[i + 1];
                    i++;
                }
                else
                {
                    // A flag that is followed by another flag, or comes last, gets an empty value,
                    // so "--sso-key" on its own still counts as present.
                    arguments[args[i]] = string.Empty;
                }
            }
            ApplicationCommonData.data.StartArgument.ArgumentDictionary = arguments;
            if (arguments.ContainsKey(ARG_SSO_KEY))
            {
                // SSO login is enabled by the presence of the key alone, whatever its value.
                ApplicationCommonData.data.functionPolicy.UseSSOLogin = true;
            }
        }

        private static void SendToFirstInstance(string message)
        {
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", SINGLE_INSTANCE_NAME + Environment.UserName, PipeDirection.Out))
                {
                    // Waits up to 3000 ms for the first copy's pipe; a timeout or any other error
                    // is only logged, and this launch exits anyway.
                    pipe.Connect(3000);
                    using (StreamWriter writer = new StreamWriter(pipe))
                    {
                        // Disposing the writer flushes the message and closes the pipe, which lets
                        // ReadToEnd on the other side finish.
                        writer.Write(message);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.writeError("App/SendToFirstInstance ", ex.Message);
            }
        }

        private void ReceiveFromOtherInstance()
        {
            while (true)
            {
                try
                {
                    // A new server pipe is made for each message: one client connects, its whole
                    // message is read, the pipe is disposed, and the loop opens another.
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(SINGLE_INSTANCE_NAME + Environment.UserName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (StreamReader reader = new StreamReader(pipe))
                        {
                            // The event is raised on this background thread, so handlers that
                            // touch WPF objects have to go through the dispatcher.
                            ReplicateExeEvent(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes back to listening.
                    Logger.writeError("App/ReceiveFromOtherInstance ", ex.Message);
                }
            }
        }
    }
}
