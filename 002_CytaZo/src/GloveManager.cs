/*
 * Routes glove sensor readings from three sources (the OpenSDK receiver, both BLE hands and a test
 * subject) into one stream per ProfileGlove, and publishes which gloves are active. GloveManager
 * wires this up in OnEnable. When a ProfileGlove is seen for the first time, it gets its own
 * subject, and a fresh map of shared observables is pushed through SensorDataByGlove. A second
 * subscription turns each map into the key list fed into ActiveGloves. The map and subjects are
 * static, so every instance shares them, and OnDisable empties them. The remaining types are data
 * carriers and serializable UnityEvent wrappers.
 */
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace CytaZo
{
    public class GloveManager : MonoBehaviour
    {
        /// <summary>
        /// Only used for a warning: a third glove is still published, with an error logged.
        /// </summary>
        public const int MAX_GLOVES_SUPPORTED = 2;
        private CompositeDisposable _subscriptions = new();
        private readonly Subject<Unit> _frames = new();
        /// <summary>
        /// One subject per glove seen so far, written only from the merged-source subscriber in
        /// OnEnable.
        /// </summary>
        private static readonly Dictionary<ProfileGlove, Subject<GloveSensorData>> ProfileGloveSensorDataInternal = new();
        /// <summary>
        /// Buffer size 1 makes a late subscriber receive the most recent glove map at once instead
        /// of waiting for the next new glove.
        /// </summary>
        public static readonly ReplaySubject<Dictionary<ProfileGlove, Observable<GloveSensorData>>> SensorDataByGlove = new (1);
        /// <summary>
        /// Starts as an empty list and is then driven by the key lists derived from
        /// SensorDataByGlove.
        /// </summary>
        public static BehaviorSubject<List<ProfileGlove>> ActiveGloves = new(new());
        public static readonly Subject<GloveSensorData> TestSensorData = new();
        private void OnEnable()
        {
            // OnDisable disposes the previous container, so each enable starts with a fresh one.
            _subscriptions = new CompositeDisposable();
            // Each published map becomes its key list; for example, a map with three gloves yields
            // a three-item list, logs the error and is still forwarded.
            SensorDataByGlove.Select<Dictionary<ProfileGlove, Observable<GloveSensorData>>, List<ProfileGlove>>(x => x.Keys.ToList())
                .Do(x =>
                {
                    Debug.Log($"Active Gloves: [{string.Join(",", x)}]");
                    if (x.Count > MAX_GLOVES_SUPPORTED)
                    {
                        Debug.LogError($"More than {MAX_GLOVES_SUPPORTED} profile gloves detected: {string.Join(",", x)}, this may lead to unexpected behaviour.");
                    }
                })
                .Subscribe(x => ActiveGloves.OnNext(x))
                .AddTo(_subscriptions);
            // For each hand, every Update frame samples the latest BLE reading (observed on the
            // main context), paired with the latest connection flag, and drops it while
            // disconnected. WithLatestFrom emits nothing until both BLE streams have produced a
            // value, and a frame with no new packet re-emits the previous reading. Both hands are
            // merged into one stream.
            var leftSensorData = new[] { Handedness.LEFT, Handedness.RIGHT }.Select(h => Observable.EveryUpdate()
                .WithLatestFrom(BleManager.GloveSensorData(h).ObserveOn(Main.MainContext), (_, data) => data)
                .WithLatestFrom(BleManager.GloveState(h).Select(x => x.IsConnected), (sensorData, isConnected) => new { sensorData, isConnected })
                .Where(x => x.isConnected)
                .Select(x => x.sensorData)).Merge();
            R3.Observable.Merge(OpenSDKReceiver.SensorData, leftSensorData, TestSensorData)
                .Subscribe(x =>
                {
                    // A glove's first sample creates its subject and republishes the map before
                    // the sample is forwarded below. Subscribers that attach synchronously to the
                    // new map therefore also receive this first sample.
                    if (!ProfileGloveSensorDataInternal.ContainsKey(x.ProfileGlove))
                    {
                        ProfileGloveSensorDataInternal[x.ProfileGlove] = new Subject<GloveSensorData>();
                        Debug.Log($"New glove detected: {x.ProfileGlove}");
                        // Each republish builds a new dictionary with new Share wrappers over the
                        // same subjects, so observables from earlier maps keep receiving data.
                        SensorDataByGlove.OnNext(ProfileGloveSensorDataInternal.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.AsObservable().Share()));
                    }
                    ProfileGloveSensorDataInternal[x.ProfileGlove].OnNext(x);
                }).AddTo(_subscriptions);
        }
        private void OnDisable()
        {
            // The map is static and shared by every GloveManager. Clearing it and publishing an
            // empty map before the subscriptions go resets ActiveGloves to an empty list.
            ProfileGloveSensorDataInternal.Clear();
            SensorDataByGlove.OnNext(new Dictionary<ProfileGlove, Observable<GloveSensorData>>());
            _subscriptions.Dispose();
        }
    }
    /// <summary>
    /// Readonly stops reassigning the properties, but CapacitancesRaw keeps the caller's array
    /// reference, so its elements can still change.
    /// </summary>
    [Serializable]
    public readonly struct GloveSensorData : IGloveSensorData
    {
        public ProfileGlove ProfileGlove { get; }
        public int Timecode { get; }
        public int GloveSize { get; }
        public float[] CapacitancesRaw { get; }
        public GloveOrientation GloveOrientation { get; }
        public GloveSensorData(ProfileGlove profileGlove, int timecode, int gloveSize, float[] capacitancesRaw, GloveOrientation gloveOrientation)
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            GloveSize = gloveSize;
            CapacitancesRaw = capacitancesRaw;
            GloveOrientation = gloveOrientation;
        }
    }
    [Serializable]
    public struct HandSlider
    {
        public ProfileGlove ProfileGlove;
        public int Timecode;
        public SliderValues Values;
        public HandSlider(ProfileGlove profileGlove, int timecode, SliderValues values)
        {
            ProfileGlove = profileGlove;
            Timecode = timecode;
            Values = values;
        }
        /// <summary>
        /// For REV_G, the result is true only when the twelve listed sliders are all non-NaN; the
        /// Bend3 values and per-finger splays are not checked. REALITY always passes. Any other
        /// revision logs an error and also returns true.
        /// </summary>
        public readonly bool IsFromHandEngineCalibratedGlove()
        {
            var revision = this.ProfileGlove.Revision;
            return this.ProfileGlove.Revision switch
            {
                GloveRevision.REV_G => !float.IsNaN(Values.IndexBend1) && !float.IsNaN(Values.IndexBend2) && !float.IsNaN(Values.MiddleBend1) && !float.IsNaN(Values.MiddleBend2) && !float.IsNaN(Values.RingBend1) && !float.IsNaN(Values.RingBend2) && !float.IsNaN(Values.PinkyBend1) && !float.IsNaN(Values.PinkyBend2) && !float.IsNaN(Values.ThumbBend1) && !float.IsNaN(Values.ThumbBend2) && !float.IsNaN(Values.ThumbSplay) && !float.IsNaN(Values.GlobalSplay),
                GloveRevision.REALITY => true,
                _ => OnUnknownGloveRevision()
            };
            // Logs the revision captured at the start of the method.
            bool OnUnknownGloveRevision()
            {
                Debug.LogError($"IsFromHandEngineCalibratedGlove() not implemented for revision {revision}");
                return true;
            }
        }
    }

    [Serializable]
    public class Performer
    {
        public Performer(int performerId, string performerName, OpenSDKStaged isStaged)
        {
            this.performerId = performerId;
            this.performerName = performerName;
            this.isStaged = isStaged;
        }

        public int performerId;
        public string performerName;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        public OpenSDKStaged isStaged = OpenSDKStaged.UNKNOWN;
    }

    public struct NumberState
    {
        public int Number;
        public NumberStatus Status;
        public NumberState(int number, NumberStatus status)
        {
            Number = number;
            Status = status;
        }
    }
    /// <summary>
    /// A state is either success or an error carrying a message; NumberState pairs one of these
    /// with its number.
    /// </summary>
    public abstract record NumberStatus;
    public sealed record NumberStatusSuccess : NumberStatus;
    public sealed record NumberStatusError(string Message) : NumberStatus;

    public struct AnimationBoneRotationFrame
    {
        public List<AnimationBoneRotation> boneRotations;
        public int timecode;
        public AnimationBoneRotationFrame(List<AnimationBoneRotation> boneRotations, int timecode)
        {
            this.boneRotations = boneRotations;
            this.timecode = timecode;
        }
    }

    [Serializable]
    public struct SliderValues
    {
        public float ThumbBend1;
        public float ThumbBend2;
        public float ThumbBend3;
        public float ThumbSplay;
        public float IndexBend1;
        public float IndexBend2;
        public float IndexBend3;
        public float MiddleBend1;
        public float MiddleBend2;
        public float MiddleBend3;
        public float RingBend1;
        public float RingBend2;
        public float RingBend3;
        public float PinkyBend1;
        public float PinkyBend2;
        public float PinkyBend3;
        public float GlobalSplay;
        public float IndexSplay;
        public float MiddleSplay;
        public float RingSplay;
        public float PinkySplay;

        /// <summary>
        /// Every argument defaults to 0, so a named call such as indexBend1: 0.5f sets that slider
        /// and leaves the other twenty at zero.
        /// </summary>
        public SliderValues(float thumbBend1 = 0, float thumbBend2 = 0, float thumbBend3 = 0, float thumbSplay = 0, float indexBend1 = 0, float indexBend2 = 0, float indexBend3 = 0, float middleBend1 = 0, float middleBend2 = 0, float middleBend3 = 0, float ringBend1 = 0, float ringBend2 = 0, float ringBend3 = 0, float pinkyBend1 = 0, float pinkyBend2 = 0, float pinkyBend3 = 0, float globalSplay = 0, float indexSplay = 0, float middleSplay = 0, float ringSplay = 0, float pinkySplay = 0)
        {
            ThumbBend1 = thumbBend1;
            ThumbBend2 = thumbBend2;
            ThumbBend3 = thumbBend3;
            ThumbSplay = thumbSplay;
            IndexBend1 = indexBend1;
            IndexBend2 = indexBend2;
            IndexBend3 = indexBend3;
            MiddleBend1 = middleBend1;
            MiddleBend2 = middleBend2;
            MiddleBend3 = middleBend3;
            RingBend1 = ringBend1;
            RingBend2 = ringBend2;
            RingBend3 = ringBend3;
            PinkyBend1 = pinkyBend1;
            PinkyBend2 = pinkyBend2;
            PinkyBend3 = pinkyBend3;
            GlobalSplay = globalSplay;
            IndexSplay = indexSplay;
            MiddleSplay = middleSplay;
            RingSplay = ringSplay;
            PinkySplay = pinkySplay;
        }
    }


    /// <summary>
    /// Concrete non-generic subclasses give Unity a serializable type for each event payload, so
    /// they can be wired in the inspector.
    /// </summary>
    [Serializable]
    public class BoneRotationUnityEvent : UnityEngine.Events.UnityEvent<AnimationBoneRotation> { }
    [Serializable]
    public class BoneFrameUnityEvent : UnityEngine.Events.UnityEvent<AnimationBoneRotationFrame> { }
    [Serializable]
    public class HandSliderUnityEvent : UnityEngine.Events.UnityEvent<HandSlider> { }

    /// <summary>
    /// Bundles a dongle's id and firmware version with the OpenSDK version status.
    /// </summary>
    [Serializable]
    public struct DeviceDongleStatus
    {
        public DeviceDongleStatus(string dongleId, string firmwareVersion, OpenSDKVersionStatus versionStatus)
        {
            this.dongleId = dongleId;
            this.firmwareVersion = firmwareVersion;
            this.versionStatus = versionStatus;
        }

        public string dongleId;
        public string firmwareVersion;
        public OpenSDKVersionStatus versionStatus;
    }

}
