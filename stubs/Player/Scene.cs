// Stand-in for the app's Unity scene (scenes are not written): the GameObjects and components the
// scene holds, with the inspector values the code needs, loaded as Unity loads a scene with Main
// first in the Script Execution Order.
using System.Collections.Generic;
using System.Reflection;
using CytaZo.Pipeline;
using CytaZo.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.Player
{
    public class Scene
    {
        private readonly List<UIDocument> _documents = new();

        /// <summary>
        /// The screen: the root of each UI document, in drawing order.
        /// </summary>
        public IEnumerable<VisualElement> Roots
        {
            get
            {
                foreach (var document in _documents) yield return document.rootVisualElement;
            }
        }

        public void Load()
        {
            PlayerLoopHost.LoadScene(Build, typeof(Main));
        }

        private void Build()
        {
            var leftHand = Rig("WaveRig_L");
            var rightHand = Rig("WaveRig_R");
            var userCamera = HandCamera("Hand Camera", ViewportType.USER);
            var articulationCamera = HandCamera("Articulation Hand Camera", ViewportType.ARTICULATION);

            var main = new GameObject("Main").AddComponent<Main>();
            Set(main, "_handCameras", new[] { userCamera, articulationCamera });
            Set(main, "_hands", new[] { leftHand, rightHand });

            var ui = new GameObject("UI Document");
            _documents.Add(ui.AddComponent<UIDocument>());
            var menu = ui.AddComponent<MainMenu>();
            Set(menu, "_styleSheet", new StyleSheet());
            Set(menu, "_iconsStyleSheet", new StyleSheet());
            ui.AddComponent<WindowSizeEmitter>();
            ui.AddComponent<FPSGraph>();

            new GameObject("Bluetooth").AddComponent<BleManager>();
            new GameObject("OpenGloves").AddComponent<OpenGloveManager>();
            new GameObject("SteamVR Trackers").AddComponent<TrackerManager>();
            new GameObject("VMC Streaming").AddComponent<VmcStreaming>();
            // Clap tuning, within its [Range]s, for frames at the gloves' 60 Hz with the accelerometer
            // in m/s^2 (about 9.8 at rest, on the glove's y axis when the palm is down): a clap is
            // both magnitudes, smoothed over 3 frames, over 20 (about 2 g, above rest and ordinary
            // moves) in at least 2 of the last 15 frames (a quarter second), with the gloves' y axes
            // within about 45 degrees of opposite (palms facing) all that time; then at most one
            // clap per half second (one clap's jolt counts once), and three claps in two seconds make
            // a sequence. The peak settings are for HasPeaksSynchronized, which nothing calls.
            var clap = new GameObject("Clap Detector").AddComponent<ClapDetector>();
            Set(clap, "_vectorUsedForDetectingAllignment", new UnityEngine.Vector3(0, 1, 0));
            Set(clap, "_facingAlignmentThreshold", 0.7f);
            Set(clap, "_accelerationMagnitudeThreshold", 20f);
            Set(clap, "_bufferCount", 15);
            Set(clap, "_bufferThreshold", 2);
            Set(clap, "_maxAverageBeforeAndAfterPeak", 15f);
            Set(clap, "_leftRightPeakMaxDistance", 3);
            Set(clap, "_throttleTimeInMilliseconds", 500f);
            Set(clap, "ClapCountRequiredForSequence", 3f);
            Set(clap, "_clapSequenceTimeWindowInMilliseconds", 2000f);
            Set(clap, "_accelerationSmoothingBuffer", 3);
            new GameObject("Hand Engine").AddComponent<OpenSDKReceiver>();
            new GameObject("Analytics").AddComponent<AnalyticsManager>();
            new GameObject("Audio").AddComponent<AudioManager>();

            var hands = new GameObject("Hands").AddComponent<HandArticulationApplicator>();
            Set(hands, "_leftHand", leftHand);
            Set(hands, "_rightHand", rightHand);
        }

        /// <summary>
        /// A plain hand rig: one GameObject per joint, named and nested as ViveWaveJointMapping's
        /// paths say, placed at the idle pose. No art.
        /// </summary>
        private static GameObject Rig(string name)
        {
            var hand = name.EndsWith("L") ? Handedness.LEFT : Handedness.RIGHT;
            var idle = DefaultIdlePose.BONE_TRANSFORMS[hand].Transforms;
            var rig = new GameObject(name);
            var joints = new Dictionary<string, Transform> { { "", rig.transform } };
            foreach (var (path, bone) in ViveWaveJointMapping.TransformPathToBone)
            {
                var parent = path.Substring(0, path.LastIndexOf('/'));
                var joint = new GameObject(path.Substring(parent.Length + 1));
                joint.transform.parent = joints[parent];
                var p = idle[bone].Position;
                var r = idle[bone].Rotation;
                joint.transform.localPosition = new UnityEngine.Vector3(p.X, p.Y, p.Z);
                joint.transform.localRotation = new UnityEngine.Quaternion(r.X, r.Y, r.Z, r.W);
                joint.AddComponent<MeshRenderer>();
                joints[path] = joint.transform;
            }
            return rig;
        }

        private static GameObject HandCamera(string name, ViewportType viewportType)
        {
            var camera = new GameObject(name);
            camera.AddComponent<Camera>();
            Set(camera.AddComponent<HandViewportRenderTextures>(), "_viewportType", viewportType);
            return camera;
        }

        /// <summary>
        /// Sets an inspector field, as a scene file would.
        /// </summary>
        private static void Set(object component, string field, object value) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
                .SetValue(component, value);
    }
}
