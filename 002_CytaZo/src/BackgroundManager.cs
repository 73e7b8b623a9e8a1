/*
 * Switches between two background objects according to the studio-glove feature flag. On each flag
 * value, true shows the studio background and hides the reality one, and false does the reverse,
 * so one of the two is active.
 */
using CytaZo.Pipeline;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class BackgroundManager : MonoBehaviour
    {
        [SerializeField] private GameObject _realityBackground;
        [SerializeField] private GameObject _studioBackground;

        private System.IDisposable _realitySubscription;

        private void Awake()
        {
            _realitySubscription = FeatureFlagsManager.Flags.Select(x => x.StudioGloveMode).Subscribe(isStudioGloveMode =>
            {
                _studioBackground.SetActive(isStudioGloveMode);
                _realityBackground.SetActive(!isStudioGloveMode);
            });
        }

        private void OnDisable()
        {
            _realitySubscription?.Dispose();
        }
    }
}
