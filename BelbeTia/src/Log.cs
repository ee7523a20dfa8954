/*
 * Holds one shared log4net logger, set up by InitLogging from the application's log4net
 * configuration; in portable mode it moves the appender named RollingFileAppender to logfile.log
 * under the app data path.
 */
using System;
using System.IO;

namespace BelbeTia
{
    using log4net;
	using log4net.Appender;
    
	public static class Log
    {
		private static ILog _logger;

		public static ILog Logger
		{
			get { return _logger; }
		}



		static internal void InitLogging(Type type)
		{
			log4net.Config.XmlConfigurator.Configure();
			_logger = log4net.LogManager.GetLogger(type);

			if (SettingsHub.IsPortable)
			{
				ChangeLogFileName("RollingFileAppender", Path.Combine(SettingsHub.GetAppDataPath(), "logfile.log"));
			}
			_logger.Info("Logger Initialized");
		}




	    public static bool ChangeLogFileName(string appenderName, string newFilename)
	    {
            // The first matching file appender is changed, and ActivateOptions makes it reopen on
            // the new file; false means no appender matched.
            foreach (IAppender appender in log4net.LogManager.GetRepository().GetAppenders())
            {
                if (appender.Name.Equals(appenderName) && appender is FileAppender)
                {
                    (appender as FileAppender).File = newFilename;

                    (appender as FileAppender).ActivateOptions();
                    return true;
                }
            }

            return false;
	    }



    }
}
