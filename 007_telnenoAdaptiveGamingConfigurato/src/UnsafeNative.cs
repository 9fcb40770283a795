using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;

namespace telneno.AdaptiveGamingConfigurator
{
	internal static class UnsafeNative
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public const int WM_COPYDATA = 0x004A;
        //https://www.codeproject.com/Articles/5264831/How-to-Send-Strings-Between-Processes-Using-Csharp
        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// This struct is used to pass the string data.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData; //is a user defined data type - Unused in this scenario
            public int cbData; //length of sData + 1 for the null terminator
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData; //Should be set to a wide character string
        }

        public static String GetMessage(int nMessage, IntPtr oLParam)
        {
            switch (nMessage)
            {
                case WM_COPYDATA:
                    try
                    {
                        // WM_COPYDATA data is only valid while the message is being handled, so
                        // the string is copied before returning.
                        var cs = Marshal.PtrToStructure<COPYDATASTRUCT>(oLParam);
                        return new String(cs.lpData.AsSpan());
                    }
                    catch
                    {
                        // A marshalling failure returns null, the same as an unhandled message, so
                        // callers treat null as no message.
                        return null;
                    }
                default:
                    // no other messages are handled here.
                    return null;
            }
        }

        public static void SendMessage(IntPtr oHwnd, string sMessage)
        {
            // These UTF-16 bytes only size cbData; the text itself goes through lpData. For
            // example, "ab" gives 4 bytes, so cbData is 5.
            byte[] sarr = Encoding.Unicode.GetBytes(sMessage);

            //Filling the COPYDATASTRUCT to pass the string
            COPYDATASTRUCT cds;
            cds.dwData = IntPtr.Zero;
            cds.lpData = sMessage;
            cds.cbData = sarr.Length + 1;

            // This blocks until the target window has processed the message.
            var r = SendMessage(oHwnd, WM_COPYDATA, IntPtr.Zero, ref cds);

            if (r != 0)
            {
                var e = Marshal.GetLastWin32Error();
                throw new Win32Exception(e);
            }
        }
    }
}
