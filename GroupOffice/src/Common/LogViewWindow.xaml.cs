/*
 * Debug log viewer that tails the application's log file. Loading the window raises logging to
 * Debug and starts a FileSystemWatcher. Each change event re-reads the file and appends its last
 * line to the _Logs list on the UI thread. The static handlers reach the window through
 * mLogViewWindow, which the constructor sets, so they act on the most recently created instance.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using GroupOffice.Util;
using log4net.Core;

namespace GroupOffice.Common
{
    /// <summary>
    /// LogViewWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LogViewWindow : Window
    {
        //로그창의 오토스크롤을 가능유무결정.
        private static bool AUTO_SCROLL_FLAG = true;

        //log4Net에 의해 설정된 로그파일의 경로.
        private static string LOG_PATH = FileUtil.GetApplicationLogPath() + "\\groupoffice.log";

        /// <summary>
        /// Static because OnChanged, addLog and copyToSelectedItem are static; the constructor sets
        /// it before Window_Loaded starts the watcher.
        /// </summary>
        private static LogViewWindow mLogViewWindow = null;

        public LogViewWindow()
        {
            InitializeComponent();
            mLogViewWindow = this;
        }

        //로딩이 완료되면. 디버그 로그를 킨다.
        //자동 스크롤을 위해. 로그파일을 감시하는 FileSystemWatcher를 수행.
        //이벤트를 받을 시 로그를 추가한다.
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.TurnOnLogging(Level.Debug);
            FileSystemWatcher systemWatcher = new FileSystemWatcher();

            systemWatcher.Path = FileUtil.GetApplicationLogPath();
            systemWatcher.Filter = "groupoffice.log";
            systemWatcher.NotifyFilter = (NotifyFilters.Size | NotifyFilters.LastWrite);
            systemWatcher.Changed += new FileSystemEventHandler(OnChanged);
            systemWatcher.EnableRaisingEvents = true;
            // Disposing the watcher when the window closes ends the change events, so no further
            // lines are read or added.
            Closed += delegate { systemWatcher.Dispose(); };
        }

        //ESC 또는 ALT+F4를 누르면 로그창을 닫으며. 로그작업을 중지한다.
        private void _LogViewerContainer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape || (e.Key == Key.F4 && Keyboard.IsKeyDown(Key.LeftAlt)))
            {
                // Logging drops back to Info before closing, undoing the Debug level set in
                // Window_Loaded.
                Logger.TurnOnLogging(Level.Info);
                Close();
            }
            else if ((e.Key == Key.S) && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                AUTO_SCROLL_FLAG = !AUTO_SCROLL_FLAG;
            }
            else if ((e.Key == Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                copyToSelectedItem();
            }
        }

        //로그창이 열린 상태(Logger.TurnOnLogging(Level.Debug))에서의 파일을 감시하여, 로그창에 로그를 추가한다.
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a worker thread; the path check keeps only events
            // for exactly LOG_PATH.
            if (e.FullPath.Equals(LOG_PATH))
            {
                addLog(AUTO_SCROLL_FLAG);
            }
        }

        private static void copyToSelectedItem()
        {
            string copyString = "";
            foreach (var item in mLogViewWindow._Logs.SelectedItems)
            {
                copyString += item + Environment.NewLine;
            }

            Clipboard.SetText(copyString);
        }

        private static void addLog(bool useAutoScroll)
        {
            // FileShare.ReadWrite lets this reader open the file while log4net still holds it open
            // for writing.
            using (StreamReader sr = new StreamReader(new FileStream(LOG_PATH, FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                        System.Text.Encoding.Default))
            {
                String lastText = "";
                // The whole file is read just to keep its final line. If several lines were
                // written before one event, only the last of them is added, and an empty file adds
                // an empty entry.
                while (!sr.EndOfStream)
                {
                    lastText = sr.ReadLine();
                }

                // The ListBox belongs to the UI thread, so the add and the scroll are marshalled
                // through its Dispatcher.
                mLogViewWindow.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                {
                    var lv = mLogViewWindow._Logs;
                    lv.Items.Add(lastText);
                    if (useAutoScroll)
                    {
                        lv.ScrollIntoView(lv.Items[lv.Items.Count - 1]);
                    }
                }));
            }
        }

        //로그창의 이동을 가능하게 한다.
        private void _LogViewerHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
