/*
 * Shows its GameObject while either hand's articulation profile window is open and hides it once
 * both are closed.
 */
using System;
using R3;
using UnityEngine;

namespace CytaZo
{
    public class ToggleOnArticulationWindow : MonoBehaviour
    {
        private IDisposable _subscription;

        private void Start()
        {
            // Subscribed in Start and disposed in OnDestroy, so it keeps listening after
            // deactivating its own GameObject and can show it again.
            _subscription = Observable.CombineLatest(
                    ArticulationProfileWindow.WindowOpenStatus[Handedness.LEFT],
                    ArticulationProfileWindow.WindowOpenStatus[Handedness.RIGHT],
                    (left, right) => left || right)
                .DistinctUntilChanged()
                .Subscribe(isOpen => { gameObject.SetActive(isOpen); });
        }

        private void OnDestroy()
        {
            _subscription?.Dispose();
        }
    }
}
