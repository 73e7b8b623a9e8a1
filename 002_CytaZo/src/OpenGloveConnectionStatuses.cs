/*
 * Holds the connection state of the left and right glove and publishes itself through a
 * BehaviorSubject whenever a state is set. Subscribers therefore always receive this same instance
 * carrying the current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R3;

namespace CytaZo
{
    public class OpenGloveConnectionStatuses : IOpenGloveConnectionStatuses
    {
        /// <summary>
        /// Created with exactly LEFT and RIGHT, and no other key is ever added; both the getter and
        /// the setters rely on that.
        /// </summary>
        private readonly Dictionary<Handedness, ConnectionState> _status;
        public readonly BehaviorSubject<OpenGloveConnectionStatuses> ConnectionStatusChanged;

        public OpenGloveConnectionStatuses(ConnectionState leftConnection, ConnectionState rightConnection)
        {
            _status = new Dictionary<Handedness, ConnectionState>
            {
                {Handedness.LEFT, leftConnection},
                {Handedness.RIGHT, rightConnection}
            };
            // Seeding the subject with this means a new subscriber gets the current object
            // immediately, before any change happens.
            ConnectionStatusChanged = new BehaviorSubject<OpenGloveConnectionStatuses>(this);
        }

        public ConnectionState GetConnectionStatus(Handedness handedness)
        {
            switch (handedness)
            {
                case Handedness.LEFT:
                case Handedness.RIGHT:
                    return _status[handedness];
                default:
                    throw new Exception($"Invalid handedness ${handedness}");
            }
        }

        public void SetConnectionStatus(Handedness handedness, ConnectionState status)
        {
            if (!_status.ContainsKey(handedness))
            {
                throw new ArgumentException($"Invalid handedness: {handedness}");
            }
            _status[handedness] = status;
            ConnectionStatusChanged.OnNext(this);
        }

        public void SetStatuses(ConnectionState status)
        {
            // The keys are copied to a list first so the dictionary is not being enumerated while
            // its values are rewritten. A single notification follows the whole batch.
            foreach (var handedness in _status.Keys.ToList())
            {
                _status[handedness] = status;
            }
            ConnectionStatusChanged.OnNext(this);
        }
        
        public override string ToString() => $"OpenGloveConnectionStatuses({Handedness.LEFT}:{_status[Handedness.LEFT]}-{Handedness.RIGHT}:{_status[Handedness.RIGHT]}";
    }
}
