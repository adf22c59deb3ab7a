using System;
using System.Threading.Tasks;

namespace Guardian.PCL.Helpers
{
    public static class AsyncHelpers
    {
        // Runs the task away from the caller's synchronization context, so that a UI thread waiting here can't deadlock
        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
