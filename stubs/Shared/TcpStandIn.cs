// Part of the stand-ins of stubs/ (compiled into those that serve TCP: the monitor service and the
// Motion Engine service): a listener on 127.0.0.1 that serves each client on a thread of its own and
// keeps the connected clients, for notifications.
using System.Net;
using System.Net.Sockets;

namespace Stubs;

public abstract class TcpStandIn : IDisposable {

    private readonly TcpListener m_oListener;
    private readonly List<NetworkStream> m_cClients = new List<NetworkStream>();

    protected TcpStandIn(int nPort) {
        m_oListener = new TcpListener(IPAddress.Loopback, nPort);
        m_oListener.Start();
    }

    /// <summary>Starts taking clients; the subclass calls it once it is set up.</summary>
    protected void Listen() {
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public virtual void Dispose() {
        m_oListener.Stop();
        lock (m_cClients) { m_cClients.ForEach(o => o.Close()); }
    }

    /// <summary>Runs fAction on every connected client.</summary>
    protected void ForEachClient(Action<NetworkStream> fAction) {
        lock (m_cClients) { m_cClients.ToList().ForEach(fAction); }
    }

    /// <summary>Reads and answers the client until it goes; a broken or closed stream ends it.</summary>
    protected abstract void Serve(NetworkStream oStream);

    private void Accept() {
        try {
            while (true) {
                TcpClient oClient = m_oListener.AcceptTcpClient();
                new Thread(() => Run(oClient.GetStream())) { IsBackground = true }.Start();
            }
        } catch (SocketException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
    }

    private void Run(NetworkStream oStream) {
        lock (m_cClients) { m_cClients.Add(oStream); }
        try {
            Serve(oStream);
        } catch (IOException) { } catch (ObjectDisposedException) { } finally {
            lock (m_cClients) { m_cClients.Remove(oStream); }
            oStream.Close();
        }
    }
}
