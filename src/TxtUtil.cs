using System;

namespace Telbetec.Utils
{
    internal static class TxtUtil
    {
        /// <summary>
        /// Splits a "key=value" config line at the first '='. Returns the trimmed key and leaves the
        /// trimmed value in `line`. A line without '=' returns an empty key and keeps `line`.
        /// </summary>
        internal static string SplitCfgStr(ref string line)
        {
            int separator = line.IndexOf('=');
            if (separator < 0)
            {
                return String.Empty;
            }

            string key = line.Substring(0, separator).Trim();
            line = line.Substring(separator + 1).Trim();
            return key;
        }
    }
}
