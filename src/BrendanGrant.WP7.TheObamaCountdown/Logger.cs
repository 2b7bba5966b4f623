/*
 * Logging entry points: the format overload builds a message with string.Format and forwards it,
 * but the other bodies are empty.
 */
using System;
using System.IO.IsolatedStorage;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public static class Logger {
        #region Logging
        internal static void Log(string p, params object[] vals) {
            Log(string.Format(p, vals));
        }

        internal static void Log(string s) {
        }

        /// <summary>
        /// Gives a bracketed timestamp such as [14:05:09 1234], where the last field counts
        /// ten-thousandths of a second.
        /// </summary>
        private static string GetTime() {
            return string.Format(@"[{0:HH:mm:ss ffff}]", DateTime.Now);
        }

        internal static void LogException(Exception ex) {
        }
        #endregion
    }


}
