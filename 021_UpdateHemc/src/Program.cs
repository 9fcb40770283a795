/*
 * Checks a web service for a newer build and, when one is offered, downloads it into a temp
 * folder, verifies its MD5 and moves it into the download folder, resuming an interrupted download
 * where it can. Main stops concurrent runs, reads three arguments into static paths and state,
 * then calls CheckNewVersion. CheckNewVersion drives the whole flow and sets the shared static
 * return code that Main returns. A small info file beside the partial download records the build
 * and checksum it belongs to, so a later run resumes only when both still match the server's
 * offer. Progress and outcomes go to a status log in the temp folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Net;
using System.Security.Cryptography;
using System.Globalization;

namespace UpdateHemc
{
    class Program
    {
        /// <summary>
        /// 128 KiB, so each read and write moves at most 131,072 bytes.
        /// </summary>
        const int DOWNLOAD_BUFFER_SIZE = 128 * 1024;
        const string MESSAGE_TITLE = "TELNENO HEMC Updater";
        const string DOWNLOAD_FILE_NAME = "TELNENO_HEMC_Update.hemc_update";
        /// <summary>
        /// ChangeExtension applies this to the download's base name, so the partial download and
        /// its info file share a base name.
        /// </summary>
        const string DOWNLOAD_INFO_FILE_SUFFIX = ".info.txt";
        const string LOG_FILE = "Status.log";
        const string URL_TEMPLATE = "http://update.telneno.example/hemc/?Build={0}&Embedded={1}";
        const string MESSAGE_DOWNLOAD_COMPLETED = "Downloaded version {0}";
        const string MESSAGE_DOWNLOAD_PROGRESS = "Download progress {0}%";
        /// <summary>
        /// Info file lines take the form key=value, and reading splits at the first '=' only, so a
        /// value may itself contain '='.
        /// </summary>
        const char INFO_FILE_SEP = '=';
        const string INFO_FILE_ENTRY_FORMAT = "{0}={1}";
        const string INFO_FILE_KEY_BUILD = "Build";
        const string INFO_FILE_KEY_CHECKSUM = "Checksum";

        static string s_sDownloadDir;
        static string s_sDownloadTempDir;
        static string s_sCurrentVersion;
        static string s_sEmbedded;
        /// <summary>
        /// Stays "0" until the server offers a version, so log lines written before that show 0 as
        /// the next version.
        /// </summary>
        static string s_sNextVersion = "0";
        static string s_sDownloadTempFilePath;
        static string s_sDownloadFileBaseName;
        static string s_sDownloadTempInfoFilePath;

        /// <summary>
        /// Forms the name of the global mutex that keeps a second updater from running at the same
        /// time.
        /// </summary>
        static string s_AppGuid = "28BC7A8B-4015-4071-A805-041F83981127";
        /// <summary>
        /// Process exit codes: 0 for a completed download and a negative value for each other
        /// outcome; s_nReturnCode starts as success, so a path that sets nothing returns 0.
        /// </summary>
        static int s_nSuccessfullyDownloadedReturnCode = 0;
        static int s_nAnotherInstanceIsRunning = -1;
        static int s_nInvalidArgumentReturnCode = -2;
        static int s_nAlreadyUpToDataReturnCode = -3;
        static int s_nSameFileAlreadyBeenDownloadedReturnCode = -4;
        static int s_nFailedDuringDownloadReturnCode = -6;
        static int s_nUnexpectedExceptionReturnCode = -99;
        static int s_nReturnCode = s_nSuccessfullyDownloadedReturnCode;

        static public int Main(string[] args)
        {
            // The "Global\\" prefix makes the mutex name visible across Windows sessions;
            // initiallyOwned false means ownership comes only from the WaitOne below.
            using (Mutex oMutex = new Mutex(false, "Global\\" + s_AppGuid))
            {
                try
                {
                    // A zero timeout returns at once, so a second instance exits with -1 instead
                    // of waiting.
                    if (!oMutex.WaitOne(0, false)) return s_nAnotherInstanceIsRunning;

                    // Arguments are, in order, the download folder, the current build and the
                    // embedded value; the last two are sent to the server as query parameters.
                    if (3 != args.Length) return s_nInvalidArgumentReturnCode;

                    s_sDownloadDir = args[0];
                    // Joins with a literal backslash, e.g. a download folder D:\Upd gives
                    // D:\Upd\Temp.
                    s_sDownloadTempDir = s_sDownloadDir + "\\Temp";
                    s_sCurrentVersion = args[1];
                    s_sEmbedded = args[2];

                    s_sDownloadTempFilePath = Path.Combine(s_sDownloadTempDir, DOWNLOAD_FILE_NAME);
                    s_sDownloadFileBaseName = Path.GetFileNameWithoutExtension(DOWNLOAD_FILE_NAME);
                    // Temp folder plus the download's base name, then ChangeExtension adds
                    // .info.txt, giving <Temp>\<base>.info.txt.
                    s_sDownloadTempInfoFilePath = Path.Combine(s_sDownloadTempDir, s_sDownloadFileBaseName);
                     s_sDownloadTempInfoFilePath = Path.ChangeExtension(s_sDownloadTempInfoFilePath, DOWNLOAD_INFO_FILE_SUFFIX);

                    // Both folders must exist before the status log or any temp file can be
                    // written.
                    if (!Directory.Exists(s_sDownloadDir)) Directory.CreateDirectory(s_sDownloadDir);
                    if (!Directory.Exists(s_sDownloadTempDir)) Directory.CreateDirectory(s_sDownloadTempDir);

                    CheckNewVersion();

                    return s_nReturnCode;
                }
                catch (Exception ex)
                {
                    // CheckNewVersion catches its own exceptions, so this handler covers failures
                    // in argument handling, path building and folder creation.
                    WriteFile("Unexpected exception: " + ex.Message);
                    return s_nUnexpectedExceptionReturnCode;
                }
            }
        }

        /// <summary>
        /// Asks the server whether a newer build exists and, if so, downloads, verifies and places
        /// the file, setting s_nReturnCode for each outcome; every exception is logged and turned
        /// into a return code instead of escaping.
        /// </summary>
        static void CheckNewVersion()
        {
            try
            {
                var oCulture = CultureInfo.InvariantCulture;
                String sUrl = URL_TEMPLATE;
                // Both values are URL-escaped so that characters such as spaces or '&' in the
                // arguments cannot break the query string.
                String sFullUrl = String.Format(oCulture, sUrl, Uri.EscapeDataString(s_sCurrentVersion), 
                                                Uri.EscapeDataString(s_sEmbedded));
                HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(sFullUrl);
                oRequest.Timeout = 60 * 1000;   // 60 seconds.
                oRequest.UserAgent = MESSAGE_TITLE;
                String sResponse;
                // The reply is read as Windows-1252 text and trimmed, so trailing line breaks do
                // not spoil the comparison with "OK".
                using (var oWebResponse = (HttpWebResponse)oRequest.GetResponse())
                using (var oReader = new StreamReader(oWebResponse.GetResponseStream(), Encoding.GetEncoding(1252)))
                    sResponse = oReader.ReadToEnd().Trim();

                // "OK" means no update; any other reply must have exactly three ';'-separated
                // fields: download URL, next build and file MD5.
                if (!sResponse.Equals("OK"))
                {
                    string[] sInfo = sResponse.Split(';');

                    if (sInfo.Length != 3) 
                        throw new Exception(String.Format("Invalid response: {0}", sResponse));

                    string sDownloadUrl = sInfo[0];
                    string sNextVersion = sInfo[1];
                    string sFileMd5Hash = sInfo[2];

                    // Set before anything else so that all later log lines report the offered
                    // version.
                    s_sNextVersion = sNextVersion;

                    // Compares with the hash of the file already moved into the download folder; a
                    // match returns -4 without downloading, so a fetched but uninstalled build is
                    // not fetched again.
                    if (IsAvailableFileAlreadyBeenDownloaded(sFileMd5Hash))
                    {
                        s_nReturnCode = s_nSameFileAlreadyBeenDownloadedReturnCode;
                        WriteFile("The available file has already been downloaded, maybe there was a problem during the installation process.");
                    }
                    else
                    {
                        oRequest = (HttpWebRequest)WebRequest.Create(sDownloadUrl);
                        oRequest.KeepAlive = true;
                        // The download has no timeout, unlike the 60-second version check, so
                        // large files on slow links are not cut off.
                        oRequest.Timeout = Timeout.Infinite;
                        oRequest.ReadWriteTimeout = Timeout.Infinite;

                        long lDownloadedBytes = 0;

                        var oPartialInfoFileInfo = GetPartialUpdateFileInfo();

                        // Resumes only when a partial file exists and its info file names the same
                        // build and checksum, the checksum ignoring case; e.g. a 4,000,000-byte
                        // partial asks for bytes from offset 4,000,000 to the end.
                        if (oPartialInfoFileInfo != null && oPartialInfoFileInfo.Build != null && 
                            oPartialInfoFileInfo.Build.Equals(sNextVersion) && oPartialInfoFileInfo.Checksum != null && 
                            oPartialInfoFileInfo.Checksum.Equals(sFileMd5Hash, StringComparison.InvariantCultureIgnoreCase))
                        {
                            lDownloadedBytes = oPartialInfoFileInfo.File.Length;
                            oRequest.AddRange(lDownloadedBytes);
                        }
                        else
                        {
                            // Starting fresh: drop any stale partial file and record the new build
                            // and checksum first, so if this run is interrupted the next one can
                            // match the info file and resume.
                            ClearTemp();

                            var oInfoFileInfo = new UpdateFileInfo
                            {
                                Build = sNextVersion,
                                Checksum = sFileMd5Hash,
                            };

                            WriteUpdateFileInfo(oInfoFileInfo);
                        }

                        try
                        {
                            using (var oWebResponse = (HttpWebResponse)oRequest.GetResponse())
                            {
                                // A server that ignores the Range header answers 200 with the
                                // whole file; the temp file is opened for append, so the old
                                // partial must go first or the full body would land after it.
                                if (lDownloadedBytes > 0 && oWebResponse.StatusCode != HttpStatusCode.PartialContent)
                                {
                                    lDownloadedBytes = 0;
                                    File.Delete(s_sDownloadTempFilePath);
                                }

                                using (var oResponseStream = oWebResponse.GetResponseStream())
                                {
                                    double nFileSize = oWebResponse.ContentLength;

                                    // Append continues after the bytes already on disk when
                                    // resuming and creates the file otherwise.
                                    using (var oFs = new FileStream(s_sDownloadTempFilePath, FileMode.Append, 
                                                                    FileAccess.Write, FileShare.None))
                                    {
                                        byte[] abyBuffer = new byte[DOWNLOAD_BUFFER_SIZE];
                                        int nLength, nPrevPercentage = -1;

                                        while (0 < (nLength = oResponseStream.Read(abyBuffer, 0, DOWNLOAD_BUFFER_SIZE)))
                                        {
                                            oFs.Write(abyBuffer, 0, nLength);
                                            lDownloadedBytes += nLength;
                                            // Rounded percentage of ContentLength, e.g. 3,500,000
                                            // of 7,000,000 bytes gives 50.
                                            var nPercentage = (int)Math.Round(lDownloadedBytes / nFileSize * 100d);

                                            // Logs only when the rounded percentage changes, not
                                            // on every 128 KiB read.
                                            if (nPrevPercentage != nPercentage)
                                            {
                                                nPrevPercentage = nPercentage;
                                                try
                                                {
                                                    // A retry count of 5 makes WriteFile try once with
                                                    // no retry, so a locked log never stalls the
                                                    // download.
                                                    WriteFile(String.Format(MESSAGE_DOWNLOAD_PROGRESS, nPercentage), 5);
                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (WebException ex)
                        {
                            // This is a hack but we cannot avoid the exception 
                            // "The remote server returned a status code of 416." because the 
                            // update file remotely has changed.

                            var resp = (HttpWebResponse)ex.Response;
                            // A 416 reply, which a range request gets e.g. when the partial file
                            // already holds every byte, is swallowed and the existing temp file
                            // goes on to the hash check; any other WebException is rethrown here,
                            // and the sibling catch below does not see it, so it ends as -99.
                            if (resp == null || resp.StatusCode != HttpStatusCode.RequestedRangeNotSatisfiable)
                                throw ex;
                        }
                        catch (Exception ex)
                        {
                            // Marks a non-web failure during the download so the outer handler
                            // keeps -6 instead of replacing it with -99.
                            s_nReturnCode = s_nFailedDuringDownloadReturnCode;
                            throw ex;
                        }

                        try
                        {
                            // A failed check deletes the partial file and its info file, so the
                            // next run starts a clean download instead of resuming bad data; the
                            // exception then reaches the outer handler.
                            ValidateDownloadedFileIntegrity(sFileMd5Hash);
                        }
                        catch
                        {
                            try { ClearTemp(); }
                            catch { }

                            throw;
                        }

                        var sFullDownloadFilePath = Path.Combine(s_sDownloadDir, DOWNLOAD_FILE_NAME);

                        // File.Move does not overwrite, so the previous download is removed first.
                        if (File.Exists(sFullDownloadFilePath)) File.Delete(sFullDownloadFilePath);

                        // Only a file that passed the checksum reaches the download folder, and
                        // this is the file IsAvailableFileAlreadyBeenDownloaded hashes on the next
                        // run.
                        File.Move(s_sDownloadTempFilePath, sFullDownloadFilePath);

                        WriteFile(String.Format(MESSAGE_DOWNLOAD_COMPLETED, s_sNextVersion));
                    }
                }
                else
                {
                    s_nReturnCode = s_nAlreadyUpToDataReturnCode;
                    WriteFile("Already up to date.");
                }
            }
            catch (Exception ex)
            {
                // Keeps a code that was already set, such as -6, and turns an untouched success
                // code into -99.
                if (s_nReturnCode == s_nSuccessfullyDownloadedReturnCode)
                {
                    s_nReturnCode = s_nUnexpectedExceptionReturnCode;
                }

                WriteFile("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the info file with two lines, Build=&lt;build&gt; and Checksum=&lt;md5&gt;,
        /// the format GetPartialUpdateFileInfo parses.
        /// </summary>
        private static void WriteUpdateFileInfo(UpdateFileInfo oUpdateFileInfo)
        {
            using (var oStreamWriter = new StreamWriter(s_sDownloadTempInfoFilePath, false))
            {
                oStreamWriter.WriteLine(INFO_FILE_ENTRY_FORMAT, INFO_FILE_KEY_BUILD,
                                        oUpdateFileInfo.Build);
                oStreamWriter.WriteLine(INFO_FILE_ENTRY_FORMAT, INFO_FILE_KEY_CHECKSUM,
                                        oUpdateFileInfo.Checksum);
            }
        }

        /// <summary>
        /// Returns null when no temp file exists; a missing or malformed info file throws inside
        /// the try, which clears both temp files and returns null, so the caller downloads from
        /// scratch.
        /// </summary>
        private static UpdateFileInfo GetPartialUpdateFileInfo()
        {
            UpdateFileInfo oUpdateFileInfo = null;

            try
            {
                var oUpdateTempFile = new FileInfo(s_sDownloadTempFilePath);

                if (oUpdateTempFile.Exists)
                {
                    oUpdateFileInfo = new UpdateFileInfo();

                    oUpdateFileInfo.File = oUpdateTempFile;

                    var asInfo = File.ReadAllLines(s_sDownloadTempInfoFilePath);

                    foreach (var sLine in asInfo)
                    {
                        // Limiting the split to two parts keeps any '=' in the value; a line
                        // without '=' gives one part, so reading asEntry[1] throws and the file
                        // counts as invalid.
                        String[] asEntry = sLine.Split(new[] { INFO_FILE_SEP }, 2);

                        // Keys match case-sensitively, and a blank line falls to default; a
                        // missing key leaves that field null, which the caller treats as no match.
                        switch (asEntry[0])
                        {
                            case INFO_FILE_KEY_BUILD:
                                oUpdateFileInfo.Build = asEntry[1];
                                break;

                            case INFO_FILE_KEY_CHECKSUM:
                                oUpdateFileInfo.Checksum = asEntry[1];
                                break;

                            default:
                                throw new Exception("Invalid partial update file.");
                        }
                    }
                }
            }
            catch (Exception)
            {
                try { ClearTemp(); }
                catch { }
                oUpdateFileInfo = null;
            }

            return oUpdateFileInfo;
        }

        /// <summary>
        /// Throws unless the temp file exists and its MD5, in GetStreamMd5's hyphenated hex form,
        /// equals sRefMd5 ignoring case.
        /// </summary>
        private static void ValidateDownloadedFileIntegrity(string sRefMd5)
        {
            String sFileMd5 = null;

            if (File.Exists(s_sDownloadTempFilePath))
            {
                using (var oFs = File.OpenRead(s_sDownloadTempFilePath)) sFileMd5 = GetStreamMd5(oFs);
            }

            if (sFileMd5 == null || !sFileMd5.Equals(sRefMd5, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Downloaded file failed integrity check.");
            }
        }

        /// <summary>
        /// Removes the partial download and its info file but leaves the status log in the same
        /// folder.
        /// </summary>
        private static void ClearTemp()
        {
            File.Delete(s_sDownloadTempFilePath);
            File.Delete(s_sDownloadTempInfoFilePath);
        }

        /// <summary>
        /// Hashes the file last placed in the download folder, returning null when none exists.
        /// </summary>
        private static string GetLastDownloadedFileMd5()
        {
            String sFileMd5 = null;

            if (File.Exists(s_sDownloadDir + "\\" + DOWNLOAD_FILE_NAME))
            {
                using (var oFs = File.OpenRead(s_sDownloadDir + "\\" + DOWNLOAD_FILE_NAME))
                    sFileMd5 = GetStreamMd5(oFs);
            }

            return sFileMd5;
        }

        /// <summary>
        /// Hashes from the start of the stream whatever its current position and then restores that
        /// position, so the stream must be seekable. The result is uppercase hex pairs joined by
        /// hyphens, e.g. 0A-1B-…-FF for 16 bytes, so server checksums must use that form to match.
        /// </summary>
        private static string GetStreamMd5(Stream oStream)
        {
            var lInitialStreamPos = oStream.Position;
            oStream.Position = 0;
            HashAlgorithm oMd5CryptoService = new MD5CryptoServiceProvider();
            var abyMd5 = oMd5CryptoService.ComputeHash(oStream);
            oStream.Position = lInitialStreamPos;
            return BitConverter.ToString(abyMd5);
        }

        private static bool IsAvailableFileAlreadyBeenDownloaded(string sAvailableFileMd5)
        {
            String sLastDownloadedFileMd5 = GetLastDownloadedFileMd5();

            // A null hash, meaning there was no earlier download, never matches.
            if (sLastDownloadedFileMd5 != null &&
                sAvailableFileMd5.Equals(sLastDownloadedFileMd5, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the whole log with one timestamped line, so the log holds only the latest
        /// message. On failure it sleeps 200 ms and retries while nRetry is below 5: from the
        /// default 0 that is up to six attempts, from 5 only one.
        /// </summary>
        private static void WriteFile(string sMessage, int nRetry = 0)
        {
            try
            {
                string sFilePath = s_sDownloadTempDir + "\\" + LOG_FILE;

                File.WriteAllText(sFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ", Current Version: " +
                                  s_sCurrentVersion + ", Next Version: " + s_sNextVersion + ", Message: " + sMessage);
            }
            catch (Exception)
            {
                if (nRetry < 5)
                {
                    Thread.Sleep(200);
                    WriteFile(sMessage, ++nRetry);
                }
            }
        }
    }
}
