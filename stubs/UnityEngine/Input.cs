// Stand-in for Unity's Input and KeyCode: a key is down for the one frame after the host presses it
// (PlayerLoopHost.PressKey).
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the code reads, and the arrows that move UI navigation; Unity's values.
    public enum KeyCode
    {
        Slash = 47, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> KeysDownThisFrame = new();

        public static bool GetKeyDown(KeyCode key) => KeysDownThisFrame.Contains(key);

        internal static void BeginFrame(IEnumerable<KeyCode> pressed)
        {
            KeysDownThisFrame.Clear();
            KeysDownThisFrame.UnionWith(pressed);
        }
    }
}
