/*
 * Async reader-writer lock built from one semaphore plus a reader count. Readers hold the
 * semaphore only long enough to bump the count, so they can run together but cannot start while a
 * writer holds it. The first reader creates a pending task, and the last reader to leave completes
 * it. A writer takes the semaphore, waits on that task so that no reader is active, and keeps the
 * semaphore until ReleaseWriteLock. Each Enter call must be matched by its Release.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren
{
    internal class AsyncReaderWriterLock
    {
        private readonly SemaphoreSlim _writeSemaphore = new(1);
        private readonly object _readersLock = new();
        
        private Task _readsTask = Task.CompletedTask;
        private TaskCompletionSource _readsCompletionSource;
        private int _readersCount;
        
        public async Task EnterReadLock(CancellationToken cancellation = default)
        {
            await _writeSemaphore.WaitAsync(cancellation);

            lock (_readersLock)
            {
                _readersCount += 1;
                
                // Only the change from zero to one reader creates a new pending task; later
                // readers share it.
                if (_readersCount == 1)
                {
                    _readsCompletionSource = new TaskCompletionSource();
                    _readsTask = _readsCompletionSource.Task;
                }
            }
            
            _writeSemaphore.Release();
        }

        public async Task EnterWriteLock(CancellationToken cancellation = default)
        {
            await _writeSemaphore.WaitAsync(cancellation);

            // With no active readers the writer already owns the lock and returns still holding
            // the semaphore.
            if (_readsTask.IsCompleted)
            {
                return;
            }

            if (cancellation == default)
            {
                await _readsTask;
            }
            else
            {
                // Cancellation abandons the wait and gives the write semaphore back, since the
                // caller does not get the lock.
                try
                {
                    await _readsTask.WaitAsync(cancellation);
                }
                catch (OperationCanceledException)
                {
                    _writeSemaphore.Release();
                    throw;
                }
            }
        }

        public void ReleaseReadLock()
        {
            TaskCompletionSource setterToComplete;
            
            lock (_readersLock)
            {
                _readersCount -= 1;
                
                if (_readersCount > 0)
                {
                    return;
                }
                
                // More releases than enters: the count is put back to zero and an
                // InvalidOperationException is thrown below.
                if (_readersCount < 0)
                {
                    _readersCount = 0;
                    setterToComplete = null;
                }
                else
                {
                    setterToComplete = _readsCompletionSource;
                }

                _readsCompletionSource = null;
            }

            if (setterToComplete is null)
            {
                throw new InvalidOperationException($"Количество вызовов {nameof(ReleaseReadLock)}() превысило количество {nameof(EnterReadLock)}()");
            }
            
            // Completed outside the lock, so a waiting writer's continuation that runs inline does
            // not execute while _readersLock is held.
            setterToComplete.SetResult();
        }

        public void ReleaseWriteLock()
        {
            _writeSemaphore.Release();
        }
    }
}
