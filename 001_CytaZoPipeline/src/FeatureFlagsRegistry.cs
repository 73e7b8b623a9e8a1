/*
 * Maps each build type to a fixed set of feature flags. FEATURE_FLAGS_ALL_OFF is the starting
 * value of FeatureFlagsManager.Flags and also the entry for DEFAULT. The records are immutable, so
 * Get can hand out the shared instances and callers change them only through `with` copies.
 */
using System;
using System.Collections.Generic;

namespace CytaZo.Pipeline
{
    /// <summary>
    /// Every entry has Internal false. FeatureFlagsManager sets Internal from the product name
    /// after the lookup.
    /// </summary>
    public static class FeatureFlagsRegistry
    {
        // ── all off (default) ────────────────────────────────────────
        public static readonly FeatureFlags FEATURE_FLAGS_ALL_OFF = new FeatureFlags(
            Internal: false,
            Headless: false,
            VmcStreaming: false,
            EarlyAccess: false,
            Pinch: false,
            PinkyTouch: false,
            StudioGloveMode: false,
            ResetArticulationsOnCapture: false,
            FingerSplay: false,
            PreventSplayCrossover: false,
            RenderHands: false,
            AtlanticWheels: false,
            ShouldAutoCalibrate: false,
            OpenSDK: false
        );

        // ── per-build-type flags ──────────
        static readonly Dictionary<BuildType, FeatureFlags> Flags = new Dictionary<BuildType, FeatureFlags>
        {
            [BuildType.STEAM_VR] = new FeatureFlags(
                Internal: false,
                Headless: false,
                VmcStreaming: true,
                EarlyAccess: true,
                Pinch: false,
                PinkyTouch: true,
                StudioGloveMode: true,
                ResetArticulationsOnCapture: true,
                FingerSplay: false,
                PreventSplayCrossover: false,
                RenderHands: true,
                AtlanticWheels: false,
                ShouldAutoCalibrate: false,
                OpenSDK: false
            ),
            [BuildType.XR_TRAIN] = new FeatureFlags(
                Internal: false,
                Headless: false,
                VmcStreaming: false,
                EarlyAccess: false,
                Pinch: false,
                PinkyTouch: false,
                StudioGloveMode: false,
                ResetArticulationsOnCapture: true,
                FingerSplay: false,
                PreventSplayCrossover: true,
                RenderHands: true,
                AtlanticWheels: false,
                ShouldAutoCalibrate: false,
                OpenSDK: true
            ),
            [BuildType.XR_GAME] = new FeatureFlags(
                Internal: false,
                Headless: false,
                VmcStreaming: true,
                EarlyAccess: true,
                Pinch: false,
                PinkyTouch: true,
                StudioGloveMode: false,
                ResetArticulationsOnCapture: true,
                FingerSplay: true,
                PreventSplayCrossover: true,
                RenderHands: true,
                AtlanticWheels: false,
                ShouldAutoCalibrate: false,
                OpenSDK: false
            ),
		    [BuildType.XR_HEADLESS] = new FeatureFlags(
                Internal: false,
                Headless: true,
                VmcStreaming: false,
                EarlyAccess: false,
                Pinch: false,
                PinkyTouch: false,
                StudioGloveMode: false,
                ResetArticulationsOnCapture: true,
                FingerSplay: true,
                PreventSplayCrossover: true,
                RenderHands: false,
                AtlanticWheels: false,
                ShouldAutoCalibrate: false,
                OpenSDK: true
            ),
            [BuildType.DEFAULT] = FEATURE_FLAGS_ALL_OFF,
        };

        /// <summary>
        /// Only STEAM_VR, XR_TRAIN, XR_GAME, XR_HEADLESS and DEFAULT have entries. Any other value,
        /// such as UNKNOWN, reaches the throw below, so callers must map such values before
        /// calling.
        /// </summary>
        public static FeatureFlags Get(BuildType type)
        {
            // The exception names the missing type, so a new BuildType added without an entry
            // fails loudly instead of silently falling back to all-off.
            if (!Flags.TryGetValue(type, out var flags))
                throw new ArgumentOutOfRangeException(nameof(type), $"No feature flags defined for {type}");

            // Returns the stored instance. For DEFAULT this is the same object as
            // FEATURE_FLAGS_ALL_OFF.
            return flags;
        }
    }
}
