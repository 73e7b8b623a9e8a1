// Stand-in for the app's Unity scene (scenes are not written): the GameObjects and components the
// scene holds, with the inspector values the code needs, loaded as Unity loads a scene with Main
// first in the Script Execution Order.
using System.Collections.Generic;
using System.Reflection;
using CytaZo.CompanionApp.Models;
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
            // OpenGloves slider settings: the sliders run 0..1 (SliderCalculator's angle ranges), as
            // do the driver's flexion and splay (REV_G's splay is capped at 1), and InputData's example
            // sends an index splay of 0.8 as 0.8 before the curl fade (a 0..1 splay range): so every
            // scale is 1, every offset 0 and each finger's splay range 0..1. The pinch and pinky-touch
            // presets replace the sliders while those are held; the code gives no numbers, so each is
            // the thumb curled across to the half-curled index, or to the curled pinky.
            var sliderSettings = new OpenGloveSliderSettings(1, 1, 1, 1, 1, 1, 0, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1);
            var openGloves = new GameObject("OpenGloves").AddComponent<OpenGloveManager>();
            Set(openGloves, "_sliderSettingsReality", sliderSettings);
            Set(openGloves, "_sliderSettingsRevG", sliderSettings);
            openGloves.IndexTouchSliderValues = new SliderValues(thumbBend1: 0.5f, thumbBend2: 0.4f, thumbBend3: 0.3f, thumbSplay: 0.5f,
                indexBend1: 0.5f, indexBend2: 0.5f, indexBend3: 0.3f);
            openGloves.PinkyTouchSliderValues = new SliderValues(thumbBend1: 0.9f, thumbBend2: 0.5f, thumbBend3: 0.3f, thumbSplay: 0.9f,
                pinkyBend1: 0.7f, pinkyBend2: 0.6f, pinkyBend3: 0.4f);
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
            // Its tooltip: the production settings are OpenGloveManager's.
            Set(hands, "_sliderSettings", sliderSettings);

            // The developer view of the articulation lookup's cells, the fingertips and the
            // capacitances, drawn under each hand rig, all three on. Its cell prefabs are assets,
            // kept under an inactive holder. The capacitance cells plot three sensors of the thumb,
            // the index and the middle finger (ArticulationUtils' bend sensors) as a point; the code
            // names none. None is past 15: a Studio glove (REV_G) has 16 sensors.
            var prefabs = new GameObject("Debug Cell Prefabs");
            prefabs.SetActive(false);
            var articulationCell = new GameObject("ArticulationDebugCell");
            articulationCell.transform.parent = prefabs.transform;
            articulationCell.AddComponent<MeshRenderer>();
            var articulationCellPrefab = articulationCell.AddComponent<ArticulationDebugCell>();
            Set(articulationCellPrefab, "_min", Color.blue);
            Set(articulationCellPrefab, "_max", Color.red);
            Set(articulationCellPrefab, "_countForMaxColor", 60);
            var capacitanceCell = new GameObject("CapacitanceDebugCell");
            capacitanceCell.transform.parent = prefabs.transform;
            capacitanceCell.AddComponent<MeshRenderer>();
            var capacitanceCellPrefab = capacitanceCell.AddComponent<CapacitanceDebugCell>();
            var debug = new GameObject("Articulation And Capacitances Debug").AddComponent<ArticulationAndCapacitancesDebugVisualiser>();
            Set(debug, "_shouldDrawCells", true);
            Set(debug, "_shouldShowTipPositions", true);
            Set(debug, "_shouldDrawCapacitances", true);
            Set(debug, "_articulationCellPrefab", articulationCellPrefab);
            Set(debug, "_capacitanceCellPrefab", capacitanceCellPrefab);
            Set(debug, "_sensorsIndicesToDisplay", new List<UnityEngine.Vector3Int> { new(0, 1, 2), new(9, 10, 11), new(13, 14, 15) });
            Set(debug, "_handsAndTips", SerializableDictionary<Handedness, HandAndTips>.FromDictionary(new Dictionary<Handedness, HandAndTips>
            {
                { Handedness.LEFT, DebugHand(leftHand, Handedness.LEFT) },
                { Handedness.RIGHT, DebugHand(rightHand, Handedness.RIGHT) },
            }));
        }

        /// <summary>
        /// A hand rig's debug containers and a sphere for each fingertip, under the rig.
        /// </summary>
        private static HandAndTips DebugHand(GameObject rig, Handedness handedness)
        {
            GameObject Child(string name)
            {
                var child = new GameObject(name);
                child.transform.parent = rig.transform;
                return child;
            }

            var tips = new Dictionary<Bone, GameObject>();
            foreach (var tip in new[] { Bone.ThumbTip, Bone.IndexTip, Bone.MiddleTip, Bone.RingTip, Bone.LittleTip })
                tips[tip] = Child(tip + " Sphere");
            return new HandAndTips
            {
                Hand = rig, Handedness = handedness, TipSpheres = SerializableDictionary<Bone, GameObject>.FromDictionary(tips),
                CellContainer = Child("Articulation Cells"), CapacitancesContainer = Child("Capacitance Cells"),
            };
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
