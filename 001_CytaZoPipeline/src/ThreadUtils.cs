/*
 * Runs actions on the thread pool or on a given SynchronizationContext, logging any exception
 * instead of letting it escape.
 */
using System;
using System.Threading.Tasks;

namespace CytaZo.Pipeline
{
    public static class ThreadUtils
    {
        public static void RunOnAnotherThread(Action action) =>
            Task.Run(() => RunSafely(action));

        public static void RunOnContext(Action action, System.Threading.SynchronizationContext context)
        {
            // When already on the target context, the action runs inline and synchronously without
            // RunSafely, so its exceptions reach the caller.
            if (System.Threading.SynchronizationContext.Current == context)
                action();
            else
                context.Post(_ => RunSafely(action), null);
        }

        public static void RunSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogError(e.ToString()); // not .NET Log
            }
        }
    }
}
