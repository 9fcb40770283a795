using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Record message
    /// </summary>
    internal class Record
    {
        #region variables
        /// <summary>
        /// List of all message
        /// </summary>
        private static readonly LinkedList<RecordItem> m_cRecords = new LinkedList<RecordItem>();

        /// <summary>
        /// Hash list of record
        /// </summary>
        private static readonly Dictionary<Type, string> m_cListRecord = new Dictionary<Type, string>();
        #endregion

        #region properties
        /// <summary>
        /// To know the analyzis
        /// </summary>
        public static bool IsInRecord
        {
            get;
            private set;
        }
        #endregion

        #region inner class
        /// <summary>
        /// Item of record
        /// </summary>
        public class RecordItem
        {
            public string m_sValue;
            public DateTime m_oTime = DateTime.Now;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="sValue"></param>
            public RecordItem(string sValue)
            {
                m_sValue = sValue;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// EventHandler with status infos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eStatusEventArgs"></param>
        public delegate void ProgressHandler(Record sender, double nValue, TimeSpan oDuration);

        /// <summary>
        /// EventHandler with status infos
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eStatusEventArgs"></param>
        public delegate void ProgressInitHandler(Record sender, TimeSpan oDuration);

        /// <summary>
        /// Event on progress changed
        /// </summary>
        public event ProgressHandler Progress;

        /// <summary>
        /// Event on progress initialized
        /// </summary>
        public event ProgressInitHandler ProgressInit;


        #endregion

        #region public methods

        /// <summary>
        /// Start record in background
        /// </summary>
        /// <param name="sFile"></param>
        public void Start(string sFile)
        {
            // A missing file or any extension other than .dsmz is ignored without error or event.
            if (!File.Exists(sFile)) return;

            FileInfo oFileInfo = new FileInfo(sFile);
            if (oFileInfo.Extension.ToLowerInvariant() == ".dsmz") LoadZip(sFile, oFileInfo);
        }

        /// <summary>
        /// Call progress
        /// </summary>
        /// <param name="nValue"></param>
        /// <param name="oDuration"></param>
        private void OnProgress(double nValue,TimeSpan oDuration)
        {
            Progress?.Invoke(this, nValue, oDuration);
        }

        /// <summary>
        /// Call progress
        /// </summary>
        /// <param name="oDuration"></param>
        private void OnProgressInit(TimeSpan oDuration)
        {
            ProgressInit?.Invoke(this, oDuration);
        }

        /// <summary>
        /// Load Zip and extract record
        /// </summary>
        /// <param name="sFile"></param>
        private void LoadZip(string sFile, FileInfo oFileInfo)
        {
            try
            {
                // The archive is unpacked into a folder named after the file without its
                // extension, next to the file; the folder is deleted afterwards even if Record.xml
                // was absent.
                string sDir = Path.Combine(oFileInfo.Directory.FullName, oFileInfo.Name.Replace(oFileInfo.Extension, ""));
                string sRecordFile = Path.Combine(sDir, "Record.xml");
                // Unzip in folder
                FastZip oFZip = new FastZip();
                oFZip.ExtractZip(sFile, sDir, null);
                // Open xml
                if (File.Exists(sRecordFile)) LoadXml(sRecordFile);
                // Deletion runs right after LoadXml returns; this works because the document is
                // fully read into memory before the replay thread starts.
                Directory.Delete(sDir, true);
            }
            catch (Exception oEx)
            {
                ErrorClass.GetInstance.Write(oEx);
            }
        }

        /// <summary>
        /// Open Xml and run record
        /// </summary>
        /// <param name="sFile"></param>
        private void LoadXml(string sFile)
        {
            try
            {
                // The save path writes each char as its two UTF-16 bytes, so the text is read back
                // as UTF-16; any null character is stripped.
                m_oXml = new XmlDocument
                {
                    InnerXml = File.ReadAllText(sFile, Encoding.Unicode).Replace("\0", "")
                };

                // Replay runs on its own thread because it sleeps through the recorded timing;
                // progress events therefore arrive off the UI thread.
                Thread oReadThread = new Thread(Run);
                oReadThread.Start();

            }
            catch (Exception oEx)
            {
                ErrorClass.GetInstance.Write(oEx);
            }
        }

        /// <summary>
        /// Max count simulation
        /// </summary>
        private static int m_nCount = 0;

        /// <summary>
        /// First Record (XML)
        /// </summary>
        private static XmlDocument m_oXml;

        /// <summary>
        /// Run record
        /// </summary>
        private void Run()
        {
            XmlNodeList oList = m_oXml.DocumentElement.ChildNodes;

            int nCount = oList.Count;
            // An empty record returns before the simulation starts, so IsInRecord stays false and
            // no progress event fires.
            if (nCount <= 0) return;

            IsInRecord = true;

            TcpClient oTcpClient = CommunicationController.Instance.GetTcpClient;
            oTcpClient.SimulationStart();

            // Short pause after switching to simulation, before the data tree is cleared and the
            // first message is sent.
            Thread.Sleep(500);

            DataManager.Instance.ClearRoot();

            // Every Record element must carry a Date in this exact format or ParseExact throws on
            // the replay thread, which has no catch.
            DateTime oStartDt = DateTime.ParseExact(oList[0].Attributes["Date"].Value, "yyyy-MM-dd'T'HH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
            DateTime oEndDt = DateTime.ParseExact(oList[nCount - 1].Attributes["Date"].Value, "yyyy-MM-dd'T'HH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
            DateTime oLastDt = oStartDt;

            OnProgressInit(oEndDt.Subtract(oStartDt));

            foreach (XmlNode oNode in oList)
            {
                DateTime oCurDt = DateTime.ParseExact(oNode.Attributes["Date"].Value, "yyyy-MM-dd'T'HH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
                double nDuration = oCurDt.Subtract(oLastDt).TotalMilliseconds;

                // Waits the real gap between consecutive messages before sending the next one, so
                // replay runs at recorded speed.
                SmoothProgressChange(oStartDt, oEndDt, oLastDt, (int)nDuration);

                oLastDt = oCurDt;
                oTcpClient.SimulationSend(MessageFactory.Build(oNode.InnerXml));
            }

            // Reports exactly 100 at the end because the stepping loop stops short of the final
            // instant.
            OnProgress(100, oEndDt.Subtract(oStartDt));

            DataManager.Instance.ClearRoot();
            oTcpClient.SimulationStop();
            IsInRecord = false;
            DataManager.UpdateLayout();
        }

        /// <summary>
        /// Smooth progress change
        /// </summary>
        /// <param name="oStartDt"></param>
        /// <param name="oEndDt"></param>
        /// <param name="oNowDt"></param>
        /// <param name="nDuration"></param>
        private void SmoothProgressChange(DateTime oStartDt, DateTime oEndDt, DateTime oNowDt, int nDuration)
        {
            double nTotalDurationMs = oEndDt.Subtract(oStartDt).TotalMilliseconds;
            // Steps in 100 ms slices; a gap of 250 ms gives steps at 0, 100 and 200, so about 300
            // ms of sleep. Gaps under 1 ms give no step and no delay.
            for (int i = 0; i < nDuration; i += 100)
            {
                TimeSpan oDuration = oNowDt.AddMilliseconds(i).Subtract(oStartDt);
                // Percent of the whole span: 3 s into a 12 s record gives 25. If first and last
                // dates match, the total is zero, but then every gap is zero and this line is
                // never reached.
                OnProgress((oDuration.TotalMilliseconds / nTotalDurationMs) * 100, oDuration);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Add message
        /// </summary>
        /// <param name="message"></param>
        public static void Add(IMessage message)
        {
            Type oType = message.GetType();
            string sXml = message.CommandXml;

            // A message is stored only when its XML differs from the last one of the same type, so
            // unchanged repeats are dropped. The map is cleared by SaveRecord under the same lock.
            lock (m_cRecords)
            {
                if(m_cListRecord.TryGetValue(oType, out string sStoredXml))
                {
                    if (sStoredXml.Equals(sXml, StringComparison.Ordinal)) return;
                    m_cListRecord[oType] = sXml;
                }
                else
                {
                    m_cListRecord.Add(oType, sXml);
                }

                // Caps the buffer near 10001 items: once the count passes 10000, the oldest item
                // is dropped for each new one.
                if (m_nCount > 10000) m_cRecords.RemoveFirst();
                else m_nCount++;

                m_cRecords.AddLast(new RecordItem(sXml));
            }
        }

        /// <summary>
        /// Save all record
        /// </summary>
        public static void SaveRecord()
        {
            // Written relative to the current directory, with a second-resolution timestamp in the
            // name.
            SaveRecord($"Record{DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}.dsmz");  
        }

        /// <summary>
        /// Remove xml declaration
        /// </summary>
        /// <param name="sXmlInput">Values</param>
        /// <returns>Return value</returns>
        private static string RemoveXmlDeclaration(string sXmlInput)
        {
            // Parse the XML string
            XDocument oXDoc = XDocument.Parse(sXmlInput);

            // Remove the declaration (if it exists)
            oXDoc.Declaration = null;

            // Convert the modified XDocument back to a string
            return oXDoc.ToString(SaveOptions.DisableFormatting);
        }


        /// <summary>
        /// Save all record
        /// </summary>
        /// <param name="sFile"></param>
        public static void SaveRecord(string sFile)
        {
            XmlDocument oXmlDoc = new XmlDocument();
            XmlDeclaration xmldecl = oXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            oXmlDoc.InsertBefore(xmldecl, oXmlDoc.DocumentElement);

            XmlElement oRecords = oXmlDoc.CreateElement(string.Empty, "Records", string.Empty);
            oXmlDoc.AppendChild(oRecords);

            lock (m_cRecords)
            {
                foreach (RecordItem oItem in m_cRecords)
                {
                    XmlElement oRecord = oXmlDoc.CreateElement(string.Empty, "Record", string.Empty);
                    oRecord.SetAttribute("Date", oItem.m_oTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffffZ", CultureInfo.InvariantCulture));

                    oRecords.AppendChild(oRecord);
                    oRecord.InnerXml = RemoveXmlDeclaration(oItem.m_sValue);
                }

                using FileStream oFileStream = new FileStream(sFile, FileMode.Create, FileAccess.Write, FileShare.None);
                ZipOutputStream zipOutputStream = new ZipOutputStream(oFileStream);
                zipOutputStream.SetLevel(9);

                // Add XML log
                ZipEntry oEntry = new ZipEntry("Record.xml");
                zipOutputStream.PutNextEntry(oEntry);

                // Tabs and line breaks are removed and runs of spaces collapsed; this also changes
                // any such whitespace inside text values.
                string sContent = oXmlDoc.InnerXml.Trim().Replace("\t", "").Replace("\r", "").Replace("\n", "");

                // Remove double space
                string sContentAfter = sContent;
                do
                {
                    sContent = sContentAfter;
                    sContentAfter = sContent.Replace("  ", " ");
                } while (sContent != sContentAfter);


                // Each char is copied as its two raw UTF-16 bytes, which is why the loader reads
                // the text as UTF-16.
                byte[] oContent = new byte[sContent.Length * 2];
                Buffer.BlockCopy(sContent.ToCharArray(), 0, oContent, 0, oContent.Length);
                zipOutputStream.Write(oContent, 0, oContent.Length);

                // Add Log log
                oEntry = new ZipEntry("Monitor.log");
                zipOutputStream.PutNextEntry(oEntry);

                // The log is finished before being read and restarted afterwards, so each saved
                // archive carries only the log since the last save.
                string sLogFilePath = ErrorClass.GetInstance.Finish();
                oContent = File.ReadAllBytes(sLogFilePath);
                ErrorClass.GetInstance.Init();
                zipOutputStream.Write(oContent, 0, oContent.Length);

                // close zip file
                zipOutputStream.Finish();
                zipOutputStream.Close();

                // Clearing the type map lets the next message of every type be recorded again
                // after a save.
                m_cRecords.Clear();
                m_cListRecord.Clear();
                m_nCount = 0;
            }
        }
        #endregion
    }
}
