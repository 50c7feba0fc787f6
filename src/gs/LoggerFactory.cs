using System.Collections.Generic;
using gs.log;

namespace gs
{
    /// <summary>Hands out the named loggers of gs.log, one per name.</summary>
    public static class LoggerFactory
    {
        private static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        /// <summary>The logger named after T's full name.</summary>
        public static Logger GetLogger<T>()
        {
            return GetLogger(typeof(T).FullName);
        }

        public static Logger GetLogger(string name)
        {
            name = name ?? string.Empty;
            lock (loggers)
            {
                Logger logger;
                if (!loggers.TryGetValue(name, out logger))
                {
                    logger = new Logger(name);
                    loggers.Add(name, logger);
                }
                return logger;
            }
        }
    }
}
