using System.Diagnostics;

namespace AbGui
{
    public static class Helper
    {
        /// <summary>
        /// Opens a file or folder with the program the shell assigns to it.
        /// </summary>
        public static void CreateProcess(string path)
        {
            Process.Start(path);
        }
    }
}
