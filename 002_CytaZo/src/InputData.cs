/*
 * Packs one frame of glove input into a struct whose field order and marshalling attributes define
 * the binary layout written to the glove pipe. Every constructor fills every field from slider
 * values, and some also use controller state. The first applies per-revision scaling and splay
 * normalisation through NormaliseSplay. The second passes raw sliders and leaves the controller
 * inputs zeroed. The third copies raw bends, reads the controller and sends all-zero splay. In
 * every constructor pinch and joyButton are false, and calibrate mirrors the caller's flag.
 */
using System;
using System.Runtime.InteropServices;
using CytaZo.CompanionApp.Models;
using CytaZo.Pipeline;
using JetBrains.Annotations;
using UnityEngine;
using OpenGloves = CytaZo;

namespace CytaZo
{
    /// <summary>
    /// Field order matters because the struct is marshalled sequentially into bytes, so reordering
    /// or inserting fields changes what the receiving side reads.
    /// </summary>
    [Serializable]
    public struct InputData
    {
        /// <summary>
        /// Marshalled inline as exactly 20 floats. Each constructor here builds an array of that
        /// length: entries 3, 4, 8, 12 and 16 stay zero, and the rest hold three bends per digit in
        /// thumb-to-pinky order.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public float[] flexion;
        /// <summary>
        /// Five inline floats, one per digit from thumb to pinky.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] splay;
        public float joyX;
        public float joyY;
        /// <summary>
        /// I1 marshals each bool as a single byte rather than the four-byte default, so every flag
        /// takes one byte in the packed layout.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool joyButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool trgButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool aButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool bButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool grab;
        [MarshalAs(UnmanagedType.I1)]
        public bool pinch;
        [MarshalAs(UnmanagedType.I1)]
        public bool menu;
        [MarshalAs(UnmanagedType.I1)]
        public bool calibrate;
        public float trgValue;
        public float grabValue;

        
        /// <summary>
        /// Revision-specific build. Controller fields come from the controller unless its output is
        /// disabled, in which case they are zeroed. Flexion multiplies each slider by its per-joint
        /// scaling setting, and splay goes through NormaliseSplay. Any revision other than REALITY
        /// or REV_G throws NotImplementedException.
        /// </summary>
        public InputData(SliderValues sliders, ControllerInputState controller, OpenGloveSliderSettings settings, bool isCalibrating, GloveRevision gloveRevision)
        {
            if (controller.IsControllerOutputDisabled)
            {
                // Zero out the controller values
                joyX = 0;
                joyY = 0;
                aButton = false;
                bButton = false;
                trgButton = false;
                trgValue = 0;
                menu = false;
                grab = false;
                grabValue = 0;
            }
            else
            {
                //Update the controller states
                joyX = controller.GetButtonState(OpenGloves.ControllerButton.JOYSTICK_AXES).Axes.X;
                joyY = controller.GetButtonState(OpenGloves.ControllerButton.JOYSTICK_AXES).Axes.Y;
                aButton = controller.IsPressed(OpenGloves.ControllerButton.BUTTON_2);
                bButton = controller.IsPressed(OpenGloves.ControllerButton.BUTTON_1);
                trgButton = controller.IsPressed(OpenGloves.ControllerButton.TRIGGER);
                trgValue = controller.GetButtonState(OpenGloves.ControllerButton.TRIGGER).Scalar;
                menu = controller.IsPressed(OpenGloves.ControllerButton.MENU);
                grab = controller.IsPressed(OpenGloves.ControllerButton.GRIP);
                grabValue = controller.GetButtonState(OpenGloves.ControllerButton.GRIP).Scalar;
            }

            if (gloveRevision == GloveRevision.REALITY)
            {
                // REALITY maps each of the three bend sliders per digit to its own joint, scaled
                // by the matching setting. For example, IndexBend2 of 0.5 with
                // FingerIntermediateScaling of 1.2 gives 0.6 at entry 6. Nothing is clamped here,
                // so a scaling above 1 can push values past 1.
                flexion = new[]
                {
                    sliders.ThumbBend1 * settings.ThumbMetacarpalScaling,
                    sliders.ThumbBend2 * settings.ThumbProximalScaling,
                    sliders.ThumbBend3 * settings.ThumbDistalScaling,
                    0,
                    0,
                    sliders.IndexBend1 * settings.FingerProximalScaling,
                    sliders.IndexBend2 * settings.FingerIntermediateScaling,
                    sliders.IndexBend3 * settings.FingerDistalScaling,
                    0,
                    sliders.MiddleBend1 * settings.FingerProximalScaling,
                    sliders.MiddleBend2 * settings.FingerIntermediateScaling,
                    sliders.MiddleBend3 * settings.FingerDistalScaling,
                    0,
                    sliders.RingBend1 * settings.FingerProximalScaling,
                    sliders.RingBend2 * settings.FingerIntermediateScaling,
                    sliders.RingBend3 * settings.FingerDistalScaling,
                    0,
                    sliders.PinkyBend1 * settings.FingerProximalScaling,
                    sliders.PinkyBend2 * settings.FingerIntermediateScaling,
                    sliders.PinkyBend3 * settings.FingerDistalScaling
                };

                // Each digit uses its own splay slider in this revision.
                splay = NormaliseSplay(
                    sliders.ThumbSplay, sliders.IndexSplay, sliders.MiddleSplay, sliders.RingSplay, sliders.PinkySplay,
                    settings, sliders);
            }
            else if (gloveRevision == GloveRevision.REV_G)
            {
                // REV_G has fewer independent inputs. ThumbBend1 feeds both of the first two thumb
                // entries, and the third thumb entry adds ThumbDistalOffset to ThumbBend2 instead
                // of scaling it. Each finger's Bend2 feeds both its intermediate and distal
                // entries, with different scaling.
                flexion = new[]
                {
                    sliders.ThumbBend1 * settings.ThumbMetacarpalScaling,
                    sliders.ThumbBend1 * settings.ThumbProximalScaling,
                    sliders.ThumbBend2 + settings.ThumbDistalOffset,
                    0,
                    0,
                    sliders.IndexBend1 * settings.FingerProximalScaling,
                    sliders.IndexBend2 * settings.FingerIntermediateScaling,
                    sliders.IndexBend2 * settings.FingerDistalScaling,
                    0,
                    sliders.MiddleBend1 * settings.FingerProximalScaling,
                    sliders.MiddleBend2 * settings.FingerIntermediateScaling,
                    sliders.MiddleBend2 * settings.FingerDistalScaling,
                    0,
                    sliders.RingBend1 * settings.FingerProximalScaling,
                    sliders.RingBend2 * settings.FingerIntermediateScaling,
                    sliders.RingBend2 * settings.FingerDistalScaling,
                    0,
                    sliders.PinkyBend1 * settings.FingerProximalScaling,
                    sliders.PinkyBend2 * settings.FingerIntermediateScaling,
                    sliders.PinkyBend2 * settings.FingerDistalScaling
                };

                // The four fingers share one value derived from GlobalSplay, capped at 1 but not
                // floored. For example, GlobalSplay 0.5, SplayScaling 1.2 and offset 0.1 give 0.7,
                // while a result of 1.3 becomes 1. A negative result is later clamped to 0 by
                // Mathf.Lerp inside NormaliseSplay.
                var value = Math.Min(sliders.GlobalSplay * settings.SplayScaling + settings.GlobalSplayOffset, 1f);
                splay = NormaliseSplay(sliders.ThumbSplay, value, value, value, value, settings, sliders);
            }
            else
            {
                throw new NotImplementedException($"Unexpected revision {gloveRevision}");
            }
            pinch = false;
            calibrate = isCalibrating;
            joyButton = false;
        }

        /// <summary>
        /// Builds from sliders alone. Controller fields are zero or false, and bend and splay
        /// sliders are copied unscaled into the same 20-entry and 5-entry layout as the
        /// revision-specific constructor.
        /// </summary>
        public InputData(SliderValues s, bool isCalibrating)
        {
            joyX = 0;
            joyY = 0;
            aButton = false;
            bButton = false;
            trgButton = false;
            trgValue = 0;
            menu = false;
            grab = false;
            grabValue = 0;
            flexion = new[]
            {
                s.ThumbBend1,
                s.ThumbBend2,
                s.ThumbBend3,
                0, 0,
                s.IndexBend1,
                s.IndexBend2,
                s.IndexBend3,
                0,
                s.MiddleBend1,
                s.MiddleBend2,
                s.MiddleBend3,
                0,
                s.RingBend1,
                s.RingBend2,
                s.RingBend3,
                0,
                s.PinkyBend1,
                s.PinkyBend2,
                s.PinkyBend3,
            };
            splay = new[]
            {
                s.ThumbSplay,
                s.IndexSplay,
                s.MiddleSplay,
                s.RingSplay,
                s.PinkySplay,
            };
            pinch = false;
            calibrate = isCalibrating;
            joyButton = false;
        }
        
        /// <summary>
        /// Uses the same raw flexion as the slider-only constructor, but reads the controller
        /// unless its output is disabled, and sends splay as five zeros instead of the slider splay
        /// values.
        /// </summary>
        public InputData(SliderValues s, ControllerInputState c, bool isCalibrating)
        {
            joyX = 0;
            joyY = 0;
            aButton = false;
            bButton = false;
            trgButton = false;
            trgValue = 0;
            menu = false;
            grab = false;
            grabValue = 0;

            if (c.IsControllerOutputDisabled)
            {
                // Zero out the controller values
                joyX = 0;
                joyY = 0;
                aButton = false;
                bButton = false;
                trgButton = false;
                trgValue = 0;
                menu = false;
                grab = false;
                grabValue = 0;

            }
            else
            {
                //Update the controller states
                joyX = c.GetButtonState(OpenGloves.ControllerButton.JOYSTICK_AXES).Axes.X;
                joyY = c.GetButtonState(OpenGloves.ControllerButton.JOYSTICK_AXES).Axes.Y;
                aButton = c.IsPressed(OpenGloves.ControllerButton.BUTTON_2);
                bButton = c.IsPressed(OpenGloves.ControllerButton.BUTTON_1);
                trgButton = c.IsPressed(OpenGloves.ControllerButton.TRIGGER);
                trgValue = c.GetButtonState(OpenGloves.ControllerButton.TRIGGER).Scalar;
                menu = c.IsPressed(OpenGloves.ControllerButton.MENU);
                grab = c.IsPressed(OpenGloves.ControllerButton.GRIP);
                grabValue = c.GetButtonState(OpenGloves.ControllerButton.GRIP).Scalar;
            }

            flexion = new[]
            {
                s.ThumbBend1,
                s.ThumbBend2,
                s.ThumbBend3,
                0, 0,
                s.IndexBend1,
                s.IndexBend2,
                s.IndexBend3,
                0,
                s.MiddleBend1,
                s.MiddleBend2,
                s.MiddleBend3,
                0,
                s.RingBend1,
                s.RingBend2,
                s.RingBend3,
                0,
                s.PinkyBend1,
                s.PinkyBend2,
                s.PinkyBend3,
            };
            // A new float[5] is all zeros, so no splay reaches the receiver from this constructor.
            splay = new float[5];
            pinch = false;
            calibrate = isCalibrating;
            joyButton = false;
        }

        /// <summary>
        /// Produces a multi-line dump with CRLF breaks and lists the arrays as comma-separated
        /// values; readonly guarantees it leaves the struct unchanged.
        /// </summary>
        [StringFormatMethod("Format")]
        public override readonly string ToString()
        {
            return string.Format(
                "InputData(\r\n" +
                "            flexion: {0}\r\n" +
                "            splay: {1}\r\n" +
                "            joyX: {2}\r\n" +
                "            joyY: {3}\r\n" +
                "            joyButton: {4}\r\n" +
                "            trgButton: {5}\r\n" +
                "            aButton: {6}\r\n" +
                "            bButton: {7}\r\n" +
                "            grab: {8}\r\n" +
                "            pinch: {9}\r\n" +
                "            menu: {10}\r\n" +
                "            calibrate: {11}\r\n" +
                "            trgValue: {12}\r\n" +
                "            grabValue: {13}\r\n" +
                "        )",
                string.Join(", ", flexion),
                string.Join(", ", splay),
                joyX,
                joyY,
                joyButton,
                trgButton,
                aButton,
                bButton,
                grab,
                pinch,
                menu,
                calibrate,
                trgValue,
                grabValue
            );
        }

        /// <summary>
        /// Converts splay sliders to output values. The thumb only gets its offset added. The other
        /// four digits are mapped from their 0–1 slider into each digit's configured min–max range
        /// with Mathf.Lerp, which clamps the slider to 0..1.
        /// </summary>
        private static float[] NormaliseSplay(float thumb, float index, float middle, float ring, float pinky, OpenGloveSliderSettings settings, SliderValues sliders)
        {
            var splay = new[]
            {
                thumb + settings.ThumbSplayOffset,
                Mathf.Lerp(settings.IndexSplayMin, settings.IndexSplayMax, index),
                Mathf.Lerp(settings.MiddleSplayMin, settings.MiddleSplayMax, middle),
                Mathf.Lerp(settings.RingSplayMin, settings.RingSplayMax, ring),
                Mathf.Lerp(settings.PinkySplayMin, settings.PinkySplayMax, pinky),
            };
            // Finger splay then fades as the proximal joint bends, using the unscaled slider. For
            // example, IndexSplayMin 0.2, IndexSplayMax 0.8 and index 0.5 give 0.5, and IndexBend1
            // of 0.4 then scales that to 0.3. A fully bent finger (bend 1) reports splay 0; the
            // thumb entry is not faded.
            splay[1] *= 1f - sliders.IndexBend1;
            splay[2] *= 1f - sliders.MiddleBend1;
            splay[3] *= 1f - sliders.RingBend1;
            splay[4] *= 1f - sliders.PinkyBend1;

            return splay;
        }
    }
}
