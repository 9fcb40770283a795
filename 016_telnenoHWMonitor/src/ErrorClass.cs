/*
 * Writes timestamped lines to a per-day log file under the user's application-data folder, through
 * one shared instance. The first read of GetInstance creates the log directory, opens the file for
 * appending and writes a start banner. Write calls then add lines until Finish runs. Finish
 * deletes files in the log folder created over a month ago, writes an end banner, closes the
 * writer and returns the file path. After Finish the writer is null, so Write does nothing unless
 * Init runs again.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;
namespace telneno.HWMonitor
{
    // singleton
    public class ErrorClass
    {
        /// <summary>
        /// Created on the first GetInstance read and never reset afterwards.
        /// </summary>
        static ErrorClass instance;
        private readonly String AppDataPath;

        StreamWriter oStreamWrite;
        String sFile;

        private ErrorClass()
        {
            var ApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppDataPath = Path.Combine(ApplicationDataPath, "TELNENO\\MonitorService\\Log");

            FileUtils.SafeCreateDir(AppDataPath);

            Init();
        }

        public static ErrorClass GetInstance 
        {
            get {
                if(instance == null) {
                    instance = new ErrorClass();
                }

                return instance;
            }
        }

        public void Init()
        {
            // The name carries the current local date, so each calendar day gets its own file and
            // restarts on the same day add to it.
            sFile = Path.Combine(
                    AppDataPath,
                    string.Format(CultureInfo.InvariantCulture, "Monitor{0}.log",
                    DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
                    );

            // The true argument opens the file in append mode, creating it if absent.
            oStreamWrite = new StreamWriter(sFile, true);

            oStreamWrite.WriteLine(string.Format(
                    CultureInfo.InvariantCulture, "***** Application start at {0} *****",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    ));
        }

        public String GetDefaultPath()
        {
            return AppDataPath;
        }

        public void Write(String Error)
        {
            if (oStreamWrite != null)
            {
                oStreamWrite.WriteLine(
                    string.Format(CultureInfo.InvariantCulture, "{0}:{1}", 
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Error)
                    );
            }
        }

        public void Write(Exception oEx) {
            // The message and stack trace share one timestamp, with the trace on the following
            // lines.
            Write(string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}" ,oEx.Message, Environment.NewLine, oEx.StackTrace));
        }

        public string Finish()
        {
            // Runs while the current log is still open, before the end banner is written.
            Clean();

            if (oStreamWrite != null)
            {
                oStreamWrite.WriteLine(string.Format(
                    CultureInfo.InvariantCulture, "***** Application end at {0} *****",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    ));

                oStreamWrite.Close();
                oStreamWrite.Dispose();

                oStreamWrite = null;
            }

            return sFile;
        }

        private void Clean() {

            // Age is judged by creation time against one month before now, and every file in the
            // folder is checked, whatever its extension.
            var files = Directory.GetFiles(AppDataPath).Select(file => new FileInfo(file)).Where(fi => fi.CreationTime < DateTime.Now.AddMonths(-1));
            foreach (var f in files)
            {
                f.Delete();
            }
        }
    }
}
