/*
 * Wraps one NLog Logger behind INLogLogger and forwards each level's message template and
 * arguments unchanged. NLogManager.GetLog creates these wrappers and names each logger after the
 * calling source file.
 */
using Dravoto.SelteNor.Droid.Platform;
using Dravoto.SelteNor.Lib;

using NLog;

namespace Dravoto.SelteNor.Droid.Platform
{
    public class NLogLogger : INLogLogger
    {
        /// <summary>
        /// Set once by the constructor, and a null logger makes every method throw
        /// NullReferenceException.
        /// </summary>
        private Logger log;

        public NLogLogger(Logger log)
        {
            this.log = log;
        }

        // Debug
        public void Debug(string text, params object[] args)
        {
            log.Debug(text, args);
        }

        public void Error(string text, params object[] args)
        {
            log.Error(text, args);
        }

        public void Fatal(string text, params object[] args)
        {
            log.Fatal(text, args);
        }

        public void Info(string text, params object[] args)
        {
            log.Info(text, args);
        }

        // Trace
        public void Trace(string text, params object[] args)
        {
            log.Trace(text, args);
        }

        public void Warn(string text, params object[] args)
        {
            log.Warn(text, args);
        }

    }
}
