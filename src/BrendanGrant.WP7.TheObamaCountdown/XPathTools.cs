/*
 * String extension helpers that count and truncate slash-separated path segments after stripping
 * leading slashes.
 */
using System.Windows;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public static class XPathTools {

        /// <summary>
        /// "/a/b/c" becomes "a/b/c", which has 3 parts. A trailing slash adds an empty part, so
        /// "a/b/" also counts 3, and an empty string counts 1.
        /// </summary>
        public static int GetXPathLengh(this string xpath) {
            //cut off irrelevant / at the front                   
            if (xpath.StartsWith("/")) {
                xpath = xpath.TrimStart(new char[] { '/' });
            }

            string[] parts = xpath.Split(new char[] { '/' });
            return parts.Length;
        }

        public static string TruncateXPath(this string xpath, int desiredParts) {
            //cut off irrelevant / at the front                   
            if (xpath.StartsWith("/")) {
                xpath = xpath.TrimStart(new char[] { '/' });
            }

            string[] parts = xpath.Split(new char[] { '/' });
            // The requested count is capped at the number of parts: for "/a/b/c", 5 gives "a/b/c"
            // and 2 gives "a/b". A negative count makes string.Join throw.
            desiredParts = desiredParts > parts.Length ? parts.Length : desiredParts;      //guard more parts than avail

            return string.Join("/", parts, 0, desiredParts);
        }
    }
}
