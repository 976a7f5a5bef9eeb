/*
 * Keeps a monitor lock on a shared object while a wrapped enumerator is in use: the constructor
 * takes the lock, Dispose releases it, and the other members forward to the inner enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;


namespace PcapLib
{
    public class SafeEnumerator<T> : IEnumerator<T>, IDisposable
    {
        private readonly IEnumerator<T> _inner;
        private readonly object _lock;

        public SafeEnumerator(IEnumerator<T> inner, object @lock)
        {
            _inner = inner;
            _lock = @lock;
            Monitor.Enter(_lock); // Lock taken when enumeration starts
        }

        public T Current => _inner.Current;

        object IEnumerator.Current => Current;

        /// <summary>
        /// Monitor.Exit throws unless the thread that took the lock in the constructor calls it.
        /// </summary>
        public void Dispose()
        {
            Monitor.Exit(_lock); // Lock released when foreach exits
        }

        public bool MoveNext() => _inner.MoveNext();

        public void Reset() => _inner.Reset();
    }
}
