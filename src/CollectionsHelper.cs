using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObviRio
{
    public static class CollectionsHelper
    {
        /// <summary>
        /// Runs action for every item. With maxDegreeOfParallelism set, at most that many run at
        /// once; otherwise all start together. A limit of zero or less makes the SemaphoreSlim
        /// constructor throw.
        /// </summary>
        public static async Task ForEachAsyncConcurrent<T>(this IEnumerable<T> enumerable, Func<T, Task> action, int? maxDegreeOfParallelism = null)
        {
            if (maxDegreeOfParallelism.HasValue)
            {
                using (var semaphoreSlim = new SemaphoreSlim(
                                                maxDegreeOfParallelism.Value, maxDegreeOfParallelism.Value))
                {
                    var tasksWithThrottler = new List<Task>();

                    // Each pass waits for a free slot before starting the next item, so items
                    // start in enumeration order.
                    foreach (var item in enumerable)
                    {
                        // Increment the number of currently running tasks:
                        await semaphoreSlim.WaitAsync();

                        tasksWithThrottler.Add(Task.Run(async () =>
                        {
                            // Release sits in a finally so the slot is returned whether action
                            // succeeds or faults, and a fault still reaches the caller.
                            try
                            {
                                await action(item);
                            }
                            finally
                            {
                                // action is completed, so decrement the number of currently running tasks
                                semaphoreSlim.Release();
                            }
                        }));
                    }

                    // Wait for all of the provided tasks to complete
                    // We wait on the tasksWithThrottler since the specified enumerable may be its own enumerator,
                    // which means that it may not be thread safe and/or may only be enumerable once
                    await Task.WhenAll(tasksWithThrottler.ToArray());
                }
            }
            else
                await Task.WhenAll(enumerable.Select(item => action(item)));
        }
    }
}
