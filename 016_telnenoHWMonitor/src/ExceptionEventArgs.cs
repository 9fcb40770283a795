/*
 * Holds an exception and whether it was marked critical, set once at construction, for
 * ExceptionRaised handlers to read.
 */
using System;

namespace telneno.HWMonitor
{
    public class ExceptionEventArgs : EventArgs
    {
        private readonly bool m_bIsCritical;

        private readonly Exception m_oException;

        public ExceptionEventArgs(Exception Exception, bool IsCritical)
        {
            m_oException = Exception;
            m_bIsCritical = IsCritical;
        }

        public Exception Exception
        {
            get { return m_oException; }
        }

        public bool IsCritical
        {
            get { return m_bIsCritical; }
        }
    }
}
