namespace Leader.Robotic.Common
{
    /// <summary>
    /// A lock that one holder takes at a time; the IDisposable it gives frees it.
    /// </summary>
    public class BusyState
    {
        readonly SemaphoreSlim _lock = new(1, 1);

        /// <summary>
        /// Takes the lock if it is free; busy tells that another holder has it, and then nothing is
        /// taken and null is returned.
        /// </summary>
        public IDisposable Enter(out bool busy)
        {
            busy = !_lock.Wait(0);
            return busy ? null : new Releaser(_lock);
        }

        /// <summary>
        /// Waits until the lock is free and takes it.
        /// </summary>
        public async Task<IDisposable> EnterAsync()
        {
            await _lock.WaitAsync();
            return new Releaser(_lock);
        }

        sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
        {
            int _released;

            public void Dispose()
            {
                if (System.Threading.Interlocked.Exchange(ref _released, 1) == 0)
                    semaphore.Release();
            }
        }
    }

    /// <summary>
    /// A value that threads read and swap atomically.
    /// </summary>
    public class Interlocked<T>
    {
        readonly object _sync = new();
        T _value;

        public T Value
        {
            get { lock (_sync) return _value; }
            set { lock (_sync) _value = value; }
        }

        /// <summary>
        /// Stores value and returns the one it replaced.
        /// </summary>
        public T Exchange(T value)
        {
            lock (_sync)
            {
                var old = _value;
                _value = value;
                return old;
            }
        }

        public bool IsNotNull => Value != null;
    }
}
