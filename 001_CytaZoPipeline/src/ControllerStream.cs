/*
 * Builds one /v1/controller_input/all OSC message per merged glove data frame, moved onto the
 * thread pool first. The message carries the five-value glove header followed by twelve controller
 * values: press flags as ints, grip, trigger and pinch scalars, and the two joystick axes.
 */
using System.Collections.Generic;
using R3;
using CytaZo.Pipeline;

namespace CytaZo.Pipeline
{
    public class ControllerStream : IOscMessageStream
    {
        public Observable<byte[]> Stream { get; }

        public ControllerStream()
        {
            Stream = MLModelManager.MergedGloveDataFrames.ObserveOnThreadPool()
                .Select(df => ControllerMessage(df));
        }

        private byte[] ControllerMessage(DataFrame df)
        {
            // When controller output is disabled or a binding is in progress, every controller
            // value is sent as zero, while the header fields are sent as usual.
            var shouldClearControllerValues = df.Controller.IsControllerOutputDisabled || df.Controller.IsControllerBinding;

            var values = new List<object>
            {
                df.Timecode,
                df.ProfileGlove.ProfileId.PerformerId,
                (int)df.ProfileGlove.Handedness,
                df.ProfileGlove.GloveId,
                "Reality Glove",
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.IDLE))),
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.GRIP))),
                f(() => df.Controller.GetButtonState(ControllerButton.GRIP).Scalar), // ch 7
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.BUTTON_1))),
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.BUTTON_2))),
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.TRIGGER))),
                f(() => df.Controller.GetButtonState(ControllerButton.TRIGGER).Scalar),
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.MENU))),
                f(() => df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes.X),
                f(() => df.Controller.GetButtonState(ControllerButton.JOYSTICK_AXES).Axes.Y),
                f(() => OscUtils.ToInt(df.Controller.IsPressed(ControllerButton.PINCH))),
                f(() => df.Controller.GetButtonState(ControllerButton.PINCH).Scalar),
            };

            return OscMessage.Construct("/v1/controller_input/all", values.ToArray());

            // When clearing, it returns default(T) without calling the lambda, so no button state
            // is read; numeric values become 0.
            T f<T>(System.Func<T> f)
            {
                if (!shouldClearControllerValues)
                {
                    return f();
                }
                return default(T);
            }
        }
    }
}
