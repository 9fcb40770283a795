/*
 * Wraps a native 64-bit motion service library behind IMotionServiceWrapper, turning its C-style
 * calls into dictionaries, booleans and enum codes. Initialize must run first: it loads the
 * library from the common application data folder and records success in m_bLibraryLoaded. Every
 * other method checks that flag and returns an empty or neutral result (empty dictionary, false,
 * UNKNOWN_ERROR) when loading failed. Exceptions from native calls are logged through ErrorClass
 * and turned into that same neutral result. Tests run as start/stop pairs, and the finalizer calls
 * EndTestDevice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using telneno.HWMonitor;

namespace DevicePanelUI.External
{
    public class MotionServiceWrapper64 : IMotionServiceWrapper
    {
        /// <summary>
        /// Relative to the common application data folder; Initialize builds the full path from it.
        /// </summary>
        const string MOTION_SERVICE_PATH = @"TELNENO\MotionService\telveroService64.dll";

        #region Native Functions
        /// <summary>
        /// Used only by Initialize, to load the service library from its full path.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetAvailableDevices(StringBuilder oName, int nNameSize, [MarshalAs(UnmanagedType.LPArray)] int[] aType, int nTypeSize);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool ResetDevice(StringBuilder oDeviceName);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int StartDeviceTest(StringBuilder oDeviceName, [MarshalAs(UnmanagedType.I1)] bool bResetDevice);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void StopDeviceTest();

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int StartLocationTest(StringBuilder sDeviceName, int nActuatorTotalCount, int nActuatorLocation, bool bVibrate);

        [DllImport("telveroService64.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void StopLocationTest();
        #endregion Native Functions

        #region IMotionservice Functions
        /// <summary>
        /// Loading by full path first lets the later imports, which name only the bare file,
        /// resolve to the module already in the process.
        /// </summary>
        public bool Initialize()
        {
            string telveroServicePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MOTION_SERVICE_PATH);

            m_bLibraryLoaded = (LoadLibrary(telveroServicePath) != IntPtr.Zero);

            return m_bLibraryLoaded;
        }

        public IDictionary<string, EMotionDeviceType> GetAvailableDevices()
        {
            IDictionary<string, EMotionDeviceType> dictResult = new Dictionary<string, EMotionDeviceType>();

            if (m_bLibraryLoaded == true)
            {
                // Device names come back in one buffer of up to 4096 characters, separated by
                // '\n', with their type codes in a parallel array of at most 32 entries.
                StringBuilder sDevice = new StringBuilder(4096);
                int[] nType = new int[32];

                int nCount = GetAvailableDevices(sDevice, 4096, nType, nType.Length);
                string[] vDevices = sDevice.ToString().Split('\n');
                // The names are used only when the returned count equals the number of pieces, for
                // example "A\nB" with count 2 maps A to nType[0] and B to nType[1]. With no
                // devices, the empty string still splits into one piece, so a count of 0 also
                // yields an empty dictionary.
                if (nCount == vDevices.Length)
                {
                    for (int i = 0; i < nCount; i++)
                    {
                        dictResult.Add(vDevices[i], (EMotionDeviceType)nType[i]);
                    }
                }
            }
            return dictResult;
        }

        public bool DoDeviceReset(string sDeviceName)
        {
            if (m_bLibraryLoaded == true)
            {
                try
                {
                    // Returns false when the library is not loaded or the native call throws.
                    return ResetDevice((sDeviceName) == null ? null : new StringBuilder(sDeviceName));
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }
            return false;
        }

        public EMotionServiceTestErrorType TestDevice(string sDeviceName)
        {
            if (m_bLibraryLoaded == true)
            {
                try
                {
                    // The false argument asks the native test not to reset the device first.
                    int nResult = StartDeviceTest((sDeviceName) == null ? null : new StringBuilder(sDeviceName), false);
                    // Enum.TryParse accepts any numeric string, so a code outside the listed
                    // members comes back as an unnamed enum value, not UNKNOWN_ERROR.
                    if (Enum.TryParse(nResult.ToString(), out EMotionServiceTestErrorType eType) == true)
                    {
                        return eType;
                    }
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }
            return EMotionServiceTestErrorType.UNKNOWN_ERROR;
        }

        /// <summary>
        /// Returns true only when the library is loaded and StopDeviceTest returned without an
        /// exception.
        /// </summary>
        public bool EndTestDevice()
        {
            if (m_bLibraryLoaded == true)
            {
                try
                {
                    StopDeviceTest();
                    return true;
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// The actuator count, location and vibrate flag are passed to the native call unchanged.
        /// </summary>
        public EMotionServiceTestErrorType TestLocationDevice(string sDeviceName, int nActuatorTotalCount, int nActuatorLocation, bool bVibrate)
        {
            if (m_bLibraryLoaded == true)
            {
                try
                {
                    int nResult = StartLocationTest(new StringBuilder(sDeviceName), nActuatorTotalCount, nActuatorLocation, bVibrate);
                    if (Enum.TryParse(nResult.ToString(), out EMotionServiceTestErrorType eType) == true)
                    {
                        return eType;
                    }
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }
            return EMotionServiceTestErrorType.UNKNOWN_ERROR;
        }

        public void StopLocationDevice()
        {
            if (m_bLibraryLoaded == true)
            {
                try
                {
                    StopLocationTest();
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }
        }
        #endregion IMotionservice Functions

        /// <summary>
        /// Stops any running device test when the wrapper is collected, but only if the library was
        /// loaded.
        /// </summary>
        ~MotionServiceWrapper64()
        {
            EndTestDevice();
        }

        /// <summary>
        /// Set only by Initialize, and checked by every other method before any native call.
        /// </summary>
        private bool m_bLibraryLoaded = false;
    }
}
