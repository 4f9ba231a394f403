/*
 * Exposes one shared log4net logger named SCE, fetched and configured from XML once, when the
 * class is first used.
 */
using log4net;

namespace Common
{
    public static class Logger
    {
        private static ILog logger;

        static Logger()
        {
            logger = log4net.LogManager.GetLogger("SCE");
            log4net.Config.XmlConfigurator.Configure();
        }

        public static log4net.ILog GetLogger()
        {
            return logger;
        }
    }
}
