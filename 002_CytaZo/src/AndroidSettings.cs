/*
 * Keeps the device screen from dimming or sleeping once this component starts.
 */
using UnityEngine;

namespace CytaZo
{
    public class AndroidSettings : MonoBehaviour
    {

        private void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

}
