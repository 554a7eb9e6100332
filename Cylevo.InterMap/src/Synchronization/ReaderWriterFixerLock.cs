/*
 * Guards an object with per-thread fix counts in _fixers and a reentrant writer in _writer and
 * _writeCount. All of this state is read and changed only under the _sync monitor. Lock methods
 * wait on the monitor until their condition holds, and each unlock calls PulseAll so every waiter
 * rechecks. An unlock must come from the thread that locked; otherwise
 * SynchronizationLockException is thrown.
 */
using System.Collections.Generic;
using System.Threading;

namespace Cylevo.Synchronization
{
    /// <summary>
    /// Блокировка состояния объекта: "фиксация" (LockFix) запрещает другим потокам изменять
    /// объект, пока он используется, запись (LockWrite) исключает фиксацию и запись из других
    /// потоков. Поток может повторно захватывать блокировки и изменять объект, который сам
    /// зафиксировал.
    /// </summary>
    public class ReaderWriterFixerLock
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Thread, int> _fixers = new Dictionary<Thread, int>();
        private Thread _writer;
        private int _writeCount;

        public void LockFix()
        {
            Thread current = Thread.CurrentThread;
            lock (_sync)
            {
                // Only a writer on another thread blocks a fix; a thread may fix what it is itself
                // writing.
                while (_writer != null && _writer != current)
                    Monitor.Wait(_sync);
                int count;
                // An absent thread yields a count of 0, so its first fix stores 1.
                _fixers.TryGetValue(current, out count);
                _fixers[current] = count + 1;
            }
        }

        public void UnlockFix()
        {
            Thread current = Thread.CurrentThread;
            lock (_sync)
            {
                int count;
                if (!_fixers.TryGetValue(current, out count))
                    throw new SynchronizationLockException();
                // Removing the entry when its count reaches zero keeps the keys exactly the
                // threads that hold fixes, which _IsFixedByOtherThread relies on.
                if (count == 1)
                    _fixers.Remove(current);
                else
                    _fixers[current] = count - 1;
                Monitor.PulseAll(_sync);
            }
        }

        public void LockWrite()
        {
            Thread current = Thread.CurrentThread;
            lock (_sync)
            {
                // A thread's own fixes don't block its write; a fix by any other thread does.
                while ((_writer != null && _writer != current) || _IsFixedByOtherThread(current))
                    Monitor.Wait(_sync);
                _writer = current;
                _writeCount++;
            }
        }

        public void UnlockWrite()
        {
            lock (_sync)
            {
                if (_writer != Thread.CurrentThread)
                    throw new SynchronizationLockException();
                // Nested writes release the writer only when the last one ends.
                if (--_writeCount == 0)
                    _writer = null;
                Monitor.PulseAll(_sync);
            }
        }

        private bool _IsFixedByOtherThread(Thread current)
        {
            // Any key other than the current thread means another thread holds a fix.
            foreach (Thread fixer in _fixers.Keys)
            {
                if (fixer != current)
                    return true;
            }
            return false;
        }
    }
}
