/*
 * Collects the parts of a DataFrame through chained setters, each of which stores one value and
 * returns the builder. Build then checks the required parts and creates the frame. Timecode,
 * profile, sensor data and orientation are required; controller, sliders, bone transforms and
 * fingertip positions may be left unset.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Google.Protobuf.Collections;

namespace CytaZo.Pipeline
{
    public class DataFrameBuilder
    {
        /// <summary>
        /// Zero doubles as "unset", so no frame can be built with timecode 0.
        /// </summary>
        private int _timecode;
        private ProfileGlove _profileGlove;
        private GloveSensorDataProcessed? _sensorData;
        private GloveOrientation? _gloveOrientation;
        private SliderValues _sliders;

        /// <summary>
        /// Used whenever SetJointRotations is not called.
        /// </summary>
        private BoneTransforms _boneTransforms = new(false);

        /// <summary>
        /// Every frame built from this builder without SetFingerTipPositions receives this same
        /// instance, so AddTip on one of those frames shows up in the others.
        /// </summary>
        private DigitTipPositions _fingerTipPositions = new();
        /// <summary>
        /// Readable from outside and may be null; Build passes it through without checks.
        /// </summary>
        public ControllerInputState? Controller { get; private set; }

        public DataFrameBuilder SetTimecode(int timecode)
        {
            _timecode = timecode;
            return this;
        }

        public DataFrameBuilder SetProfileGlove(ProfileGlove profileGlove)
        {
            _profileGlove = profileGlove;
            return this;
        }

        public DataFrameBuilder SetSensorData(GloveSensorDataProcessed sensorData)
        {
            _sensorData = sensorData;
            return this;
        }

        public DataFrameBuilder SetController(ControllerInputState? controller)
        {
            Controller = controller;
            return this;
        }

        public DataFrameBuilder SetSliders(SliderValues sliders)
        {
            _sliders = sliders;
            return this;
        }

        public DataFrameBuilder SetJointRotations(BoneTransforms boneTransforms)
        {
            _boneTransforms = boneTransforms;
            return this;
        }

        public DataFrameBuilder SetGloveOrientation(GloveOrientation orientation)
        {
            _gloveOrientation = orientation;
            return this;
        }

        public DataFrameBuilder SetFingerTipPositions(DigitTipPositions positions)
        {
            _fingerTipPositions = positions;
            return this;
        }

        /// <summary>
        /// Builder state is not reset afterwards, so Build can be called again, with or without
        /// changing some of the setters first.
        /// </summary>
        public DataFrame Build()
        {
            if (_timecode == 0)
            {
                throw new InvalidOperationException("Timecode must be set.");
            }

            // Compared with default(ProfileGlove), so that type's default value counts as unset.
            if (EqualityComparer<ProfileGlove>.Default.Equals(_profileGlove, default))
            {
                throw new InvalidOperationException("ProfileGlove must be set.");
            }

            if (_sensorData == null)
            {
                throw new InvalidOperationException("SensorData must be set.");
            }

            if (_gloveOrientation == null)
            {
                throw new InvalidOperationException("GloveOrientation must be set.");
            }

            // Sliders are not validated, so whatever was last set, or the field's default, goes
            // into the frame.
            return new DataFrame(
                _timecode,
                _profileGlove,
                _sensorData,
                Controller,
                _sliders,
                _boneTransforms,
                _gloveOrientation,
                _fingerTipPositions
            );
        }
    }
}
