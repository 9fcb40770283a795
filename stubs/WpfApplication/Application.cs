// STAND-IN for the two parts of WPF that InputDeviceDB's BindingInput uses, for its net48 and net10.0
// builds (WPF exists only on Windows; the configurators build InputDeviceDB for net10.0-windows with the
// real one): the current application with its resources, and its dispatcher. There is no UI
// thread here: the dispatcher runs each action at once, one at a time.
namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
    }

    public class ResourceDictionary : Collections.Generic.Dictionary<object, object>
    {
        /// <summary>A missing key gives null, as in WPF.</summary>
        public new object this[object oKey]
        {
            get => TryGetValue(oKey, out object oValue) ? oValue : null;
            set => base[oKey] = value;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly object m_oLock = new object();

        public void Invoke(Action fAction)
        {
            lock (m_oLock)
            {
                fAction();
            }
        }
    }
}
