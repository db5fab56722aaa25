/*
 * Runs an asynchronous delegate to completion from synchronous code and returns its result or
 * rethrows its exception. The delegate starts on the default thread-pool scheduler, not the
 * caller's context. Unwrap makes the wait cover the inner task, not just its start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Velderen.LORVENIA.Common.Helpers
{
    internal class AsyncHelper
    {
        private static readonly TaskFactory _myTaskFactory = new
              TaskFactory(CancellationToken.None,
                          TaskCreationOptions.None,
                          TaskContinuationOptions.None,
                          System.Threading.Tasks.TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return _myTaskFactory.StartNew<Task<TResult>>(func).Unwrap<TResult>().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _myTaskFactory.StartNew<Task>(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
