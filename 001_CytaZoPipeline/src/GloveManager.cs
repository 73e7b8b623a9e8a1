using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using R3;

namespace CytaZo.Pipeline
{
    // GloveManager acts as a central hub for managing connections to gloves/sensor data streams.
    //
    // As a 'virtual' class we cant use a staticly assigned singleton, so we use
    // the singleton-from-scene pattern to ensure that only one instance of
    // GloveManager exists, which we can access from anywhere in the application.
    public class GloveManager : SsBehaviourSingleton<GloveManager>
    {
        // Internal state
        public const int MAX_GLOVES_SUPPORTED = 2;
        /// <summary>
        /// Maps each glove to the subject its consumers see; membership here, not in
        /// _gloveResources, decides whether a reading opens a new glove.
        /// </summary>
        readonly ConcurrentDictionary<ProfileGlove, Subject<GloveSensorData>> _profileGloveSensorDataInternal = new();
        readonly List<Observable<GloveSensorData>> _inputSensorData = new();
        /// <summary>
        /// Holds the bounded queue (and, in threaded mode, the thread) per glove; entries are added
        /// and removed together with _profileGloveSensorDataInternal.
        /// </summary>
        readonly ConcurrentDictionary<ProfileGlove, GloveResources> _gloveResources = new();
        readonly CompositeDisposable _subscriptions = new();

        /// <summary>
        /// Buffer size 1 means a late subscriber gets only the latest glove-to-stream map, which is
        /// enough to know the current gloves.
        /// </summary>
        public static readonly ReplaySubject<Dictionary<ProfileGlove, Observable<GloveSensorData>>> SensorDataByGlove = new(bufferSize: 1);
        /// <summary>
        /// Starts with an empty list so subscribers always have a value before any glove appears.
        /// </summary>
        public static readonly BehaviorSubject<List<ProfileGlove>> ActiveGloves = new(new List<ProfileGlove>());

        // We have two sources of sensor data, either through the Android Service, or through the Test Console.
        // Any incoming sensor data via the Glove Stream Manager is also added to the input sensor data list.
        public static readonly Subject<GloveSensorData> TestSensorData = new();

        public GloveManager() : base()
        {
            Logger.Log("GloveManager Created");
            // Both default sources are added in the constructor, so OnEnable finds them even
            // before any extra stream is registered.
            _inputSensorData.Add(PipelineMain.AndroidServiceSensorData);
            _inputSensorData.Add(TestSensorData);
        }

        public void RegisterSensorDataStream(Observable<GloveSensorData> sensorData)
        {
            // Every registration rebuilds all subscriptions, so the merge in
            // SetupSensorDataByGlove includes the new stream.
            _inputSensorData.Add(sensorData);
            SetupSensorSubscriptions();
        }

        // Manages whether each glove subscription should execute on its own thread or not.
        // If TRUE: GloveMamanger will create a new thread for each glove when connected, and cleanup the thread on disconnect.
        // If FALSE: All data is added to a queue, and we consume the queue within the update thread.
        static readonly bool ShouldEachGloveStreamOnItsOwnThread = false;


        void SetupSensorSubscriptions()
        {
            // Clearing first drops the previous merge and update loops so readings are not routed
            // twice after a rebuild.
            _subscriptions.Clear();

            // Known gloves are removed so their queues and drain loops are recreated by the next
            // reading under the new subscriptions.
            ShutdownGloveThreads();

            SetupActiveGloves();

            SetupSensorDataByGlove();

            SetupGloveFrequencyWarnings();
        }

        //  We want to know which gloves are active ASAP. This will push the updated
        // list of active gloves to the ActiveGloves subject whenever doing things
        // like toggling visibility.
        void SetupActiveGloves()
        {
            SensorDataByGlove
                .Select(x => x.Keys.ToList())
                .Do(gloves =>
                {
                    Logger.Log($"Active Gloves: [{string.Join(",", gloves)}]");
                    if (gloves.Count > MAX_GLOVES_SUPPORTED)
                    {
                        Logger.LogError(
                            $"More than {MAX_GLOVES_SUPPORTED} profile gloves detected: {string.Join(",", gloves)}, this may lead to unexpected behaviour.");
                    }
                })
                .Subscribe(gloves => ActiveGloves.OnNext(gloves))
                .AddTo(_subscriptions);
        }
        
        
        private const int LOG_DROPPED_PACKETS_INTERVAL_SECONDS = 10;
        private const int MAX_GLOVE_SENSOR_DATA_QUEUE_SIZE = 2;

        // Handles observing multiple sensor data streams and routing them to the appropriate gloves.
        //
        // This handles merging all input streams, and routing data to the appropriate glove subjects based on ProfileGlove.
        //
        // Creates a thread per consumer of the glove sensor data, and a queue for buffering sensor data
        //
        // Cleans up threads and queues when a glove is disconnected.
        CancellationTokenSource _gloveEmissionCancellationToken;

        void SetupSensorDataByGlove()
        {
            // A fresh token per setup; the old one is only cancelled and disposed in
            // ShutdownGloveThreads.
            _gloveEmissionCancellationToken = new CancellationTokenSource();

            Observable
                .Merge(_inputSensorData)
                .Subscribe(data =>
                {
                    var profileGlove = data.ProfileGlove;

                    // Only the first reading from an unknown glove creates resources; later
                    // readings go straight to its queue.
                    if (!_profileGloveSensorDataInternal.ContainsKey(profileGlove))
                    {
                        // Remove any existing gloves with the same handedness before adding the new one
                        RemoveDifferentGlovesWithSameHandedness(profileGlove);

                        var subject = new Subject<GloveSensorData>();
                        _profileGloveSensorDataInternal[profileGlove] = subject;

                        // Capacity 2 keeps latency low: a slow consumer sees at most two pending
                        // readings, and older ones are dropped.
                        var queue = new BlockingCollection<GloveSensorData>(MAX_GLOVE_SENSOR_DATA_QUEUE_SIZE);

                        if (ShouldEachGloveStreamOnItsOwnThread)
                        {
                            // Captured copy used by the thread's log lines and name.
                            var glove = profileGlove;
                            var thread = new Thread(() =>
                            {
                                try
                                {
                                    // Blocks until an item arrives, the token is cancelled (throws
                                    // OperationCanceledException), or CompleteAdding is called on
                                    // glove removal (the loop ends normally).
                                    foreach (var item in queue.GetConsumingEnumerable(_gloveEmissionCancellationToken.Token))
                                    {
                                        if (_gloveEmissionCancellationToken.IsCancellationRequested)
                                        {
                                            break;
                                        }
                                        subject.OnNext(item);
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    Logger.Log($"Thread for glove {glove} cancelled.");
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError($"Thread for glove {glove} thrown: {e}");
                                }
                                Logger.Log($"Thread for glove {glove} stopped.");
                            })
                            {
                                Name = $"GloveThread-{glove}",
                                IsBackground = true,
                                Priority = ThreadPriority.Highest
                            };

                            thread.Start();
                            _gloveResources[profileGlove] = new GloveResources { Queue = queue, Thread = thread };
                            Logger.Log($"New glove detected: {profileGlove}, thread started: {thread.ManagedThreadId}");
                        }
                        else
                        {
                            // Drains on each frame update so subscribers receive data on the
                            // update thread; this subscription stays until _subscriptions is
                            // cleared, even after the glove is removed.
                            TimeManager.EveryUpdate
                                .Subscribe(_ =>
                                {
                                    if (_gloveEmissionCancellationToken.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    // Drains everything queued since the last frame, at most
                                    // MAX_GLOVE_SENSOR_DATA_QUEUE_SIZE items.
                                    while (queue.TryTake(out var item))
                                    {
                                       subject.OnNext(item); 
                                    }
                                })
                                .AddTo(_subscriptions);

                            _gloveResources[profileGlove] = new GloveResources { Queue = queue };
                        }

                        // Always emit the current set of available streams on any diff
                        SensorDataByGlove.OnNext(_profileGloveSensorDataInternal.ToDictionary(kvp => kvp.Key, kvp => (Observable<GloveSensorData>)kvp.Value.AsObservable().Share()));
                    }

                    // Runs for every reading, including the first one from a new glove, after its
                    // resources exist.
                    AddLatestDroppingOldest(data, _gloveResources[profileGlove]);
                })
                .AddTo(_subscriptions);

            // Periodically log whether we're dropping data
            Observable
                .Interval(TimeSpan.FromSeconds(LOG_DROPPED_PACKETS_INTERVAL_SECONDS))
                .Subscribe(_ =>
                {
                    // Copying to a list keeps the loop stable while gloves are added or removed on
                    // other threads.
                    var entries = _gloveResources.ToList();
                    foreach (var entry in entries)
                    {
                        if (entry.Value.DroppedPackets <= 0)
                        {
                            continue;
                        }

                        Logger.Log($"Dropped {entry.Value.DroppedPackets} packets for glove {entry.Key} in the last {LOG_DROPPED_PACKETS_INTERVAL_SECONDS} seconds.");
                        // Reset without Interlocked, so an increment racing with this line can be
                        // lost from the count.
                        entry.Value.DroppedPackets = 0;
                    }
                })
                .AddTo(_subscriptions);
        }

        void RemoveDifferentGlovesWithSameHandedness(ProfileGlove glove)
        {
            var gloves = _profileGloveSensorDataInternal.Keys
                .Where(g => g != glove && g.Handedness == glove.Handedness)
                .ToList();

            foreach (var g in gloves)
            {
                RemoveGlove(g);
            }
        }

        void RemoveGlove(ProfileGlove glove)
        {
            Logger.Log($"Removing glove {glove}");

            _profileGloveSensorDataInternal.TryRemove(glove, out var subject);
            // Completing the subject ends each consumer's stream for the replaced glove.
            subject?.OnCompleted();
            if (_gloveResources.TryRemove(glove, out var gloveResources))
            {
                // Ends a threaded consumer's loop normally; in update mode further TryAdd calls on
                // this queue fail.
                gloveResources.Queue.CompleteAdding();
            }
            
        }

        // Adds the data to the queue, dropping old data if the queue is full
        void AddLatestDroppingOldest(GloveSensorData data, GloveResources gloveResources)
        {
            // Loops because another producer can refill the queue between the take and the retry;
            // each pass drops one old reading and counts it.
            while (!gloveResources.Queue.TryAdd(data))
            {
                gloveResources.Queue.TryTake(out _); // drop oldest data if queue full
                Interlocked.Increment(ref gloveResources.DroppedPackets);
            }

        }

        protected override void OnEnable()
        {
            Logger.Log($"GloveManager OnEnable with {_inputSensorData.Count} input streams");

            // Subscriptions are rebuilt here because OnDisable clears them.
            SetupSensorSubscriptions();
        }

        // Used for notifying the user when a glove isn't emitting at the expected frequency
        const int ACCEPTABLE_FREQUENCY_DEVIATION = 1;
        const int FREQUENCY_WARNING_INTERVAL_SECONDS = 10;
        void SetupGloveFrequencyWarnings()
        {
            ActiveGloves
                .Select(gloves => Observable.Merge(
                        gloves.Select(glove => GloveFrequency(glove)
                                .ThrottleLast(TimeSpan.FromSeconds(FREQUENCY_WARNING_INTERVAL_SECONDS))
                                .Do((frequency) =>
                                {
                                    // Every glove is checked against the REALITY revision's rate,
                                    // whatever its actual revision.
                                    var glove_revision = GloveRevision.REALITY;
                                    var expected_frequency = GloveInformation.RevisionInfo[glove_revision].Frequency;
                                    // With a deviation of 1 and an expected rate of 60Hz, for
                                    // example, anything from 59 to 61Hz passes silently.
                                    if (frequency < expected_frequency - ACCEPTABLE_FREQUENCY_DEVIATION ||
                                        frequency > expected_frequency + ACCEPTABLE_FREQUENCY_DEVIATION)
                                    {
                                        Logger.LogWarning(
                                            $"Reality glove {glove} is sending at {frequency}Hz, expected {expected_frequency}Hz.");
                                    }
                                })
                            )
                        )
                    )
                .Switch()
                .Subscribe()
                .AddTo(_subscriptions);
        }

        protected override void OnDisable()
        {
            // Publishes an empty map so ActiveGloves and GloveFrequency see every glove disappear,
            // while the subscription that forwards it to ActiveGloves still stands.
            SensorDataByGlove.OnNext(new Dictionary<ProfileGlove, Observable<GloveSensorData>>());

            _subscriptions.Clear();

            // Must run after clearing subscriptions so no new glove resources get created while
            // shutting down.
            ShutdownGloveThreads();

            // Input streams are kept, so after re-enable the default sources and every registered
            // stream are merged again.
            _profileGloveSensorDataInternal.Clear();
        }

        void ShutdownGloveThreads()
        {
            if (_gloveEmissionCancellationToken is null)
            {
                // Already shut down
                return;
            }

            Logger.Log($"Shutting down glove threads...");

            // Cancelling first makes threads and update loops stop emitting before the subjects
            // complete.
            _gloveEmissionCancellationToken.Cancel();

            foreach (var kvp in _gloveResources)
            {
                RemoveGlove(kvp.Key);
            }

            // RemoveGlove already removes entries; Clear covers any added during the loop.
            _gloveResources.Clear();

            _gloveEmissionCancellationToken.Dispose();
            _gloveEmissionCancellationToken = null;

            Logger.Log($"All glove threads shut down cleanly.");
        }

        // Keeps track of the current thread for a glove stream, so that we can log which thread
        // is processing the stream.
        class GloveResources
        {
            public Thread Thread;
            public BlockingCollection<GloveSensorData> Queue;
            /// <summary>
            /// A public field so Interlocked.Increment can take it by reference.
            /// </summary>
            public int DroppedPackets;
        }
        

        // Used for notifying the user when a glove isn't emitting at the expected frequency.
        private const float FREQUENCY_WINDOW_SECONDS = 1f;
        /// <summary>
        /// Counts readings in the last FREQUENCY_WINDOW_SECONDS; with a 1s window, readings at 0.0,
        /// 0.4, 0.8 and 1.2s give 3 at 1.2s because 0.0 is older than 1s.
        /// </summary>
        public static Observable<int> GloveFrequency(ProfileGlove glove) =>
            SensorDataByGlove
                .Where(dict => dict.ContainsKey(glove))
                .Select(dict => dict[glove])
                .Switch()
                .Select(_ => TimeManager.TimeSinceStartup)
                .Scan(new Queue<float>(), (timestamps, now) =>
                {
                    timestamps.Enqueue(now);
                    while (timestamps.Count > 0 && now - timestamps.Peek() > FREQUENCY_WINDOW_SECONDS)
                    {
                        timestamps.Dequeue();
                    }

                    return timestamps;
                })
                .Select(queue => queue.Count);
    }

}
