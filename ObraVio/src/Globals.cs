using System.IO;
using System.Reflection;

namespace ObraVio
{
    class Globals
    {
        public Globals()
        {

        }

        public static string _Program_Version = "";


        /// <summary>
        /// Folder of this assembly; Program falls back to it for the status log when no output file
        /// is given.
        /// </summary>
        public static string _DirectoryExe = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);


        public static Log _LogController;

    }
}
