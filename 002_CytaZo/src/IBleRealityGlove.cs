using System;
using CytaZo.Pipeline;
using R3;
using Result = CytaZo.Pipeline.Result;

namespace CytaZo
{
    public interface IBleRealityGlove
    {
        public Observable<GloveSensorData> SensorData { get; }
        /// <summary>
        /// As an R3 ReactiveProperty, a new subscriber gets the current state at once, not only
        /// later changes.
        /// </summary>
        public ReactiveProperty<GloveState> GloveState { get; }

        /**
         * Connect to the OpenGlove sensor.
         */
        void Connect(Action<Result> onComplete);

        /**
         * Disconnect from the OpenGlove sensor.
         */
        void Disconnect();

        void WriteHapticCommand(byte[] data);
    }
}
