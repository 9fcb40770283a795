using System;
using System.Collections.Generic;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Receives the messages of the monitor service.
    /// </summary>
    public interface IDispatchable
    {
        void HandleMessage(IMessage message);
    }

    /// <summary>
    /// Hands each message to every registered handler, in the order they registered. A handler that
    /// throws is logged and does not keep the message from the others.
    /// </summary>
    public class MessageDispatcher
    {
        private readonly List<IDispatchable> m_cHandlers = new List<IDispatchable>();

        public void RegisterHandler(IDispatchable oHandler)
        {
            lock (m_cHandlers)
            {
                if (!m_cHandlers.Contains(oHandler))
                    m_cHandlers.Add(oHandler);
            }
        }

        public void UnregisterHandler(IDispatchable oHandler)
        {
            lock (m_cHandlers)
            {
                m_cHandlers.Remove(oHandler);
            }
        }

        public void Dispatch(IMessage oMessage)
        {
            if (oMessage == null)
                return;

            IDispatchable[] aHandlers;
            lock (m_cHandlers)
            {
                aHandlers = m_cHandlers.ToArray();
            }
            foreach (IDispatchable oHandler in aHandlers)
            {
                try
                {
                    oHandler.HandleMessage(oMessage);
                }
                catch (Exception oException)
                {
                    ErrorClass.GetInstance.Write(oException);
                }
            }
        }
    }
}
