using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ObraVio
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Encodes brackets and equals as character references so a value cannot open a section or
        /// split a key line.
        /// </summary>
        public string controlSpecialCharToWrite(string value)
        {
            string ret = value;
            if (ret != "")
            {
                ret = ret.Replace("[", "&#91;");
                ret = ret.Replace("]", "&#93;");
                ret = ret.Replace("=", "&#61;");
            }
            return ret;
        }

        public string controlSpecialCharToRead(string value)
        {
            string ret = value;
            if (ret != "")
            {
                ret = ret.Replace("&#91;", "[");
                ret = ret.Replace("&#93;", "]");
                ret = ret.Replace("&#61;", "=");
            }
            return ret;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            // A null value is skipped rather than written, since a null value passed to the API
            // would delete the key.
            if (Value != null)
            {
                Value = controlSpecialCharToWrite(Value);
                // Line breaks become spaces because a profile-string value must stay on one line.
                Value = Regex.Replace(Value,@"\r\n?|\n", " ");
                // Runs after the encoding step, which has already turned every "=" into &#61;.
                Value = Regex.Replace(Value, @"=", " ");
                WritePrivateProfileString(Section, Key, Value, this.path);
            }
        }

        public string IniReadValue(string Section, string Key)
        {
            // Values longer than 254 characters come back truncated; the buffer holds 255
            // including the terminator.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            string valToReturn = temp.ToString();
            // Empty means missing or blank; the default is "" so both read the same.
            if (valToReturn != "")
            {
                valToReturn = controlSpecialCharToRead(valToReturn);
            }
            return valToReturn;
        }
    }
}
