/*
 * Wraps one log4net logger behind static methods. initLogger loads log4net.xml from the
 * executable's folder, then moves each file appender's output into the application's log folder,
 * so it should run before logging is expected to reach files. The write methods check the level
 * first and pass the text on; the params overloads join their pieces. The root level can be
 * changed while running, and old log files are pruned by age.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Config;
using log4net.Repository;
using log4net.Appender;
using System.Reflection;

namespace GroupOffice.Util
{
    public class Logger
    {
        /// <summary>
        /// Created when the class is first used and named after the Logger type; all messages go
        /// through this single instance.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void initLogger()
        {
            String config = FileUtil.GetApplicationPath() + "\\log4net.xml";
            XmlConfigurator.Configure(new System.IO.FileInfo(config));
        
            string _LogPath = FileUtil.GetApplicationLogPath();

            ILoggerRepository log4netRepository = LogManager.GetRepository();
            foreach (IAppender iAppender in log4netRepository.GetAppenders().Where(
                iAppender => iAppender is FileAppender))
            {
                FileAppender fileAppender = iAppender as FileAppender;
                // Keeps only the file name from the configuration and places it under the log
                // folder, so logs\app.log becomes <log folder>\app.log. ActivateOptions makes the
                // appender reopen at the new path.
                fileAppender.File = Path.Combine(
                    _LogPath, Path.GetFileName(fileAppender.File));
                fileAppender.ActivateOptions();
            }
        }

        public static void writeInfo(String msg)
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info(msg);
            }
                
        }
        public static void writeDebug(String msg)
        {
 
            if (logger.IsDebugEnabled)
            {
                logger.Debug(msg);
            }
               
        }

        public static void writeError(String msg)
        {
            if (logger.IsErrorEnabled)
            {
                logger.Error(msg);
            }

        }

        public static void writeFatal(String msg)
        {
            if (logger.IsFatalEnabled)
            {
                logger.Fatal(msg);
            }

        }

        public static void writeWarn(String msg)
        {
            if (logger.IsWarnEnabled)
            {
                logger.Warn(msg);
            }

        }

        public static void writeInfo(params String[] msgs)
        {
            // String.Concat adds nothing between pieces: writeInfo("a=", x) logs "a=" directly
            // followed by x.
            writeInfo(String.Concat(msgs));
        }

        public static void writeDebug(params String[] msgs)
        {
            writeDebug(String.Concat(msgs));
        }

        public static void writeError(params String[] msgs)
        {
            writeError(String.Concat(msgs));
        }

        public static void writeWarn(params String[] msgs)
        {
            writeWarn(String.Concat(msgs));
        }

        public static bool isDebug()
        {
            return logger.IsDebugEnabled;
        }

        public static bool isInfo()
        {
            return logger.IsInfoEnabled;
        }

        public static bool isError()
        {
            return logger.IsErrorEnabled;
        }

        // LogViewWindow: Debug while the log window is open, Info again when it closes
        public static void TurnOnLogging(log4net.Core.Level level)
        {
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.Level = level;
            ((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
        }

        // delete log files not written for the given number of days
        public static void removeLogFile(int days)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(FileUtil.GetApplicationLogPath());
                if (!dir.Exists)
                    return;
                foreach (FileInfo file in dir.GetFiles())
                {
                    // A file qualifies when its last write is before now minus days; with days 0
                    // every file last written before this moment is deleted. An exception, for
                    // example from a file still open, leaves the loop, so later files stay until
                    // the next call.
                    if (file.LastWriteTime < DateTime.Now.AddDays(-days))
                        file.Delete();
                }
            }
            catch (Exception ex)
            {
                writeError("removeLogFile Exception " + ex.Message);
            }
        }
    }
}
