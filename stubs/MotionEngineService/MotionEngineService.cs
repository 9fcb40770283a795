// STAND-IN for the Motion Engine service, which is not part of this repository. It listens on
// 127.0.0.1:61555 and speaks the frames of 009 CommandRequest (STX, fields separated by RS, an
// optional ENQ, ETX). It keeps the experience mode (service numbering: 0 coded video, 1 coded
// gaming, 2 adaptive audio, 3 adaptive gaming): REXPM is answered with it, WEXPM stores the mode it
// carries and is answered with it, and a change is sent to every client as an NEXPM notification.
// Usage: MotionEngineService.exe [initial mode]
using System.Net.Sockets;
using System.Text;

namespace Stubs.MotionEngine;

public class MotionEngineService : TcpStandIn {

    public const int PORT = 61555;
    private const byte STX = 0x02, ETX = 0x03, ENQ = 0x05, RS = 0x1E;

    public MotionEngineService(string sMode = "0") : base(PORT) {
        Mode = sMode;
        Listen();
    }

    public string Mode { get; private set; }

    public static void Main(string[] aArgs) {
        using (new MotionEngineService(aArgs.Length > 0 ? aArgs[0] : "0")) {
            Console.WriteLine("Motion Engine stand-in listening on 127.0.0.1:" + PORT);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    protected override void Serve(NetworkStream oStream) {
        var cFrame = new List<byte>();
        byte[] aBuffer = new byte[4096];
        int nRead;
        while ((nRead = oStream.Read(aBuffer, 0, aBuffer.Length)) > 0) {
            for (int i = 0; i < nRead; i++) {
                if (aBuffer[i] == STX) {
                    cFrame.Clear();
                } else if (aBuffer[i] == ETX) {
                    Handle(oStream, Encoding.ASCII.GetString(cFrame.Where(b => b != ENQ).ToArray()).Split((char)RS));
                    cFrame.Clear();
                } else {
                    cFrame.Add(aBuffer[i]);
                }
            }
        }
    }

    private void Handle(NetworkStream oStream, string[] aFields) {
        switch (aFields[0]) {
            case "REXPM":
                Send(oStream, "REXPM", Mode);
                break;
            case "WEXPM" when aFields.Length > 1:
                bool bChanged = Mode != aFields[1];
                Mode = aFields[1];
                Send(oStream, "WEXPM", Mode);
                if (bChanged) {
                    ForEachClient(o => Send(o, "NEXPM", Mode));
                }
                break;
        }
    }

    private static void Send(NetworkStream oStream, params string[] aFields) {
        byte[] aFrame = new[] { STX }.Concat(Encoding.ASCII.GetBytes(string.Join(((char)RS).ToString(), aFields))).Concat(new[] { ETX }).ToArray();
        try {
            lock (oStream) { oStream.Write(aFrame, 0, aFrame.Length); }
        } catch (IOException) { } catch (ObjectDisposedException) { }
    }
}
