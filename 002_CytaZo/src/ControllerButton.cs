/*
 * Names controller inputs with explicit values, where IDLE (0) means no input. Each input,
 * including each combination, is a single value rather than a set of bits.
 */
namespace CytaZo
{
    public enum ControllerButton
    {
        IDLE = 0,
        DISABLE_CONTROLLER_OUTPUT = 1,
        BUTTON_1 = 2,
        BUTTON_2 = 3,
        JOYSTICK_AXES = 4,
        TRIGGER = 5,
        GRIP = 6,
        MENU = 7,
        /// <summary>
        /// Combinations get their own consecutive numbers instead of OR-ed flags; for example, GRIP
        /// (6) with BUTTON_1 (2) is 9, while 6|2 would give 6.
        /// </summary>
        BUTTON_1_AND_BUTTON_2 = 8,
        GRIP_AND_BUTTON_1 = 9,
        GRIP_AND_BUTTON_2 = 10,
        GRIP_AND_BUTTON_1_AND_BUTTON_2 = 11,
        GRIP_AND_TRIGGER = 12,
        GRIP_AND_MENU= 13,
        GRIP_AND_JOYSTICK_AXES = 14,
        TRIGGER_AND_BUTTON_1 = 15,
        TRIGGER_AND_BUTTON_2 = 16,
        TRIGGER_AND_BUTTON_1_AND_BUTTON_2 = 17,
        TRIGGER_AND_MENU = 18,
        TRIGGER_AND_JOYSTICK_AXES = 19,
        GRIP_AND_TRIGGER_AND_BUTTON_1 = 20,
        GRIP_AND_TRIGGER_AND_BUTTON_2 = 21,
        GRIP_AND_TRIGGER_AND_BUTTON_1_AND_BUTTON_2 = 22,
        GRIP_AND_TRIGGER_AND_JOYSTICK_AXES = 23,
        PINCH = 24,
        PINKY_TOUCH = 25,
        /// <summary>
        /// Each wheel direction is a separate value, so up and down on one wheel never share a
        /// value.
        /// </summary>
        UD_WHEEL_UP = 26,
        UD_WHEEL_DOWN = 27,
        LR_WHEEL_UP = 28,
        LR_WHEEL_DOWN = 29,
     };
}
