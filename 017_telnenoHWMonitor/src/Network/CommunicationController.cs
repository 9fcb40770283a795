using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace telneno.HWMonitor
{
    /// <summary>
    /// The connection with the monitor service. Its address, port and service name come from the
    /// program's settings (ServerIpAddress, ServerPort, ServiceName). Once Init has connected, a
    /// background thread asks for the layout, then for the status every second, or every 100 ms
    /// while RealTimePeriodicStatusEnabled, and connects again when the connection was lost.
    /// </summary>
    public class CommunicationController
    {
        private const int STATUS_PERIOD_MS = 1000;
        private const int REAL_TIME_STATUS_PERIOD_MS = 100;

        private static readonly object g_oInstanceLock = new object();
        private static CommunicationController g_oInstance;

        private readonly ManualResetEvent m_oStopEvent = new ManualResetEvent(false);
        private Thread m_oStatusThread;

        private CommunicationController()
        {
            IpAddress = ConfigurationManager.AppSettings["ServerIpAddress"] ?? "127.0.0.1";
            Port = int.TryParse(ConfigurationManager.AppSettings["ServerPort"], out int nPort) ? nPort : 40001;
            ServiceName = ConfigurationManager.AppSettings["ServiceName"] ?? "TELNENO Monitor Service";
            GetDispatcher = new MessageDispatcher();
            GetTcpClient = new TcpClient(GetDispatcher, ServiceName);
        }

        public static CommunicationController Instance
        {
            get
            {
                lock (g_oInstanceLock)
                {
                    return g_oInstance ??= new CommunicationController();
                }
            }
        }

        public static bool RealTimePeriodicStatusEnabled { get; set; }

        public MessageDispatcher GetDispatcher { get; }

        public TcpClient GetTcpClient { get; }

        public string ServiceName { get; }

        public string IpAddress { get; }

        public int Port { get; }

        /// <summary>
        /// Connects and starts the periodic requests, whose first one, a period later, asks for the
        /// layout: the handlers registered after Init get it. Throws SocketException when the
        /// service cannot be reached.
        /// </summary>
        public void Init()
        {
            GetTcpClient.Connect(IPAddress.Parse(IpAddress), Port);
            if (m_oStatusThread == null)
            {
                m_oStatusThread = new Thread(RunPeriodicStatus) { IsBackground = true, Name = "HWMonitor status" };
                m_oStatusThread.Start();
            }
        }

        /// <summary>
        /// Stops the periodic status and closes the connection; Instance then makes a new controller.
        /// </summary>
        public static void Dispose()
        {
            CommunicationController oController;
            lock (g_oInstanceLock)
            {
                oController = g_oInstance;
                g_oInstance = null;
            }
            if (oController != null)
            {
                oController.m_oStopEvent.Set();
                oController.GetTcpClient.Disconnect();
            }
        }

        public void UpdateLayout(string sCommUnitId)
        {
            GetTcpClient.Send(MessageFactory.Request(MessageFactory.CommandType.GetLayout, sCommUnitId));
        }

        public void UpdateStatus(string sCommUnitId)
        {
            GetTcpClient.Send(MessageFactory.Request(MessageFactory.CommandType.GetStatus, sCommUnitId));
        }

        public void UpdateEnumerate(string sCommUnitId)
        {
            GetTcpClient.Send(MessageFactory.Request(MessageFactory.CommandType.Enumerate, sCommUnitId));
        }

        private void RunPeriodicStatus()
        {
            bool bLayoutRequested = false;
            while (!m_oStopEvent.WaitOne(RealTimePeriodicStatusEnabled ? REAL_TIME_STATUS_PERIOD_MS : STATUS_PERIOD_MS))
            {
                if (GetTcpClient.Connected)
                {
                    if (bLayoutRequested)
                        UpdateStatus("");
                    else
                        UpdateLayout("");
                    bLayoutRequested = true;
                    continue;
                }

                try
                {
                    GetTcpClient.Connect(IPAddress.Parse(IpAddress), Port);
                    GetDispatcher.Dispatch(GetErrorMessage.Create(GetErrorMessage.StatusType.CONNECTION_RESTORED, string.Format("The connection with {0} is back.", ServiceName)));
                    UpdateLayout("");
                }
                catch (SocketException) { }
            }
        }
    }
}
