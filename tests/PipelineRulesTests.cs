/*
 * Unit tests for four pipeline pieces: the lifecycle hooks of a behaviour base class, joystick
 * deadzone and D-pad snapping, OSC message encoding, and feature flag selection by product name.
 * Tests that create a behaviour destroy it afterwards, in a finally block where one is used, so
 * another instance can be built later.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Text;
using CytaZo.Pipeline;
using Xunit;

namespace CytaZo.Tests
{
    public class PipelineRulesTests
    {
        /// <summary>
        /// Records each hook's name so the test can compare the exact order in which the hooks ran.
        /// </summary>
        private class Recorder : SsBehaviourSingleton<Recorder>
        {
            public readonly List<string> Calls = new();
            protected override void OnAwake() => Calls.Add("Awake");
            protected override void OnEnable() => Calls.Add("Enable");
            protected override void OnStart() => Calls.Add("Start");
            protected override void OnUpdate() => Calls.Add("Update");
            protected override void OnDisable() => Calls.Add("Disable");
            protected override void OnDestroy() => Calls.Add("Destroy");
        }

        [Fact]
        public void SsBehaviour_RunsHooksInUnityOrder_AndOnlyWhileEnabled()
        {
            // Created disabled, so Awake runs but the first Start and Update record nothing; while
            // r exists, building a second instance throws.
            var r = new Recorder { Enabled = false };
            Assert.Throws<Exception>(() => new Recorder());

            r.Awake();
            r.Start();
            r.Update();
            r.Enabled = true;
            r.Start();
            // The repeated Start records nothing, because the expected list holds a single
            // "Start".
            r.Start();
            r.Update();
            // Destroy on an enabled instance records Disable then Destroy, and the Update after it
            // records nothing.
            r.Destroy();
            r.Update();

            Assert.Equal(new[] { "Awake", "Enable", "Start", "Update", "Disable", "Destroy" }, r.Calls);
            // Once r is destroyed a new instance can be constructed; it is destroyed at once too.
            new Recorder().Destroy();
        }

        [Fact]
        public void ModelPostProcessing_AppliesDeadzoneOutsideDpadMode_AndSnapsToDominantAxisInIt()
        {
            var post = new ModelPostProcessing();
            try
            {
                post.SetDeadzoneRadius(Handedness.LEFT, 0.2f);
                post.SetDpadMode(Handedness.LEFT, false);
                // The stick (0.1, 0.15) has length about 0.18, inside the 0.2 radius, so it
                // becomes zero; (0.3, 0.1) has length about 0.32 and passes unchanged.
                Assert.Equal(Vector2.Zero, Process(post, new Vector2(0.1f, 0.15f), post.HandleJoystickDeadzone));
                Assert.Equal(new Vector2(0.3f, 0.1f), Process(post, new Vector2(0.3f, 0.1f), post.HandleJoystickDeadzone));

                post.SetDpadMode(Handedness.LEFT, true);
                // In D-pad mode the deadzone step leaves even a small stick untouched.
                Assert.Equal(new Vector2(0.1f, 0.15f), Process(post, new Vector2(0.1f, 0.15f), post.HandleJoystickDeadzone));
                // The larger component wins: |-0.6| > 0.3 gives (0, -1); the tie at 0.5 in the
                // next line goes to x.
                Assert.Equal(new Vector2(0, -1), Process(post, new Vector2(0.3f, -0.6f), post.HandleDpadMode));
                Assert.Equal(new Vector2(1, 0), Process(post, new Vector2(0.5f, 0.5f), post.HandleDpadMode));
                Assert.Equal(Vector2.Zero, Process(post, Vector2.Zero, post.HandleDpadMode));
            }
            finally
            {
                post.Destroy();
            }
        }

        /// <summary>
        /// Wraps the stick in a fresh left-hand state, runs one step and returns the resulting
        /// axes.
        /// </summary>
        private static Vector2 Process(ModelPostProcessing post, Vector2 stick,
            Func<ControllerInputState, Handedness, ControllerInputState> step)
        {
            var state = new ControllerInputState();
            state.SetButtonState(ControllerButton.JOYSTICK_AXES, stick);
            return step(state, Handedness.LEFT).GetButtonState(ControllerButton.JOYSTICK_AXES).Axes;
        }

        [Fact]
        public void OscMessage_EncodesPaddedStringsTagsAndBigEndianNumbers()
        {
            // Strings end in a null and are padded to 4 bytes, so "/v1/x" becomes 8 bytes and
            // ",ifs" becomes 8. Numbers are big-endian: 1 is 00 00 00 01 and 2.5f is 40 20 00 00.
            var bytes = OscMessage.Construct("/v1/x", 1, 2.5f, "ab");

            var expected = new List<byte>();
            expected.AddRange(Encoding.ASCII.GetBytes("/v1/x\0\0\0"));
            expected.AddRange(Encoding.ASCII.GetBytes(",ifs\0\0\0\0"));
            expected.AddRange(new byte[] { 0, 0, 0, 1 });
            expected.AddRange(new byte[] { 0x40, 0x20, 0, 0 });
            expected.AddRange(Encoding.ASCII.GetBytes("ab\0\0"));
            Assert.Equal(expected, bytes);
            // A double argument has no tag here, so construction throws.
            Assert.ThrowsAny<Exception>(() => OscMessage.Construct("/v1/x", 1.0));
        }

        [Theory]
        [InlineData("CytaZo App for SteamVR", BuildType.STEAM_VR, false)]
        [InlineData("XR Train INTERNAL", BuildType.XR_TRAIN, true)]
        [InlineData("Some Other Product", BuildType.XR_HEADLESS, false)]
        public void FeatureFlagsManager_PicksBuildTypeAndInternalFromProductName(string productName, BuildType buildType, bool isInternal)
        {
            var manager = new FeatureFlagsManager();
            try
            {
                manager.Initialise(productName);
                Assert.Equal(buildType, FeatureFlagsManager.BuildType);
                // The flags must equal the registry entry for that build type, with only Internal
                // changed.
                Assert.Equal(FeatureFlagsRegistry.Get(buildType) with { Internal = isInternal }, FeatureFlagsManager.Flags.Value);
            }
            finally
            {
                manager.Destroy();
            }
        }
    }
}
