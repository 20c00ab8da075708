using System;
using System.IO;

namespace ObraVio
{
    class Log
    {

        private IniFile _logfile;

        private int _NumLogLine;
        private int _NumError;
        private string _path;

        /// <summary>
        /// Deletes any previous file so each run starts a fresh status log with counters at zero.
        /// </summary>
        public Log(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
            _path = path;
            _logfile = new IniFile(path);
            _NumError = 0;
            _NumLogLine = 0;
            this.WriteStatusInfo("AppVersion", Globals._Program_Version);
            this.WriteStatusInfo("Start", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            this.WriteStatusInfo("Errors", _NumError.ToString());
            // Status header is written in this order: version, start time, error count,
            // architecture.
            this.WriteStatusInfo("Architecture", "x32");
        }


        /// <summary>
        /// Line count is reread from the file on each call, so the stored "Righe" value is the
        /// source of truth; an unreadable value restarts numbering at 1.
        /// </summary>
        public void WriteLog(string msg)
        {
            int.TryParse(_logfile.IniReadValue("Log", "Righe"), out _NumLogLine);
            _NumLogLine++;
            _logfile.IniWriteValue("Log", "Righe", _NumLogLine.ToString());
            // Key combines line number and time, e.g. line 3 at 14:05:09 becomes "3_14_05_09".
            _logfile.IniWriteValue("Log", _NumLogLine.ToString() + "_" + DateTime.Now.ToString("HH_mm_ss"), msg);

            this.SetLastWrite();
        }

        /// <summary>
        /// Error count lives only in memory and is mirrored to Status/Errors; entries are stored as
        /// "id|message" or "id|message|info".
        /// </summary>
        public void WriteError(string idErr, string msgErr, string moreinfo = "")
        {
            _NumError++;
            this.WriteStatusInfo("Errors", _NumError.ToString());
            if (moreinfo == "")
            {
                _logfile.IniWriteValue("Errors", _NumError.ToString(), idErr + "|" + msgErr);
            }
            else
            {
                _logfile.IniWriteValue("Errors", _NumError.ToString(), idErr + "|" + msgErr + "|" + moreinfo);
            }
            this.SetLastWrite();
        }

        public void WriteInfo(string section, string Key, string msg)
        {
            _logfile.IniWriteValue(section, Key, msg);
        }

        public string ReadInfo(string section, string Key, string ValDefault = "")
        {
            string appo = _logfile.IniReadValue(section, Key);
            if (appo == "")
            {
                appo = ValDefault;
            }
            return appo;
        }

        /// <summary>
        /// Any unreadable or missing integer returns the default, -1 unless one is given.
        /// </summary>
        public int ReadInfo(string section, string Key, int ValDefault = -1)
        {
            try
            {
                return Convert.ToInt32(_logfile.IniReadValue(section, Key));
            }
            catch
            {
                return ValDefault;
            }
        }

        public void WriteStatusInfo(string Key, string msg)
        {
            this.WriteInfo("Status", Key, msg);
            this.SetLastWrite();
        }

        /// <summary>
        /// Compact timestamp, e.g. 20240101120000 for noon on 1 January 2024.
        /// </summary>
        public void SetLastWrite()
        {
            this.WriteInfo("Status", "LastWrite", DateTime.Now.ToString("yyyyMMddHHmmss"));
        }


        public void SetEnd()
        {
            this.WriteStatusInfo("End", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

    }
}
