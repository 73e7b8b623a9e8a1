namespace CytaZo
{
    /// <summary>
    /// SDK controller button are different to gesture library buttons
    /// </summary>
    public enum OpenSdkControllerButton {
        /// <summary>
        /// UNKNOWN is 0 and IDLE is 1, so an unset button is distinct from an explicit idle.
        /// </summary>
        UNKNOWN,
        IDLE,
        BUTTON_1,
        BUTTON_2,
        TRIGGER,
        GRIP,
        MENU,
        UD_WHEEL_UP,
        UD_WHEEL_DOWN,
        LR_WHEEL_UP,
        LR_WHEEL_DOWN,
    }
}
