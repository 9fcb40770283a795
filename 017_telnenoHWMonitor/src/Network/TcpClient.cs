using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace telneno.HWMonitor
{
    /// <summary>
    /// The connection with the monitor service: requests go out and messages come in, one XML
    /// message per CRLF-terminated line, and each message received goes to the dispatcher. During a
    /// replay (simulation) nothing is sent, the service's messages are ignored, and the replayed
    /// ones are dispatched instead. A connection that fails is reported as a lost-connection
    /// GetErrorMessage.
    /// </summary>
    public class TcpClient : SocketTcpClient
    {
        private const int BUFFER_SIZE = 65536;

        private readonly MessageDispatcher m_oDispatcher;
        private readonly string m_sServiceName;
        private readonly List<byte> m_cPendingLine = new List<byte>();
        private volatile bool m_bSimulation;

        public TcpClient(MessageDispatcher oDispatcher, string sServiceName) : base(BUFFER_SIZE)
        {
            m_oDispatcher = oDispatcher;
            m_sServiceName = sServiceName;
        }

        /// <summary>
        /// The computer that runs the service at this address, for messages: "this computer" for a
        /// loopback address, else its host name when it resolves.
        /// </summary>
        public static string GetComputerCommunication(string sIpAddress)
        {
            try
            {
                IPAddress oAddress = IPAddress.Parse(sIpAddress);
                return IPAddress.IsLoopback(oAddress) ? "this computer (" + sIpAddress + ")" : Dns.GetHostEntry(oAddress).HostName + " (" + sIpAddress + ")";
            }
            catch (Exception)
            {
                return sIpAddress;
            }
        }

        public override void Connect(IPAddress oAddress, int nPort)
        {
            lock (m_cPendingLine)
            {
                m_cPendingLine.Clear();
            }
            base.Connect(oAddress, nPort);
        }

        /// <summary>
        /// Sends one message; nothing is sent while disconnected or during a replay.
        /// </summary>
        public void Send(string sMessage)
        {
            if (m_bSimulation || !Connected)
                return;

            byte[] aLine = Encoding.UTF8.GetBytes(sMessage + "\r\n");
            try
            {
                Send(aLine, 0, aLine.Length);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        public void SimulationStart()
        {
            m_bSimulation = true;
        }

        public void SimulationSend(IMessage oMessage)
        {
            if (m_bSimulation)
                m_oDispatcher.Dispatch(oMessage);
        }

        public void SimulationStop()
        {
            m_bSimulation = false;
        }

        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            lock (m_cPendingLine)
            {
                for (int nIndex = 0; nIndex < nRecvSize; nIndex++)
                {
                    if (aRecvData[nIndex] != '\n')
                    {
                        m_cPendingLine.Add(aRecvData[nIndex]);
                        continue;
                    }

                    string sLine = Encoding.UTF8.GetString(m_cPendingLine.ToArray()).TrimEnd('\r');
                    m_cPendingLine.Clear();
                    if (!m_bSimulation && sLine.Length > 0)
                        m_oDispatcher.Dispatch(MessageFactory.Build(sLine));
                }
            }
        }

        protected override void OnConnectionFailure(SocketError eError, string sError)
        {
            Disconnect();
            m_oDispatcher.Dispatch(GetErrorMessage.Create(GetErrorMessage.StatusType.LOST_CONNECTION, string.Format("The connection with {0} was lost: {1}", m_sServiceName, sError)));
        }
    }
}
