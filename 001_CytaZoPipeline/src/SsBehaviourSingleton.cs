using System;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Lazily created singleton; the constructor also registers any instance made with new, so only
    /// one may exist at a time.
    /// </summary>
    public abstract class SsBehaviourSingleton<T> : SsBehaviour where T : SsBehaviourSingleton<T>, new()
    {
        private static readonly object Lock = new();

        private static T s_instance;

        protected static T Instance
        {
            get
            {
                // The unlocked read skips locking once the instance exists; the second check
                // inside the lock stops two threads from both creating one.
                if (s_instance == null) // The lock free-check (optimization to avoid unnecessary locking)
                    lock (Lock) // Lock all threads from concurrently running in this block
                    {
                        if (s_instance == null) // The check inside the lock
                            // ReSharper disable once JoinNullCheckWithUsage
                            s_instance = new T(); // Create the T instance
                    }

                return s_instance;
            }
        }

        protected SsBehaviourSingleton()
        {
            // Throws on a second construction, including a direct new T() after Instance was
            // already used.
            if (s_instance != null) throw new Exception("An instance of " + typeof(T).Name + " already exists!");
            s_instance = (T)this;
        }

        protected override void AfterDestroy()
        {
            // Clears the slot only if this object owns it, so a later Instance call builds a fresh
            // one.
            if (s_instance == this) s_instance = null;
        }
    }
}
