/*
 * Passes exceptions to subscribers of a static event through one instance created when the class
 * is first used. SetException stores the exception and its critical flag as the latest values,
 * then raises ExceptionRaised synchronously with both wrapped in ExceptionEventArgs. With no
 * subscribers, only the stored values change.
 */
using System;

namespace telneno.HWMonitor
{
    public delegate void ExceptionRaisedEventHandler(ExceptionDispatcher sender, ExceptionEventArgs EventArgs);

    public class ExceptionDispatcher
    {
        public static event ExceptionRaisedEventHandler ExceptionRaised;

        private ExceptionDispatcher() {}

        private static readonly ExceptionDispatcher m_oInstance = new ExceptionDispatcher();

        public static ExceptionDispatcher Instance
        {
            get { return m_oInstance; }
        }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Reads true until SetException is first called.
        /// </summary>
        private bool m_bIsCritical = true;

        public bool IsCritical
        {
            get { return m_bIsCritical; }
        }

        public void SetException(Exception oException, bool bIsCritical)
        {
            Exception = oException;
            m_bIsCritical = bIsCritical;
            OnExceptionRaised(this, new ExceptionEventArgs(Exception, m_bIsCritical));
        }

        private static void OnExceptionRaised(ExceptionDispatcher sender, ExceptionEventArgs oEventArgs)
        {
            if (ExceptionRaised != null)
            {
                ExceptionRaised(sender, oEventArgs);
            }
        }
    }
}
