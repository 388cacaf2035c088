using System;

namespace Telbetec.FlexyMiniRegister
{
    /// <summary>
    /// Settings of the config file that the dialog keeps outside its controls.
    /// </summary>
    internal static class MiniRegCfg
    {
        /// <summary>
        /// The RefundMode value as read from the config file, written back unchanged on closing.
        /// </summary>
        internal static string CfgFileValue { get; set; }

        /// <summary>
        /// RefundMode=1 makes an auto-ended sale, refund, correction or container buyback ask first.
        /// </summary>
        internal static bool WarningRefundMode
        {
            get
            {
                return CfgFileValue == "1";
            }
        }
    }
}
