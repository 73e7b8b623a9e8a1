/*
 * Builds the main menu's UI Toolkit tree and leads the player through setup screens (analytics
 * consent, EULA, early access) before showing the main content. The menu state is held in a static
 * BehaviorSubject shared by every instance. Each state change re-runs DisplayMainContent, while a
 * feature-flag change rebuilds the whole tree through GenerateFullUi: create the elements, pick
 * the first enabled state, then show its content. Each rebuild coroutine guards itself with a busy
 * flag, so a request that arrives while one is running is dropped rather than queued. The setup
 * windows raise events that AdvanceMenuState answers by moving to the next enabled state.
 */
using R3;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class MainMenu : MonoBehaviour
    {
        /// <summary>
        /// Starts at ANALYTICS and hands its current value to each new subscriber, so the
        /// subscription made in OnEnable fires at once. That first run of DisplayMainContent exits
        /// early until InitialiseUi has created _windowContainer.
        /// </summary>
        static readonly BehaviorSubject<MenuState> CurrentMenuState = new BehaviorSubject<MenuState>(MenuState.ANALYTICS);
        /// <summary>
        /// One fixed order serves both the first screen and each advance; states that
        /// IsMenuStateEnabled rejects are skipped.
        /// </summary>
        static readonly MenuState[] MenuStateOrder = { MenuState.ANALYTICS, MenuState.EULA, MenuState.EARLY_ACCESS, MenuState.MAIN };

        [SerializeField] StyleSheet _styleSheet = default;
        [SerializeField] StyleSheet _iconsStyleSheet = default;
        UIDocument _document;

        /// <summary>
        /// Raised at the end of each completed full rebuild, after the new content is shown.
        /// </summary>
        static public event Action OnRefreshUI;

        VisualElement _root;
        SettingsPanel _settingsPanel;
        VisualElement _mainContent;
        ProfileContainer _profileContainer;
        ScreenHeader _header;
        VisualElement _windowContainer;

        /// <summary>
        /// Editor-only subscription made by OnValidate; each validation disposes the previous one
        /// before replacing it.
        /// </summary>
        IDisposable _validateRefreshSubscription;

        CompositeDisposable _subscriptions;

        /// <summary>
        /// Each flag is true while its coroutine runs. A second start during that time exits at
        /// once, and OnDisable clears the flags when it stops the coroutines.
        /// </summary>
        bool _isInitialisingFullUi;
        bool _isInitialisingUi;
        bool _isInitialisingDisplayContent;

        public static void SetMenuState(MenuState state)
        {
            Debug.Log($"Setting MainMenu state to {state}");
            CurrentMenuState.OnNext(state);
        }

        public static MenuState GetCurrentMenuState()
        {
            return CurrentMenuState.Value;
        }

        void OnValidate()
        {
            if (Application.isPlaying)
                return;

            Debug.Log("Regenerating UI On Validate");
            StartCoroutine(GenerateFullUi());
            _validateRefreshSubscription?.Dispose();
            // Outside play mode, a change of menu state or window size redraws the content.
            // TakeWhile uses Unity's overloaded null check to end the stream once this component
            // is destroyed.
            _validateRefreshSubscription = CurrentMenuState.CombineLatest(WindowSizeEmitter.CurrentWindowSize, (menuState, windowSize) => (menuState, windowSize))
                .TakeWhile(x => this != null)
                .Subscribe(x =>
            {
                StartCoroutine(DisplayMainContent());
            });
        }

        void OnEnable()
        {
            _subscriptions = new CompositeDisposable();
            // Each distinct flags value triggers a full rebuild, because flags decide which
            // optional elements and states exist.
            FeatureFlagsManager.Flags.DistinctUntilChanged().Subscribe(_ =>
            {
                Debug.Log($"Regenerating UI as feature flags changed");
                StartCoroutine(GenerateFullUi());
            }).AddTo(_subscriptions);

            CurrentMenuState.Subscribe(_ =>
            {
                StartCoroutine(DisplayMainContent());
            }).AddTo(_subscriptions);

            // Each event passes the state its window was shown for, which AdvanceMenuState uses as
            // the starting point.
            AnalyticsConsent.OnAcknowledged += AdvanceMenuState;
            EarlyAccess.OnContinue += AdvanceMenuState;
            EulaWindow.OnContinue += AdvanceMenuState;

        }

        void OnDisable()
        {
            AnalyticsConsent.OnAcknowledged -= AdvanceMenuState;
            EarlyAccess.OnContinue -= AdvanceMenuState;
            EulaWindow.OnContinue -= AdvanceMenuState;
            _subscriptions?.Dispose();

            // Rebuilds still pending are stopped and their busy flags cleared; OnEnable starts a
            // fresh rebuild.
            StopAllCoroutines();
            _isInitialisingFullUi = false;
            _isInitialisingUi = false;
            _isInitialisingDisplayContent = false;
        }


        IEnumerator GenerateFullUi()
        {
            if (_isInitialisingFullUi)
                yield break;
            _isInitialisingFullUi = true;

            _document = GetComponent<UIDocument>();

            yield return null;
            // Clears the old tree so the rebuild does not stack a second set of elements.
            _document.rootVisualElement.Clear();

            // Runs InitialiseUi to completion first, because DisplayMainContent needs the
            // _windowContainer, _header and _profileContainer it creates.
            yield return InitialiseUi();

            // Emitting the state also notifies subscribers, which start their own
            // DisplayMainContent. Whichever run starts second finds the busy flag set and exits.
            SetInitialMenuState();
            yield return DisplayMainContent();

            _isInitialisingFullUi = false;
            OnRefreshUI?.Invoke();
        }

        IEnumerator InitialiseUi()
        {
            if (_isInitialisingUi)
                yield break;
            _isInitialisingUi = true;

            Debug.Log("Initialising UI");
            yield return null;

            // The new elements are kept in fields so DisplayMainContent can swap and toggle them
            // without querying the tree.
            _root = _document.rootVisualElement;
            _root.styleSheets.Add(_styleSheet);
            _root.styleSheets.Add(_iconsStyleSheet);

            VisualElement _background = ElementFactory.Create("background");
            _root.Add(_background);

            _header = new ScreenHeader();
            _root.Add(_header);

            _mainContent = ElementFactory.Create("flex-grow");
            _profileContainer = new ProfileContainer();
            _mainContent.Add(_profileContainer);
            // Hidden until the MAIN state shows it.
            _profileContainer.SetDisplay(false);
            _root.Add(_mainContent);

            ScreenFooter footer = new ScreenFooter();
            if (FeatureFlagsManager.Flags.Value.Internal)
            {
                Label mlModelVersionLabel = ElementFactory.Create<Label>("version-label");
                mlModelVersionLabel.text = $"ML Model Library {MLModelManager.GetMLModelLibraryVersion()}";
                mlModelVersionLabel.style.alignSelf = Align.FlexStart;
                footer.Add(mlModelVersionLabel);
            }

            _root.Add(footer);

            _settingsPanel = new SettingsPanel(isAttached: true, isOpen: false);
            _root.Add(_settingsPanel);

            _windowContainer = ElementFactory.Create("full-container", "position-absolute");
            // Ignoring picks keeps the full-size container from blocking pointer input below it.
            // It is added after header, content and settings, so its windows draw above them.
            _windowContainer.pickingMode = PickingMode.Ignore;
            _root.Add(_windowContainer);

            if (FeatureFlagsManager.Flags.Value.Internal)
            {
                InternalBuildOverlay _internalBuildOverlay = new InternalBuildOverlay();
                _root.Add(_internalBuildOverlay);
            }

            _isInitialisingUi = false;
        }

        /// <summary>
        /// Picks the first enabled state in MenuStateOrder. MAIN counts as enabled by
        /// IsMenuStateEnabled's default branch, so the search ends there at the latest; e.g.
        /// analytics acknowledged but EULA not gives EULA.
        /// </summary>
        void SetInitialMenuState()
        {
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

        IEnumerator DisplayMainContent()
        {
            // Exits while another run is active, or before InitialiseUi has created the container.
            if (_isInitialisingDisplayContent || _windowContainer == null)
                yield break;

            _isInitialisingDisplayContent = true;

            yield return null;

            _windowContainer.Clear();

            bool displayMain = false;

            switch (CurrentMenuState.Value)
            {
                case MenuState.ANALYTICS:
                    _windowContainer.Add(new AnalyticsConsent());
                    break;
                case MenuState.EARLY_ACCESS:
                    _windowContainer.Add(new EarlyAccess());
                    break;
                case MenuState.EULA:
                    _windowContainer.Add(new EulaWindow());
                    break;
                case MenuState.MAIN:
                    displayMain = true;
                    break;
                default:
                    throw new ArgumentException($"Unexpected MenuState: {CurrentMenuState}");
            }

            // The header buttons and profile appear only in MAIN; the setup screens occupy the
            // window container alone.
            _header.SetButtonsVisiblity(displayMain);
            _profileContainer.SetDisplay(displayMain);

            _isInitialisingDisplayContent = false;
        }

        /// <summary>
        /// Moves to the next enabled state after the given one; e.g. from ANALYTICS with the EULA
        /// acknowledged and the early-access flag off, it checks EULA (off), then EARLY_ACCESS
        /// (off), and sets MAIN. It throws for MAIN itself or for a state not in the order.
        /// </summary>
        void AdvanceMenuState(MenuState currentState)
        {
            int currentStateIndex = Array.IndexOf(MenuStateOrder, currentState);
            if (currentStateIndex == -1 || currentStateIndex == MenuStateOrder.Length - 1)
            {
                throw new InvalidOperationException($"Cannot advance from {currentState}");
            }

            for (int i = currentStateIndex + 1; i < MenuStateOrder.Length; i++)
            {
                MenuState nextState = MenuStateOrder[i];
                if (IsMenuStateEnabled(nextState))
                {
                    SetMenuState(nextState);
                    return;
                }
            }

            throw new InvalidOperationException($"No valid next menu state from {currentState}");
        }

        /// <summary>
        /// A setup screen stays enabled until its PlayerPrefs key reads 1 (PlayerPrefs.GetInt
        /// returns 0 for a missing key). Early access follows its feature flag, and MAIN or any
        /// other state always counts as enabled.
        /// </summary>
        bool IsMenuStateEnabled(MenuState state)
        {
            switch (state)
            {
                case MenuState.ANALYTICS:
                    return PlayerPrefs.GetInt(PlayerPrefKeys.AcknowledgedAnalytics) != 1;
                case MenuState.EULA:
                    return PlayerPrefs.GetInt(PlayerPrefKeys.AcknowledgedEULA) != 1;
                case MenuState.EARLY_ACCESS:
                    return FeatureFlagsManager.Flags.Value.EarlyAccess;
                default:
                    return true;
            }
        }
    }
}
