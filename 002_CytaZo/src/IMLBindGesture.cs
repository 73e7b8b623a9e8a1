/*
 * Binds processed glove frames to controller buttons, or to joystick buttons with System.Numerics
 * axes, removes a button's binding per profile, and observes captured buttons keyed by glove
 * revision and hand.
 */
using R3;
using System.Collections.Generic;
using System.Numerics;
using CytaZo.Pipeline;

namespace CytaZo
{
    public interface IMLBindGesture
    {
        MLResult BindInput(GloveSensorDataProcessed sensorDataProcessed, ControllerButton button);
        MLResult BindJoystickInput(GloveSensorDataProcessed sensorDataProcessed, ControllerButton button, Vector2 joystickAxes);
        MLResult UnbindInput(ProfileGlove profile, ControllerButton button);
        public Observable<Dictionary<(GloveRevision, Handedness), List<ControllerButton>>> ModelCapturedButtons();
    }
}
