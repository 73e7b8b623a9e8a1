/*
 * Footer bar with one label showing the product name, the localized "Early Access" text and the
 * application version, separated by spaces.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo
{
    public class ScreenFooter : ScreenWrapper
    {
        public ScreenFooter()
        {
            AddToClassList("footer");

            Label label = ElementFactory.Create<Label>("version-label");
            label.text = Application.productName + " " + LocalizeText.Get("Early Access") + " " + Application.version;
            Add(label);
        }
    }
}
