using System.Net;
using System.Net.Sockets;

namespace telneno;

/// <summary>
/// TCP client with a background receive thread: every chunk read is handed to OnReceiveData, and a
/// connection that fails while open (not closed by Disconnect) is reported to OnConnectionFailure.
/// Connect throws when the peer cannot be reached.
/// </summary>
public abstract class SocketTcpClient {

    private readonly int m_nBufferSize;
    private Socket m_oSocket;

    protected SocketTcpClient(int nBufferSize) {
        m_nBufferSize = nBufferSize;
    }

    public bool Connected {
        get { return m_oSocket != null && m_oSocket.Connected; }
    }

    public virtual void Connect(IPAddress oAddress, int nPort) {
        Socket oSocket = new Socket(oAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        try {
            oSocket.Connect(oAddress, nPort);
        } catch {
            oSocket.Close();
            throw;
        }

        m_oSocket = oSocket;
        // A background thread, so an open connection never keeps the process alive.
        new Thread(() => Receive(oSocket)) { IsBackground = true, Name = "SocketTcpClient.Receive" }.Start();
    }

    /// <summary>
    /// Throws SocketException when not connected.
    /// </summary>
    public int Send(byte[] aData, int nOffset, int nSize) {
        Socket oSocket = m_oSocket ?? throw new SocketException((int)SocketError.NotConnected);
        return oSocket.Send(aData, nOffset, nSize, SocketFlags.None);
    }

    public void Disconnect() {
        Socket oSocket = Interlocked.Exchange(ref m_oSocket, null);
        if (oSocket != null) {
            try { oSocket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            oSocket.Close();
        }
    }

    protected abstract void OnReceiveData(byte[] aRecvData, int nRecvSize);

    protected virtual void OnConnectionFailure(SocketError eError) { }

    protected virtual void OnConnectionFailure(SocketError eError, string sError) {
        OnConnectionFailure(eError);
    }

    private void Receive(Socket oSocket) {
        byte[] aBuffer = new byte[m_nBufferSize];
        try {
            int nRead;
            while ((nRead = oSocket.Receive(aBuffer)) > 0) {
                OnReceiveData(aBuffer, nRead);
            }
            if (m_oSocket == oSocket) { OnConnectionFailure(SocketError.ConnectionReset, "The connection was closed by the remote host"); }
        } catch (SocketException e) {
            if (m_oSocket == oSocket) { OnConnectionFailure(e.SocketErrorCode, e.Message); }
        } catch (ObjectDisposedException) { }
    }
}
