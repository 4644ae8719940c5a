using System;
using System.Windows;
using System.Windows.Media;

namespace AiSpaceHome.Utilities
{
    public static class FontHelper
    {
        private static readonly FontFamily s_globalFontFamily;

        /// <summary>
        /// Runs once, on first use of GlobalFontFamily, and makes a WMI query then, so that first
        /// access can be slow.
        /// </summary>
        static FontHelper()
        {
            s_globalFontFamily = new FontFamily("NotoSansTC"); // Fallback to system font if embedded font not available

            // Get my current system model to see if it is purchased from Predator.
            string systemModel = ApplicationManager.GetSystemModel();
            Console.WriteLine("[FontHelper] System Model: " + systemModel);
            // The match ignores case. A model of "Unknown" keeps the default font.
            if (ApplicationManager.ContainsIgnoreCase(systemModel, "Predator"))
            {
                // Predator, then switch font style to Predator
                string FONT_PATH = "pack://application:,,,/DormeRex;component/font/#Predator Regular";
                s_globalFontFamily = new FontFamily(new Uri("pack://application:,,,/"), FONT_PATH);
                Console.WriteLine("[FontHelper] change to use Predator font");
            }
        }

        public static FontFamily GlobalFontFamily => s_globalFontFamily;
    }
}
