namespace CytaZo.Pipeline
{
    /// <summary>
    /// Sound cues raised through AudioEvents.
    /// </summary>
    public enum AudioEvent
    {
        CONTROLS_DISABLED,
        CONTROLS_ENABLED,
        START_TRACKER_CALIBRATION,
        END_TRACKER_CALIBRATION,
    }

    /// <summary>
    /// Haptic cues raised through HapticEvents. The names are also the suffixes of their
    /// PlayerPrefs keys, so renaming one drops its saved setting.
    /// </summary>
    public enum HapticEvent
    {
        ON_CONNECT,
        BIND_POSE,
        ARTICULATION_COUNTDOWN_COUNT,
        ARTICULATION_COUNTDOWN_FINAL,
        CONTROLLER_BUTTON_PRESSED,
        DISABLE_CONTROLS_TRIGGERED,
        CLAP,
        Peel,
        Lead,
        GiftCompleted,
    }

    /// <summary>
    /// Where a hand's articulation comes from: the trained model or a played clip.
    /// </summary>
    public enum AnimationMode
    {
        ML,
        ANIMATION,
    }

    /// <summary>
    /// How a growing neural gas query turns its neuron distances into a result.
    /// </summary>
    public enum GNGQueryMode
    {
        K_NEAREST,
        WEIGHTED_AVERAGE,
        BEST_MATCH,
    }

    /// <summary>
    /// Normalisation applied to the inputs of a growing neural gas network.
    /// </summary>
    public enum MLNormalizationType
    {
        NONE,
        MIN_MAX,
    }

    /// <summary>
    /// The wheel a wheel gesture turns: up-down or left-right.
    /// </summary>
    public enum WheelType
    {
        NONE,
        UD,
        LR,
        UNKNOWN,
    }
}
