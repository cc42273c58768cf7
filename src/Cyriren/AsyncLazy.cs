/*
 * Lazily produces a value of T once, asynchronously, and caches it. A volatile flag gives a
 * lock-free fast path once the value exists. Until then a one-slot semaphore lets only one caller
 * run the factory, and callers that waited read the cached result. A failed or cancelled run
 * leaves the flag false, so the next GetValue runs the factory again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren
{
    public class AsyncLazy<T>
    {
        private volatile bool _isValueCreated;
        private T _value;
        private readonly Func<CancellationToken, Task<T>> _getValueDelegate;
        private readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// Pre-filled instance: the flag starts true and no semaphore or factory exists, so
        /// GetValue always takes the fast path and Reset returns at once.
        /// </summary>
        public AsyncLazy(T value)
        {
            _isValueCreated = true;
            _value = value;
        }

        public AsyncLazy(Func<CancellationToken, Task<T>> getValueDelegate)
        {
            _getValueDelegate = async cancellationToken => await getValueDelegate(cancellationToken);

            _semaphore = new SemaphoreSlim(1);
        }

        public AsyncLazy(Func<Task<T>> getValueDelegate)
        {
            _getValueDelegate = cancellationToken =>
            {
                if (cancellationToken == default)
                {
                    return getValueDelegate();
                }

                // With a real token, Task.Run observes it before scheduling, so an
                // already-cancelled token yields a cancelled task without invoking the delegate.
                return Task.Run(getValueDelegate, cancellationToken);
            };

            _semaphore = new SemaphoreSlim(1);
        }

        public bool IsValueCreated => _isValueCreated;

        public async Task<T> GetValue(CancellationToken cancellationToken = default)
        {
            if (_isValueCreated)
            {
                return _value;
            }

            // Cancellation here throws before the try block, so no Release runs for a slot that
            // was never taken.
            await _semaphore.WaitAsync(cancellationToken);

            try
            {
                // Second check: a caller that waited while another caller finished the load
                // returns that cached value instead of running the factory again.
                if (_isValueCreated)
                {
                    return _value;
                }

                _value = await _getValueDelegate(cancellationToken);
                // The flag is written after _value, so a reader that sees true through the
                // volatile read also sees the stored value.
                _isValueCreated = true;

                return _value;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public void Reset()
        {
            if (_getValueDelegate is null)
            {
                return;
            }

            // ResetAsync is not awaited, so Reset returns at once. The flag clears only when the
            // semaphore is free, which is after any load in progress.
            ResetAsync();
        }

        private async Task ResetAsync()
        {
            await _semaphore.WaitAsync();
            _isValueCreated = false;
            _semaphore.Release();
        }
    }
}
