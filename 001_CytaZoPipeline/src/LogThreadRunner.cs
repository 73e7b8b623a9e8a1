#if UNITY_5_3_OR_NEWER
namespace CytaZo.Pipeline
{
    /// <summary>
    /// The component Logger.Initialise adds under Unity. Its GameObject survives scene loads, so
    /// the logger keeps running for the whole session.
    /// </summary>
    public class LogThreadRunner : UnityEngine.MonoBehaviour
    {
        private void Awake() => DontDestroyOnLoad(gameObject);
    }
}
#endif
