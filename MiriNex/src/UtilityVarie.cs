using System;
using System.IO;
using ObraVio;

namespace MiriNex
{
  //======================================================================
  //  Paths and the program's own log.
  //======================================================================
  static class UtilityVarie
  {
    private static readonly object _logLock = new object();

    public static string getProgramDataPath()
    {
      return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    }

    //-------- one line in miriNex.log: date-time, type, message --------//
    public static void log(string msg, string type)
    {
      // An empty Logfolder falls back to the default path. The folder is joined by plain
      // concatenation, so it must end with a separator.
      string folder = ("" != CommandLine.Parameters.Logfolder) ? CommandLine.Parameters.Logfolder : GlobalVariables._default_log_path;
      // Threads of this process write one whole line at a time.
      lock (_logLock)
      {
        File.AppendAllText(folder + "miriNex.log",
                           DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] " + msg + Environment.NewLine);
      }
    }
  }
}
