using System;
using System.Runtime.InteropServices;
using CytaZo.CompanionApp.Models;
using CytaZo.Pipeline;
using Xunit;

namespace CytaZo.Tests
{
    /// <summary>
    /// Rules of the app shell (part 002) that the pipeline and the OpenGloves driver rely on.
    /// </summary>
    public class ShellTests
    {
        [Fact]
        public void InputData_MarshalsToTheDriversPipeLayout()
        {
            var sliders = new SliderValues { ThumbBend1 = 0.25f, PinkyBend3 = 0.5f, PinkySplay = 0.75f };
            var input = new InputData(sliders, isCalibrating: true);

            Assert.Equal(124, Marshal.SizeOf<InputData>());
            var bytes = new byte[124];
            var ptr = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.StructureToPtr(input, ptr, false);
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            // 20 flexion floats (4 per digit), 5 splay floats, joyX, joyY, 8 one-byte bools, trgValue, grabValue.
            Assert.Equal(0.25f, BitConverter.ToSingle(bytes, 0));
            Assert.Equal(0.5f, BitConverter.ToSingle(bytes, 19 * 4));
            Assert.Equal(0.75f, BitConverter.ToSingle(bytes, 80 + 4 * 4));
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1 }, bytes[108..116]);
        }

        [Fact]
        public void InputData_RealityGlove_ScalesBendsAndFadesSplayAsTheFingerCurls()
        {
            var settings = new OpenGloveSliderSettings { FingerProximalScaling = 2f, IndexSplayMin = 0f, IndexSplayMax = 1f };
            var sliders = new SliderValues { IndexBend1 = 0.75f, IndexSplay = 0.8f };

            var input = new InputData(sliders, new ControllerInputState(), settings, false, GloveRevision.REALITY);

            Assert.Equal(1.5f, input.flexion[5]);
            Assert.Equal(0.2f, input.splay[1], 5);
        }

        [Fact]
        public void GloveState_UuidString_WritesTheAddressMostSignificantByteFirst()
        {
            Assert.Equal("0A:0B:0C:0D:0E:0F", new GloveState { Uuid = 0x0A0B0C0D0E0F }.UuidString);
        }

        [Fact]
        public void OutputDeserializer_ReadsAHapticRequestAfterItsTypeTag()
        {
            var bytes = new byte[16];
            BitConverter.GetBytes((int)OutputDataType.Haptic).CopyTo(bytes, 0);
            BitConverter.GetBytes(0.2f).CopyTo(bytes, 4);
            BitConverter.GetBytes(160f).CopyTo(bytes, 8);
            BitConverter.GetBytes(0.5f).CopyTo(bytes, 12);

            var output = OutputDeserializer.Deserialize(bytes);

            Assert.Equal(OutputDataType.Haptic, output.type);
            Assert.Equal(0.2f, output.data.haptic_data.duration);
            Assert.Equal(0.5f, output.data.haptic_data.amplitude);
        }
    }
}
