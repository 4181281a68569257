/*
 * Holds one shared static path to an .mpd file.
 */
using System.Windows;

namespace intelliPaper.Regedit
{
    public class StartUp
    {

        /// <summary>
        /// Absolute and writable, so any code may reassign it.
        /// </summary>
        public static string StartPath = "C:\\Users\\NorroVio\\Desktop\\新建文本文档.mpd";
    }
}
