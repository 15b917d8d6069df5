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

    }
}
