/*
 * Builds the menu's UI Toolkit tree on the UIDocument and leads the user through analytics
 * consent, the EULA and early access before showing the main content. The menu state lives in a
 * static BehaviorSubject that every instance shares. State changes trigger DisplayMainContent, and
 * in the editor window resizes do as well; feature flag changes trigger a full rebuild. The
 * rebuilds run as coroutines guarded by busy flags: GenerateFullUi clears the root, calls
 * InitialiseUi, picks the first enabled state and then displays it. The onboarding windows raise
 * events that call AdvanceMenuState, which moves to the next enabled state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CytaZo.UI
{
    public class MainMenu : MonoBehaviour
    {
        [SerializeField]
        private StyleSheet _styleSheet;

        [SerializeField]
        private StyleSheet _iconsStyleSheet;

        /// <summary>
        /// Starts at ANALYTICS. As a BehaviorSubject it replays its current value to each new
        /// subscriber, so subscribing in OnEnable immediately schedules a display.
        /// </summary>
        private static readonly BehaviorSubject<MenuState> CurrentMenuState = new BehaviorSubject<MenuState>(MenuState.ANALYTICS);

        /// <summary>
        /// The onboarding sequence. SetInitialMenuState and AdvanceMenuState both scan it forward
        /// and skip any state that IsMenuStateEnabled rejects.
        /// </summary>
        private static readonly MenuState[] MenuStateOrder =
        {
            MenuState.ANALYTICS,
            MenuState.EULA,
            MenuState.EARLY_ACCESS,
            MenuState.MAIN
        };

        private UIDocument _document;
        private VisualElement _root;
        private SettingsPanel _settingsPanel;
        private VisualElement _mainContent;
        private ProfileContainer _profileContainer;
        private ScreenHeader _header;
        private VisualElement _windowContainer;
        private IDisposable _validateRefreshSubscription;

        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Raised after a full rebuild finishes, once the initial state has been displayed.
        /// </summary>
        public static event Action OnRefreshUI;

        /// <summary>
        /// Busy flags: while one is set, starting the same coroutine again exits at once instead of
        /// running alongside the first run.
        /// </summary>
        private bool _isInitialisingFullUi = false;

        private bool _isInitialisingUi = false;

        private bool _isInitialisingDisplayContent = false;

        public static void SetMenuState(MenuState state)
        {
            Debug.Log($"Setting MainMenu state to {state}");
            CurrentMenuState.OnNext(state);
        }

        public static MenuState GetCurrentMenuState()
        {
            return CurrentMenuState.Value;
        }

        private void OnValidate()
        {
            if (Application.isPlaying)
            {
                return;
            }

            Debug.Log("Regenerating UI On Validate");
            StartCoroutine(GenerateFullUi());
            // Disposing the old subscription keeps repeated validations from stacking handlers.
            // The new subscription also redisplays on window resize, and through TakeWhile with
            // Unity's overloaded null check it ends once this component is destroyed.
            _validateRefreshSubscription?.Dispose();

            // Unity's OnValidate is called before OnEnable (if re-enabling) and can cause errors due to UI elements being
            // Destroyed but still subscribed to MenuState changes. Subscribe here until we re-enable and re-subscribe.
            _validateRefreshSubscription = CurrentMenuState.CombineLatest(WindowSizeEmitter.CurrentWindowSize, (menuState, windowSize) => (menuState, windowSize))
                .TakeWhile(x => this != null)
                .Subscribe(
                    x =>
                    {
                        StartCoroutine(DisplayMainContent());
                    });
        }

        private void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            
            // Any change in the flag value rebuilds the whole tree, because InitialiseUi reads the
            // Internal flag to decide whether to add the model version label and the overlay.
            FeatureFlagsManager.Flags
                .DistinctUntilChanged()
                .Subscribe(_ =>
                {
                    Debug.Log("Regenerating UI as feature flags changed");
                    StartCoroutine(GenerateFullUi());
                }).AddTo(_subscriptions);

            CurrentMenuState
                .Subscribe(_ =>
                {
                    StartCoroutine(DisplayMainContent());
                }).AddTo(_subscriptions);

            // Each onboarding window passes in the state it was showing. OnDisable removes these
            // handlers again.
            AnalyticsConsent.OnAcknowledged += AdvanceMenuState;
            EarlyAccess.OnContinue += AdvanceMenuState;
            EulaWindow.OnContinue += AdvanceMenuState;
        }

        private void OnDisable()
        {
            AnalyticsConsent.OnAcknowledged -= AdvanceMenuState;
            EarlyAccess.OnContinue -= AdvanceMenuState;
            EulaWindow.OnContinue -= AdvanceMenuState;

            _subscriptions?.Dispose();

            // Rebuilds still pending are stopped and their busy flags cleared; OnEnable starts a
            // fresh rebuild through the replayed flag and state subscriptions.
            StopAllCoroutines();
            _isInitialisingFullUi = false;
            _isInitialisingUi = false;
            _isInitialisingDisplayContent = false;
        }

        private IEnumerator GenerateFullUi()
        {
            if (_isInitialisingFullUi)
            {
                yield break;
            }

            _isInitialisingFullUi = true;

            _document = GetComponent<UIDocument>();

            // Waits one frame before clearing the existing root.
            yield return null;
            _document.rootVisualElement.Clear();
            yield return InitialiseUi();
            // Runs after the tree exists so the state change can render. Whichever
            // DisplayMainContent starts first does the work, and any other exits on the busy flag.
            SetInitialMenuState();
            yield return DisplayMainContent();

            _isInitialisingFullUi = false;
            OnRefreshUI?.Invoke();
        }

        private IEnumerator InitialiseUi()
        {
            if (_isInitialisingUi)
            {
                yield break;
            }

            _isInitialisingUi = true;

            Debug.Log("Initialising UI");

            yield return null;

            _root = _document.rootVisualElement;
            _root.styleSheets.Add(_styleSheet);
            _root.styleSheets.Add(_iconsStyleSheet);

            // Children are added back to front. UI Toolkit draws later children on top, so the
            // window container sits above the settings panel and the internal overlay sits above
            // everything.
            VisualElement _background = ElementFactory.Create("background");
            _root.Add(_background);

            // Header
            _header = new ScreenHeader();
            _root.Add(_header);

            // Main Content
            _mainContent = ElementFactory.Create("flex-grow");
            _profileContainer = new ProfileContainer();
            _mainContent.Add(_profileContainer);
            // Starts hidden; DisplayMainContent shows it only in MAIN.
            _profileContainer.SetDisplay(false);
            _root.Add(_mainContent);

            // Footer
            ScreenFooter footer = new ScreenFooter();
            if (FeatureFlagsManager.Flags.Value.Internal)
            {
                var mlModelVersionLabel = ElementFactory.Create<Label>("version-label");
                mlModelVersionLabel.text = $"ML Model Library {MLModelManager.GetMLModelLibraryVersion()}";
                mlModelVersionLabel.style.alignSelf = Align.FlexStart;

                footer.Add(mlModelVersionLabel);
            }
            _root.Add(footer);

            // Settings
            _settingsPanel = new SettingsPanel(true, false);
            _root.Add(_settingsPanel);

            // Window Container
            _windowContainer = ElementFactory.Create("full-container", "position-absolute");
            // With picking ignored, clicks go through the container to the elements beneath
            // wherever no window covers them.
            _windowContainer.pickingMode = PickingMode.Ignore;
            _root.Add(_windowContainer);
            
            // Internal Build Overlay
            if (FeatureFlagsManager.Flags.Value.Internal)
            {
                InternalBuildOverlay internalBuildOverlay = new InternalBuildOverlay();
                _root.Add(internalBuildOverlay);
            }
            
            _isInitialisingUi = false;
        }

        private void SetInitialMenuState()
        {
            // Example: analytics acknowledged and EULA not acknowledged gives EULA. With both
            // acknowledged and early access off, the scan falls through to MAIN, which
            // IsMenuStateEnabled always allows.
            foreach (MenuState state in MenuStateOrder)
            {
                if (IsMenuStateEnabled(state))
                {
                    SetMenuState(state);
                    return;
                }
            }

            throw new InvalidOperationException("No valid initial menu state found.");
        }

        private IEnumerator DisplayMainContent()
        {
            // Prevent coroutine spam
            if (_isInitialisingDisplayContent || _windowContainer == null)
            {
                yield break;
            }

            _isInitialisingDisplayContent = true;
            yield return null;

            // Clearing first removes the previous onboarding window; MAIN adds no window.
            _windowContainer.Clear();
            bool displayMainContent = false;
            switch (CurrentMenuState.Value)
            {
                case MenuState.ANALYTICS:
                    _windowContainer.Add(new AnalyticsConsent(false));
                    break;
                case MenuState.EARLY_ACCESS:
                    _windowContainer.Add(new EarlyAccess(false));
                    break;
                case MenuState.EULA:
                    _windowContainer.Add(new EulaWindow(false));
                    break;
                case MenuState.MAIN:
                    displayMainContent = true;
                    break;
                default:
                    throw new ArgumentException($"Unexpected MenuState: {CurrentMenuState}");
            }

            // Header buttons and the profile container are visible only in MAIN.
            _header.SetButtonsVisiblity(displayMainContent);
            _profileContainer.SetDisplay(displayMainContent);

            _isInitialisingDisplayContent = false;
        }

        private void AdvanceMenuState(MenuState currentState)
        {
            // Example: from EULA (index 1) with early access disabled, the loop skips index 2 and
            // sets MAIN. Advancing from MAIN, the last entry, or from a state not in the array
            // throws.
            int currentIndex = Array.IndexOf(MenuStateOrder, currentState);

            if (currentIndex == -1 || currentIndex == MenuStateOrder.Length - 1)
            {
                throw new InvalidOperationException($"Cannot advance from {currentState}");
            }

            for (int nextIndex = currentIndex + 1; nextIndex < MenuStateOrder.Length; nextIndex++)
            {
                MenuState candidate = MenuStateOrder[nextIndex];
                if (IsMenuStateEnabled(candidate))
                {
                    SetMenuState(candidate);
                    return;
                }
            }

            throw new InvalidOperationException($"No valid next menu state from {currentState}");
        }

        private bool IsMenuStateEnabled(MenuState state)
        {
            switch (state)
            {
                // ANALYTICS and EULA stay enabled until their PlayerPrefs key holds 1, and MAIN
                // falls to the default case.
                case MenuState.ANALYTICS:
                    // Can we display analytics consent?
                    return PlayerPrefs.GetInt(PlayerPrefKeys.AcknowledgedAnalytics, 0) != 1;
                case MenuState.EULA:
                    // Can we display the EULA?
                    return PlayerPrefs.GetInt(PlayerPrefKeys.AcknowledgedEULA, 0) != 1;
                case MenuState.EARLY_ACCESS:
                    // Can we display Early Access?
                    return FeatureFlagsManager.Flags.Value.EarlyAccess;
                default:
                    return true;
            }
        }
    }
}
