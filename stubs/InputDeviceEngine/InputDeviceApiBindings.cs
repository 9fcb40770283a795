// STAND-IN for the input-device engine's API bindings (the native layer is not in this repository).
// The devices, input events and VU-meter readings come from the calls that a test or a run makes
// (ConnectDevice, DisconnectDevice, SendEvents, SendVuMeter); each is delivered through the
// delegates given to Initialize at the next PollEvents, on the polling thread, the input events as
// a native array of InputDeviceEventManaged. Readings are delivered only while the VU meter runs.
using System.Runtime.InteropServices;
using telneno.InputDeviceInfo;
using telneno.InputDeviceSettings;

namespace telneno
{
    public sealed class InputDeviceApiBindings : IDisposable
    {
        private static readonly object g_oLock = new object();
        private static readonly Dictionary<int, InputDeviceIdentificationManaged> g_cConnected = new Dictionary<int, InputDeviceIdentificationManaged>();
        private static readonly Queue<Action<InputDeviceApiBindings>> g_cPending = new Queue<Action<InputDeviceApiBindings>>();

        private DelegateInputDeviceAdded m_fAdded;
        private DelegateInputDeviceRemoved m_fRemoved;
        private DelegateInputDeviceEvent m_fEvent;
        private DelegateVuMeterCallback m_fVuMeter;
        private bool m_bStarted;
        private bool m_bVuMeterStarted;

        /// <summary>The settings most recently given to SetProfile.</summary>
        public static InputDeviceSettingsManaged? AppliedSettings { get; private set; }

        public static void ConnectDevice(InputDeviceIdentificationManaged oDevice)
        {
            lock (g_oLock)
            {
                g_cConnected[oDevice.m_nInstanceId] = oDevice;
                g_cPending.Enqueue(o => o.m_fAdded?.Invoke(oDevice.m_nInstanceId));
            }
        }

        public static void DisconnectDevice(int nInstanceId)
        {
            lock (g_oLock)
            {
                g_cConnected.Remove(nInstanceId);
                g_cPending.Enqueue(o => o.m_fRemoved?.Invoke(nInstanceId));
            }
        }

        public static void SendEvents(params InputDeviceEvent.InputDeviceEventManaged[] aEvents)
        {
            lock (g_oLock)
            {
                g_cPending.Enqueue(o => o.DeliverEvents(aEvents));
            }
        }

        public static void SendVuMeter(VuMeter.VuMeterCallbackDataManaged oReading)
        {
            lock (g_oLock)
            {
                g_cPending.Enqueue(o => { if (o.m_bVuMeterStarted) o.m_fVuMeter?.Invoke(oReading); });
            }
        }

        public void Initialize(DelegateInputDeviceAdded fAdded, DelegateInputDeviceRemoved fRemoved, DelegateInputDeviceEvent fEvent, DelegateVuMeterCallback fVuMeter)
        {
            m_fAdded = fAdded;
            m_fRemoved = fRemoved;
            m_fEvent = fEvent;
            m_fVuMeter = fVuMeter;
        }

        public void Start() => m_bStarted = true;

        public void Stop() => m_bStarted = false;

        public void PollEvents()
        {
            while (m_bStarted)
            {
                Action<InputDeviceApiBindings> fNext;
                lock (g_oLock)
                {
                    if (g_cPending.Count == 0) return;
                    fNext = g_cPending.Dequeue();
                }
                fNext(this);
            }
        }

        public bool OpenDevice(int nInstanceId)
        {
            lock (g_oLock)
            {
                return g_cConnected.ContainsKey(nInstanceId);
            }
        }

        public InputDeviceIdentificationManaged GetDeviceIdentification(int nInstanceId)
        {
            lock (g_oLock)
            {
                return g_cConnected.TryGetValue(nInstanceId, out InputDeviceIdentificationManaged oDevice) ? oDevice : new InputDeviceIdentificationManaged { m_nInstanceId = nInstanceId };
            }
        }

        /// <summary>
        /// Keys and mouse buttons are Windows virtual-key codes: 65 is "A", 112 "F1", 2 "Right Button".
        /// </summary>
        public string GetKeyName(int nControlId)
        {
            switch (nControlId)
            {
                case 1: return "Left Button";
                case 2: return "Right Button";
                case 4: return "Middle Button";
                case 5: return "X1 Button";
                case 6: return "X2 Button";
            }
            return Enum.IsDefined(typeof(ConsoleKey), nControlId) ? ((ConsoleKey)nControlId).ToString() : "Key " + nControlId;
        }

        public void StartVuMeter() => m_bVuMeterStarted = true;

        public void StopVuMeter() => m_bVuMeterStarted = false;

        public void SetProfile(InputDeviceSettingsManaged? oSettings) => AppliedSettings = oSettings;

        public void Terminate()
        {
            m_bStarted = false;
            m_bVuMeterStarted = false;
        }

        public void Dispose()
        {
            m_fAdded = null;
            m_fRemoved = null;
            m_fEvent = null;
            m_fVuMeter = null;
        }

        private void DeliverEvents(InputDeviceEvent.InputDeviceEventManaged[] aEvents)
        {
            int nSize = Marshal.SizeOf<InputDeviceEvent.InputDeviceEventManaged>();
            nint pArray = Marshal.AllocHGlobal(nSize * aEvents.Length);
            try
            {
                for (int i = 0; i < aEvents.Length; i++)
                {
                    Marshal.StructureToPtr(aEvents[i], pArray + i * nSize, false);
                }
                m_fEvent?.Invoke(pArray, aEvents.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(pArray);
            }
        }
    }
}
