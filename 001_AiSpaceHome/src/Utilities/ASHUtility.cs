/*
 * Helpers that build a bracketed timestamp label and convert byte counts to megabytes.
 */
using System;

namespace AiSpaceHome.Utilities
{
    public sealed class ASHUtility
    {
        public static Func<string> NowTimeLabel => () => $"[{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}]";

        public static double Bytes2Mb(long bytes)
        {
            try
            {
                // Divides twice by 1024, so 1,048,576 bytes gives 1.0 and 524,288 gives 0.5.
                return bytes / 1024d / 1024d;
            }
            catch
            {
                return -1;
            }
        }
    }
}
