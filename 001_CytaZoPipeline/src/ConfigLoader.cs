/*
 * Holds one shared, observable copy of a JSON-backed settings object of type T. Instance is
 * created on first use from a concrete subclass found in T's assembly. Reading Parameters or
 * ParametersChanged loads the file on first access. Load and Save both push into a
 * BehaviorSubject, so subscribers get the current value at once and every later change.
 */
using System;
using R3;

namespace CytaZo.Pipeline
{
    public abstract class ConfigLoader<T>
    {
        // Manages the lifecycle of configuration data
        // 
        // Reads/writes data from/to disk, validates data, publishes config data

        private static ConfigLoader<T> s_lazyInstance;
        /// <summary>
        /// Each closed generic type such as ConfigLoader&lt;Foo&gt; has its own static field, so
        /// each gets its own instance.
        /// </summary>
        public static ConfigLoader<T> Instance => s_lazyInstance ??= CreateInstance();
        
        private readonly string _fileName = typeof(T).Name + ".json";
        private R3.BehaviorSubject<T> _parameters;
        public Observable<T> ParametersChanged
        {
            get
            {
                EnsureInitialized();
                return _parameters;
            }
        }

        public T Parameters
        {
            get
            {
                EnsureInitialized();
                return _parameters.Value;
            }
        }

        protected ConfigLoader()
        {
        }

        public void Load()
        {
            // If reading, parsing or Validate throws, nothing is emitted and _parameters stays
            // null, so the next property access tries the load again.
            var loadedParameters = JsonConfigLoader.Load<T>(_fileName, Validate);
            EmitParameters(loadedParameters);
        }

        public void Save(T parameters)
        {
            JsonConfigLoader.Save(parameters, _fileName, Validate);
            // Validation inside the save call throws before this line, so subscribers only see
            // values that passed Validate; a Save before any load also creates the subject.
            EmitParameters(parameters);
        }

        private void EmitParameters(T parameters)
        {
            if (_parameters == null)
            {
                Logger.Log("Initialising parameters");
                _parameters = new BehaviorSubject<T>(parameters);
            }
            else
            {
                Logger.Log("Updating parameters");
                _parameters.OnNext(parameters);
            }
        }

        private void EnsureInitialized()
        {
            if (_parameters != null) return;

            Logger.Log($"Initializing {typeof(T).Name}");
            Load();
        }

        private static ConfigLoader<T> CreateInstance()
        {
            var baseType = typeof(T);
            foreach (var type in baseType.Assembly.GetTypes())
            {
                // The first concrete subclass in the order GetTypes returns wins.
                if (!type.IsSubclassOf(typeof(ConfigLoader<T>)) || type.IsAbstract) continue;

                var obj = Activator.CreateInstance(type);
                return (ConfigLoader<T>)obj;
            }

            throw new InvalidOperationException($"No concrete ConfigLoader<{baseType.Name}> found.");
        }

        protected virtual void Validate(T instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance), $"{typeof(T).Name} cannot be null");
            }
        }
    }
}
