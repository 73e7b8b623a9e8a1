using UnityEngine;

namespace CytaZo
{
    /// <summary>
    /// Receives Studio gloves' streams from Hand Engine. Main switches its GameObject on while the
    /// StudioGloveMode flag is set.
    /// </summary>
    public class OpenSDKReceiver : MonoBehaviour
    {
    }
}
