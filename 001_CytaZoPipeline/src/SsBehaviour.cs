/*
 * Gives plain classes an engine-style lifecycle: a host calls Awake, Start, Update, FixedUpdate,
 * LateUpdate and Destroy, and each one forwards to an overridable hook. _enabled holds the
 * requested state, and _internalEnable records whether OnEnable has run without a later OnDisable;
 * Start and the per-frame hooks run only while _internalEnable is true. Awake should come first,
 * because an object starts with _internalEnable false and only Awake or a change of Enabled turns
 * it on.
 */
namespace CytaZo.Pipeline
{
    public abstract class SsBehaviour
    {
        private bool _enabled = true;
        private bool _internalEnable;
        private bool _startCalled;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Assigning the same value fires nothing. A change goes straight to
                // SetInternalEnable, which fires OnEnable or OnDisable only if the state differs,
                // even before Awake.
                if (_enabled == value) return;
                _enabled = value;
                SetInternalEnable(_enabled);
            }
        }

        public void Awake()
        {
            OnAwake();

            if (Enabled != _internalEnable)
                SetInternalEnable(_enabled); // Call OnEnable or OnDisable (first opportunity)
        }

        private void SetInternalEnable(bool value)
        {
            if (_internalEnable == value) return;
            _internalEnable = value;
            if (_internalEnable)
                OnEnable();
            else
                OnDisable();
        }

        protected virtual void OnAwake()
        {
        }

        public void Start()
        {
            // OnStart runs at most once; a Start call made while disabled leaves it for a later
            // Start call.
            if (_startCalled == false && _internalEnable)
            {
                _startCalled = true;
                OnStart();
            }
        }

        protected virtual void OnStart()
        {
        }

        public void Update()
        {
            if (_internalEnable)
                OnUpdate();
        }

        protected virtual void OnUpdate()
        {
        }

        public void FixedUpdate()
        {
            if (_internalEnable)
                OnFixedUpdate();
        }

        protected virtual void OnFixedUpdate()
        {
        }

        public void LateUpdate()
        {
            if (_internalEnable)
                OnLateUpdate();
        }

        protected virtual void OnLateUpdate()
        {
        }

        // Destroyer

        public void Destroy()
        {
            // MonoBehaviour can be re-enable in OnDisable() if Destroy is called inside a MonoBehaviour
            // Force MonoBehaviour to stay disabled
            SetInternalEnable(false);
            // Assigned directly rather than through Enabled, so no hook fires again and Enabled
            // reports false.
            _enabled = _internalEnable;

            // Call OnDestroy hook
            OnDestroy();

            // Call AfterDestroy as a safety exit
            AfterDestroy();
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void AfterDestroy()
        {
        }

        // Lifecycle (dispatched by subclasses base on the engines lifecycle)

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }

}
