using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ObraVio
{
    class Utility
    {
        /// <summary>
        /// ASCII encoding turns non-ASCII characters into '?', so distinct inputs can hash alike;
        /// output is 32 uppercase hex digits.
        /// </summary>
        internal static string HashMD5(string input)
        {
            MD5 md5Hash = MD5.Create();

            byte[] data = System.Text.Encoding.ASCII.GetBytes(input);

            byte[] hash = md5Hash.ComputeHash(data);
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < hash.Length; i++)
            {
                sBuilder.Append(hash[i].ToString("X2"));
            }

            return sBuilder.ToString();
        }

        internal static string getProgramVersion()
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return fvi.FileVersion;
        }

        /// <summary>
        /// A relative filename resolves against the current directory, not the executable's folder;
        /// an existing file is overwritten.
        /// </summary>
        internal static void WriteStrToFile(string InviteString, string filename = "inv.xml")
        {
            // Write the string to a file.
            StreamWriter file = File.CreateText(filename);
            file.WriteLine(InviteString);
            file.Close();
        }

        /// <summary>
        /// Returns the last IPv4 address the host resolves to, or null when it has none.
        /// </summary>
        internal static IPAddress getLocalIP()
        {
            IPHostEntry HostEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress localIP = null;
            foreach (IPAddress ip in HostEntry.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip;
                }
            }
            return localIP;
        }
    }
}
