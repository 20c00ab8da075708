using System;
using System.Windows.Forms;

namespace ObraVio
{
    static class Program
    {



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Globals._Program_Version = Utility.getProgramVersion();
            // Parameters are checked before the log exists, so the output file path they supply
            // can name the log.
            bool checkParam = CommandLine.CheckParameters();

            string logPath = CommandLine.Parameters.OutputFile;
            if (logPath == "")
            {
                logPath = Globals._DirectoryExe + "\\obraVio.log";
            }

            // The log is created even for a bad launch so the refusal is recorded as error x00000.
            Globals._LogController = new Log(logPath);

            if (checkParam)
            {
                Application.Run(new MainForm());
            }
            else
            {
                Globals._LogController.WriteError("x00000", "This application is only intented to be run directly by Ixlebex Remote.");
            }
        }
    }
}
