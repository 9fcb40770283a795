using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Dev.Base;
using ICSharpCode.SharpZipLib.Zip;

namespace telneno.MUpdater.OnDemand
{
    /// <summary>
    /// Checks an appcast (RSS items whose enclosure carries the url and the version) for a version
    /// newer than the installed one, offers it, and on acceptance downloads the archive, extracts it
    /// and starts the setup found at ZipRelativeSetupPath.
    /// </summary>
    public class OnDemandUpdater
    {
        private readonly string m_sAppCastUrl;
        private readonly Version m_oInstalledVersion;
        private readonly string m_sAppName;
        private readonly bool m_bExitToInstall;
        private readonly OnDemandUIFactory m_oUIFactory;
        private readonly RegistryUpdaterEnabler m_oEnabler;

        /// <param name="bExitToInstall">Close the application once the setup is started</param>
        public OnDemandUpdater(string sAppCastUrl, string sInstalledVersion, string sAppName, bool bExitToInstall, OnDemandUIFactory oUIFactory, RegistryUpdaterEnabler oEnabler)
        {
            m_sAppCastUrl = sAppCastUrl;
            m_oInstalledVersion = new Version(sInstalledVersion);
            m_sAppName = sAppName;
            m_bExitToInstall = bExitToInstall;
            m_oUIFactory = oUIFactory;
            m_oEnabler = oEnabler;
        }

        /// <summary>
        /// Location of the setup inside the downloaded archive.
        /// </summary>
        public string ZipRelativeSetupPath { get; set; }

        /// <summary>
        /// Reads the appcast on a background thread and says nothing unless a newer version is
        /// there, which is then offered on the calling (UI) thread. A disabled updater, or an
        /// appcast that cannot be read, stays silent.
        /// </summary>
        public void CheckForUpdatesQuietly()
        {
            if (!m_oEnabler.IsEnabled)
            {
                return;
            }

            SynchronizationContext oContext = SynchronizationContext.Current ?? new SynchronizationContext();
            new Thread(() =>
            {
                try
                {
                    XmlDocument oAppCast = new XmlDocument();
                    using (WebClient oClient = new WebClient())
                    {
                        oAppCast.LoadXml(oClient.DownloadString(m_sAppCastUrl));
                    }

                    var oLatest = oAppCast.SelectNodes("//item/enclosure").Cast<XmlElement>()
                        .Select(oEnclosure => new { Url = oEnclosure.GetAttribute("url"), Version = new Version(oEnclosure.Attributes.Cast<XmlAttribute>().First(a => a.LocalName == "version").Value) })
                        .OrderByDescending(o => o.Version).FirstOrDefault();

                    if (oLatest != null && oLatest.Version > m_oInstalledVersion)
                    {
                        oContext.Post(o => Offer(oLatest.Url, oLatest.Version), null);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = m_sAppName + " update check" }.Start();
        }

        private void Offer(string sUrl, Version oVersion)
        {
            if (m_oUIFactory.ShowUpdateAvailable(m_oInstalledVersion.ToString(), oVersion.ToString()) != DialogResult.Yes)
            {
                return;
            }

            try
            {
                string sFolder = Path.Combine(Path.GetTempPath(), m_sAppName + " " + oVersion);
                string sArchive = sFolder + ".zip";
                using (WebClient oClient = new WebClient())
                {
                    oClient.DownloadFile(sUrl, sArchive);
                }
                new FastZip().ExtractZip(sArchive, sFolder, null);
                Process.Start(Path.Combine(sFolder, ZipRelativeSetupPath));
            }
            catch (Exception oException)
            {
                MError.Process(oException, "The {0} update could not be installed.", m_sAppName);
                return;
            }

            if (m_bExitToInstall)
            {
                Application.Exit();
            }
        }
    }
}
