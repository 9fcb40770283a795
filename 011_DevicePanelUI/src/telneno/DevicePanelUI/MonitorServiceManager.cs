/*
 * Reads and writes one software parameter (field 6000) of a local service over TCP and caches it
 * as the default mode. Each command takes a lock, resets the reply event, connects, sends an XML
 * request ending in CR LF, waits up to one second, then disconnects. The base class passes
 * incoming bytes to OnReceiveData, which splits the stream on CR LF and keeps partial packets
 * across calls. It hands each complete packet to MessageFactory.Build and then to Process, which
 * updates the cached mode and signals the event so the waiting command can return. Both commands
 * report the cached value, so on a timeout or error they give the previous value.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace telneno.DevicePanelUI
{
    public class MonitorServiceManager : SocketTcpClient
    {
        private static readonly IPAddress IP_ADDRESS = IPAddress.Parse("127.0.0.1");
        private const int PORT = 40001;
        private const int DEFAULT_BUFFER_SIZE = 32768;

        /// <summary>
        /// Bytes of a packet not yet ended by CR LF. Null between packets.
        /// </summary>
        private byte[] m_aReceivedData = null;
        /// <summary>
        /// Serializes commands so only one request is in flight. A reply carries nothing to match
        /// it to its request other than this ordering.
        /// </summary>
        private readonly object m_oCommandLock = null;
        /// <summary>
        /// Manual-reset, so it must be Reset before each send, or a stale Set from an earlier reply
        /// would end the wait at once.
        /// </summary>
        private readonly ManualResetEvent m_oReplyReceivedEvent = null;

        /// <summary>
        /// Last mode taken from a reply; 0 until one arrives.
        /// </summary>
        private int m_nDefaultMode = 0;

        
        public MonitorServiceManager() : base(DEFAULT_BUFFER_SIZE)
        {
            m_oCommandLock = new object();
            m_oReplyReceivedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// With bRefresh false, the cached value is returned without any network traffic.
        /// </summary>
        public int GetDefaultMode(bool bRefresh = true)
        {
            if (bRefresh)
            {
                lock (m_oCommandLock)
                {
                    try
                    {
                        m_oReplyReceivedEvent.Reset();

                        // Connections are opened and closed at every command. 
                        // In this way we make sure the command is always send synchronously and the result 
                        // is received correctly.
                        // It is needed because sending and receiving XML doesn't know when the message ends
                        Connect(IP_ADDRESS, PORT);

                        if (Connected)
                        {
                            byte[] aMessage = Encoding.Default.GetBytes("<Request Cmd=\"GetSoftwareParameter\" FieldId=\"6000\" />");

                            // If no reply arrives within 1000 ms, execution continues and the
                            // older cached value is returned.
                            if (SendPacket(aMessage, aMessage.Length) > 0)
                                m_oReplyReceivedEvent.WaitOne(1000);
                        }
                    }
                    catch (Exception) { }
                    finally
                    {
                        // In finally, so the connection closes after a timeout or an exception as
                        // well.
                        Disconnect();
                    }
                }
            }

            return m_nDefaultMode;
        }

        public bool SetDefaultMode(int nMode)
        {
            lock (m_oCommandLock)
            {
                try
                {
                    m_oReplyReceivedEvent.Reset();

                    Connect(IP_ADDRESS, PORT);

                    if (Connected)
                    {
                        byte[] aMessage = Encoding.Default.GetBytes(string.Format("<Request Cmd=\"SetSoftwareParameter\" FieldId=\"6000\" Value=\"{0}\" />", nMode));

                        if (SendPacket(aMessage, aMessage.Length) > 0)
                            m_oReplyReceivedEvent.WaitOne(1000); 
                    }
                }
                catch (Exception) { }
                finally
                {
                    Disconnect();
                }
            }

            // A reply with Error 0 updates the cache before the event is set. If no reply comes,
            // this still returns true when the cache already held nMode.
            return m_nDefaultMode == nMode;
        }
        
        // The packet is terminated by a CrLf sequence
        public int SendPacket(byte[] aSource, int nSize)
        {
            // For example, a 10-byte message becomes a 12-byte buffer with CR at index 10 and LF
            // at index 11.
            int nNewSize = nSize + 2;
            byte[] aDestination = new byte[nNewSize];

            Buffer.BlockCopy(aSource, 0, aDestination, 0, nSize);
            aDestination[nNewSize - 2] = 0xD; // '\r'
            aDestination[nNewSize - 1] = 0xA; // '\n'

            int nBytesSent = 0;
            
            // Returns 0 when not connected, and callers then skip waiting.
            if (Connected)
                nBytesSent = Send(aDestination, 0, nNewSize);

            return nBytesSent;
        }

        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            int nTmpFirstPacket = 0;
            int nIndex = 0;

            try
            {
                // If the stored partial packet ended with CR, an LF at index 0 of this chunk
                // completes that packet.
                bool bFinExpected = m_aReceivedData != null && m_aReceivedData[m_aReceivedData.Length - 1] == 0xD;

                // Get packet by packet
                while (nIndex < nRecvSize)
                {
                    // Crlf found. Finish current packet
                    if (aRecvData[nIndex] == 0xD)
                        bFinExpected = true;
                    else if (bFinExpected && aRecvData[nIndex] == 0xA)
                    {
                        if (m_aReceivedData == null)
                        {
                            // The packet runs from nTmpFirstPacket through the LF inclusive, so CR
                            // LF stays in the bytes parsed. For example, chunk "<A/>\r\n<B/" (9
                            // bytes) has its LF at index 5, giving a 6-byte packet and
                            // nTmpFirstPacket = 6.
                            m_aReceivedData = new byte[nIndex - nTmpFirstPacket + 1];
                            Buffer.BlockCopy(aRecvData, nTmpFirstPacket, m_aReceivedData, 0, nIndex - nTmpFirstPacket + 1);
                        }
                        else // Get the remaining part of the packet
                        {
                            // Joins the stored bytes with this chunk's bytes up to and including
                            // the LF.
                            byte[] aTmpBuffer = new byte[m_aReceivedData.Length + (nIndex - nTmpFirstPacket) + 1];
                            Buffer.BlockCopy(m_aReceivedData, 0, aTmpBuffer, 0, m_aReceivedData.Length);
                            Buffer.BlockCopy(aRecvData, nTmpFirstPacket, aTmpBuffer, m_aReceivedData.Length,
                                             nIndex - nTmpFirstPacket + 1);
                            m_aReceivedData = new byte[aTmpBuffer.Length];
                            Buffer.BlockCopy(aTmpBuffer, 0, m_aReceivedData, 0, aTmpBuffer.Length);
                        }
                        
                        // Process received message
                        Process(MessageFactory.Build(m_aReceivedData));
                        
                        // Cleared so the next packet in the same chunk starts fresh.
                        m_aReceivedData = null;
                        bFinExpected = false;

                        // Jump Cr LF char
                        nTmpFirstPacket = nIndex + 1;
                    }
                    else
                        bFinExpected = false;   // Cr not followed by Lf

                    nIndex++;
                }

                // More data for current packet
                if (nTmpFirstPacket < nIndex)
                {
                    // A tail with no CR LF is kept for the next call; in the example above, bytes
                    // 6..8 ("<B/", 3 bytes) are stored.
                    if (m_aReceivedData == null)
                    {
                        m_aReceivedData = new byte[nIndex - nTmpFirstPacket];
                        Buffer.BlockCopy(aRecvData, nTmpFirstPacket, m_aReceivedData, 0, nIndex - nTmpFirstPacket);
                    }
                    else // Unfinished packet from previous session
                    {
                        byte[] aTmpBuffer = new byte[m_aReceivedData.Length + (nIndex - nTmpFirstPacket)];
                        Buffer.BlockCopy(m_aReceivedData, 0, aTmpBuffer, 0, m_aReceivedData.Length);
                        Buffer.BlockCopy(aRecvData, nTmpFirstPacket, aTmpBuffer, m_aReceivedData.Length, nIndex - nTmpFirstPacket);
                        m_aReceivedData = new byte[aTmpBuffer.Length];
                        Buffer.BlockCopy(aTmpBuffer, 0, m_aReceivedData, 0, aTmpBuffer.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The partial packet is dropped, so the next data starts a new packet.
                m_aReceivedData = null;
            }
        }

        protected override void OnConnectionFailure(SocketError eError)
        {
            if (Connected)
                Disconnect();
        }

        public override void Connect(IPAddress oAddress, int nPort)
        { 
            base.Connect(oAddress, nPort);
        }

        #region Process
        /// <summary>
        /// Null results from Build are ignored without signalling, so a waiting command runs to its
        /// timeout.
        /// </summary>
        private void Process(IMessage oMessage)
        {
            if (oMessage == null)
                return;

            // Command
            if (oMessage is GetSoftwareParameterReplyMessage)
            {
                // A missing or non-numeric Value gives 0.
                m_nDefaultMode = MessageFactory.GetXmlValue(oMessage.Command, "Reply/Field[@Id=6000]/@Value", 0);
                m_oReplyReceivedEvent.Set();
            }
            else if (oMessage is SetSoftwareParameterReplyMessage)
            {
                // Without an Error attribute the result is -1, so the cache stays unchanged. The
                // event is set either way, so SetDefaultMode stops waiting and compares.
                if (MessageFactory.GetXmlValue(oMessage.Command, "Reply/@Error", -1) == 0)
                    m_nDefaultMode = MessageFactory.GetXmlValue(oMessage.Command, "Reply/@Value", 0);

                m_oReplyReceivedEvent.Set();
            }
        }
        #endregion Process
    }
}   
