using System;
using System.Collections.Generic;
using System.Reflection;

namespace ObraVio
{
    /// <summary>
    /// The parameters the launcher passes, each as Name=Value; shared by ObraVio and MiriNex.
    /// </summary>
    class CommandLine
    {
        public static class Parameters
        {
            public static string OutputFile = "";
            public static string GID = "";
            public static bool Show = false;
            public static string Configfilename = "";
            public static string UserName = "";
            public static string Remote_UserName = "";
            public static string Rempote_IP = "";
            public static string Remote_PORT = "";
            public static string Logfolder = "";
            public static string Statfilename = "";
            public static int Port = 0;
            public static string Command = "";
            public static string Windows_Status = "";
        }

        /// <summary>
        /// Reads this process's arguments into Parameters; false, with nothing filled, when there is
        /// none or one is not Name=Value with a known Name and a Value of its type.
        /// </summary>
        public static bool CheckParameters()
        {
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length < 2)
                return false;

            var values = new List<KeyValuePair<FieldInfo, object>>();
            for (int i = 1; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq < 0)
                    return false;
                FieldInfo field = typeof(Parameters).GetField(args[i].Substring(0, eq),
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (field == null)
                    return false;
                try
                {
                    values.Add(new KeyValuePair<FieldInfo, object>(field, Convert.ChangeType(args[i].Substring(eq + 1), field.FieldType)));
                }
                catch (Exception)
                {
                    return false;
                }
            }
            foreach (var value in values)
                value.Key.SetValue(null, value.Value);
            return true;
        }
    }
}
