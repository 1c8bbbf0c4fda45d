/*
 * Lets one thread ask a worker to stop and lets the worker report progress. The cancel flag is
 * written and read under a shared lock, and progress objects go straight to any ProgressEvent
 * subscribers.
 */
using System;

namespace JALDATIX.Utils
{
    public class CancellationProgressToken
    {
        #region Private Member Variables

        private bool m_IsCancelRequested = false;
        private object m_Lock = new object();

        #endregion

        #region Public Events

        public event Action<object> ProgressEvent;

        #endregion

        #region Public Methods

        public void Cancellate()
        {
            lock (m_Lock)
            {
                // Nothing resets the flag, so once cancelled the token stays cancelled.
                m_IsCancelRequested = true;
            }
        }

        public bool IsCancelationRequested()
        {
            lock (m_Lock)
            {
                return m_IsCancelRequested;
            }
        }

        public void ProgressStep(object t)
        {
            if (this.ProgressEvent != null)
            {
                this.ProgressEvent(t);
            }
        }

        #endregion
    }
}
