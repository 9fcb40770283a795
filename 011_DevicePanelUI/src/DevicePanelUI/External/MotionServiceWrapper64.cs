/*
 * Calls into a native motion service library through P/Invoke and turns its results into managed
 * types. Every public method first checks m_bLibraryLoaded. While that flag is false, the methods
 * return an empty dictionary, false or -1, or do nothing, and never touch the native code. The
 * finalizer stops any running device test under the same check.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace DevicePanelUI.External
{
    public class MotionServiceWrapper64 : IMotionServiceWrapper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetAvailableDevices(StringBuilder oName,
                                                      int nNameSize,
                                                      [MarshalAs(UnmanagedType.LPArray)] int[] aType,
                                                      int nTypeSize);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool ResetDevice(StringBuilder oDeviceName);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int StartDeviceTest(StringBuilder oDeviceName, [MarshalAs(UnmanagedType.I1)] bool bResetDevice);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void StopDeviceTest();

        private const string MOTION_SERVICE_PATH = "TELNENO\\MotionService\\telveroService64.dll";
        /// <summary>
        /// Gate for all native calls; the constructor leaves it false.
        /// </summary>
        private bool m_bLibraryLoaded = false;

        public MotionServiceWrapper64()
        {
            m_bLibraryLoaded = false;
        }

        ~MotionServiceWrapper64()
        {
            EndTestDevice();
        }

        public IDictionary<string, EMotionDeviceType> GetAvailableDevices()
        {
            IDictionary<string, EMotionDeviceType> cAvailableDevices = new Dictionary<string, EMotionDeviceType>();
            if(m_bLibraryLoaded)
            {
                const int MAX_DEVICE_COUNT = 32;
                const int MAX_BUFFER_SIZE = 4096;

                // The native side writes newline-separated device names into this buffer and one
                // type code per device into aTypes, with room for 32 entries.
                StringBuilder oDevices = new StringBuilder(MAX_BUFFER_SIZE);
                int[]         aTypes  = new int[MAX_DEVICE_COUNT];

                int nDevices = GetAvailableDevices(oDevices, MAX_BUFFER_SIZE, aTypes, MAX_DEVICE_COUNT);
                string[] aSplitDevices = oDevices.ToString().Split('\n');
                // Pairs are added only when the returned count matches the number of names. For
                // example, "A\nB" with a count of 2 yields two entries, while a trailing newline
                // adds an empty piece and leaves the result empty. A repeated name makes
                // Dictionary.Add throw.
                if(nDevices == aSplitDevices.Length)
                {
                    for(int i = 0;i < nDevices;++i)
                    {
                        // The i-th type code is cast to the enum as it stands.
                        cAvailableDevices.Add(aSplitDevices[i], (EMotionDeviceType)aTypes[i]);
                    }
                }
            }
            return cAvailableDevices;
        }

        public bool DoDeviceReset(string sDeviceName)
        {
            if(m_bLibraryLoaded)
            {
                // A null name is passed through as a null pointer rather than as an empty string.
                return sDeviceName != null
                            ? ResetDevice(new StringBuilder(sDeviceName))
                            : ResetDevice(null);
            }
            return false;
        }

        public int TestDevice(string sDeviceName)
        {
            if(m_bLibraryLoaded)
            {
                // Always starts the test without resetting the device; -1 is returned while the
                // library flag is off.
                return sDeviceName != null
                                ? StartDeviceTest(new StringBuilder(sDeviceName), false)
                                : StartDeviceTest(null, false);
            }
            return -1;
        }

        public void EndTestDevice()
        {
            if(m_bLibraryLoaded)
            {
                StopDeviceTest();
            }
        }
    }
}
