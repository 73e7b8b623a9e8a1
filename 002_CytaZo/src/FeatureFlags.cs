/*
 * Defines the set of on/off features a build exposes, plus a fixed preset of them for each build
 * type. FeatureFlags is a positional record, so presets compare by value. FeatureFlagsManager
 * changes one flag at a time by copying the record with a with-expression before publishing it.
 * FeatureFlagsManager.Initialise looks up the preset with Get after turning a DEFAULT build type
 * into XR_HEADLESS, then overwrites Internal from the product name.
 */
using System;
using System.Collections.Generic;

namespace CytaZo
{
    public sealed record FeatureFlags(
        bool Internal,
        bool Headless,
        bool VmcStreaming,
        bool EarlyAccess,
        bool Pinch,
        bool PinkyTouch,
        bool ResetArticulationsOnCapture,
        bool FingerSplay,
        bool StudioGloveMode,
        bool RenderHands
    );


    public static class FeatureFlagsRegistry
    {
        /// <summary>
        /// Serves both as the first value on FeatureFlagsManager.Flags before Initialise runs and
        /// as the DEFAULT preset below.
        /// </summary>
        public static readonly FeatureFlags FEATURE_FLAGS_ALL_OFF = new(
            Internal: false,
            Headless: false,
            VmcStreaming: false,
            EarlyAccess: false,
            Pinch: false,
            PinkyTouch: false,
            ResetArticulationsOnCapture: false,
            FingerSplay: false,
            StudioGloveMode: false,
            RenderHands: false
        );

        /// <summary>
        /// Internal and FingerSplay are false in every preset, and ResetArticulationsOnCapture is
        /// true in every non-default one. STEAM_VR and XR_GAME differ only in StudioGloveMode.
        /// XR_HEADLESS is the only preset with Headless on, and it and DEFAULT are the only ones
        /// with RenderHands off.
        /// </summary>
        private static readonly Dictionary<BuildType, FeatureFlags> Flags = new()
        {
            {
                BuildType.STEAM_VR,
                new FeatureFlags(
                    Internal: false,
                    Headless: false,
                    VmcStreaming: true,
                    EarlyAccess: true,
                    Pinch: true,
                    PinkyTouch: true,
                    ResetArticulationsOnCapture: true,
                    FingerSplay: false,
                    StudioGloveMode: true,
                    RenderHands: true
                )
            },
            {
                BuildType.XR_TRAIN,
                new FeatureFlags(
                    Internal: false,
                    Headless: false,
                    VmcStreaming: false,
                    EarlyAccess: false,
                    Pinch: false,
                    PinkyTouch: false,
                    ResetArticulationsOnCapture: true,
                    FingerSplay: false,
                    StudioGloveMode: false,
                    RenderHands: true
                )
            },
            {
                BuildType.XR_GAME,
                new FeatureFlags(
                    Internal: false,
                    Headless: false,
                    VmcStreaming: true,
                    EarlyAccess: true,
                    Pinch: true,
                    PinkyTouch: true,
                    ResetArticulationsOnCapture: true,
                    FingerSplay: false,
                    StudioGloveMode: false,
                    RenderHands: true
                )
            },
            {
                BuildType.XR_HEADLESS,
                new FeatureFlags(
                    Internal: false,
                    Headless: true,
                    VmcStreaming: false,
                    EarlyAccess: false,
                    Pinch: false,
                    PinkyTouch: false,
                    ResetArticulationsOnCapture: true,
                    FingerSplay: false,
                    StudioGloveMode: false,
                    RenderHands: false
                )
            },
            {
                BuildType.DEFAULT,
                FEATURE_FLAGS_ALL_OFF
            }
        };

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a BuildType with no entry, so a new BuildType
        /// value needs a preset added here before it reaches this call.
        /// </summary>
        public static FeatureFlags Get(BuildType type) =>
            Flags.TryGetValue(type, out var flags)
                ? flags
                : throw new ArgumentOutOfRangeException(nameof(type), $"No feature flags defined for {type}");

    }
}
