/*
 * Splits the byte stream from the socket client base class into framed messages and raises
 * NewRequestEvent once per complete frame. m_oCurrentMessage holds a partial frame across
 * OnReceiveData calls, so a frame split over chunks is assembled, and the loop lets one chunk
 * carry several frames. CommandType lists the five-letter command names that GetCommand parses by
 * name; each starts with the R, W, S or N key that GetCommandIndex looks for.
 */
using System;

namespace telneno.RmtCtrlComm
{
    public enum CommandType
    {
        WMOTL,
        WVIBL,
        WMUTE,
        WMOTI,
        WVIBI,
        WNAME,
        WDLAY,
        WTOLR,
        WSTOP,
        WMCSL,
        WMCSM,
        WMUPG,
        WCAPD,
        WEXPM,
        RPCNT,
        RFILM,
        RMOTL,
        RVIBL,
        RMUTE,
        RFLNB,
        RNAME,
        RDLAY,
        RTOLR,
        RMCSL,
        RMCSM,
        RMCAL,
        RCAPD,
        REXPM,
        SEXPM,
        NEXPM
    }

    public class TcpCommClient : SocketTcpClient
    {
        public delegate void FNewRequest(CommandRequest oCommandRequest);
        public event FNewRequest NewRequestEvent;

        private CommandRequest? m_oCurrentMessage = null;

        public TcpCommClient() : base(CommandRequest.MAX_BUFFER_SIZE) { }

        protected override void OnConnectionFailure(System.Net.Sockets.SocketError eError, string sError)
        {
            Console.WriteLine($"ConnectionFailure: {eError}:{sError}");
        }

        protected override void OnReceiveData(byte[] aRecvData, int nRecvSize)
        {
            int nPosition = 0;
            // Each ReceiveData call consumes at least one byte and stops just after an ETX. A
            // chunk holding two frames therefore takes two passes, each raising the event, and the
            // loop always ends.
            while (nPosition < nRecvSize)
            {
                if (m_oCurrentMessage == null)
                {
                    m_oCurrentMessage = new CommandRequest();
                }

                try
                {
                    // ReceiveData parses from index 0, so it is given the bytes not consumed yet.
                    byte[] aRemaining = new byte[nRecvSize - nPosition];
                    Buffer.BlockCopy(aRecvData, nPosition, aRemaining, 0, aRemaining.Length);
                    nPosition += m_oCurrentMessage.ReceiveData(aRemaining, aRemaining.Length);
                }
                catch
                {
                    // A parse exception drops the current message and the rest of this chunk.
                    m_oCurrentMessage = null;
                    break;
                }

                if (m_oCurrentMessage.IsComplete())
                {
                    // The current message is cleared once complete; an incomplete one is kept so
                    // the next chunk finishes it.
                    CommandRequest oCompleteMessage = m_oCurrentMessage;
                    m_oCurrentMessage = null;
                    NewRequestEvent?.Invoke(oCompleteMessage);
                }
            }
        }
    }
}
