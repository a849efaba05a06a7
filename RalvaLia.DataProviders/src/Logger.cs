/*
 * Static wrapper over one log4net logger that puts the sender's runtime type name in front of each
 * message. Log writes at Debug level without an exception and at Error level with one, while
 * LogError always writes at Error level.
 */
using System;
using System.Reflection;
using log4net;

namespace RalvaLia.DataProviders
{
    public static class Logger
    {
        /// <summary>
        /// The logger is named after this Logger class, so every message goes through the same
        /// logger whoever the sender is.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static void Log(object sender, string msg, Exception ex = null)
        {
            // A null sender throws NullReferenceException here before anything is logged.
            msg = sender.GetType().Name + " " + msg;
            if (ex == null)
                _log.Debug(msg);
            else
                _log.Error(msg, ex);
        }

        public static void LogError(object sender, string msg)
        {
            msg = sender.GetType().Name + " " + msg;
            _log.Error(msg);
        }
    }
}
