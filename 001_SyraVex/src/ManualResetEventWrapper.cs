using System.Threading;

namespace SyraVex
{
    /// <summary>
    /// A ManualResetEvent that is set only by the last of the Set calls that SetCounter asks for,
    /// so one WaitOne waits for several workers.
    /// </summary>
    public class ManualResetEventWrapper
    {
        private readonly ManualResetEvent resetEvent;
        private int counter = 1;

        public ManualResetEventWrapper(bool initialState)
        {
            resetEvent = new ManualResetEvent(initialState);
        }

        /// <summary>
        /// Number of Set calls that release WaitOne; call it before the workers start.
        /// </summary>
        public void SetCounter(int count)
        {
            counter = count;
            resetEvent.Reset();
        }

        public void Set()
        {
            if (Interlocked.Decrement(ref counter) <= 0)
                resetEvent.Set();
        }

        /// <summary>
        /// True when every Set came before the timeout.
        /// </summary>
        public bool WaitOne(int millisecondsTimeout)
        {
            return resetEvent.WaitOne(millisecondsTimeout);
        }
    }
}
