namespace CytaZo.Pipeline
{
    /// <summary>
    /// The record is immutable, so every change must go through a `with` copy. Equality compares
    /// all fourteen flags.
    /// </summary>
    public sealed record FeatureFlags(
        // config
        bool Internal,
        bool Headless,
        bool VmcStreaming,

        // features
        bool EarlyAccess,
        bool Pinch,
        bool PinkyTouch,
        bool StudioGloveMode,

        // ui
        bool ResetArticulationsOnCapture,
        bool FingerSplay,
        bool PreventSplayCrossover,
        bool RenderHands,
        bool AtlanticWheels,
        bool ShouldAutoCalibrate,
        bool OpenSDK
    );
}
