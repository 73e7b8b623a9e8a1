/*
 * Builds the footer wrapper with one label showing the product name, the localized "Early Access"
 * text and the application version.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class ScreenFooter : ScreenWrapper
    {
        public ScreenFooter()
        {
            AddToClassList("footer");

            Label versionLabel = ElementFactory.Create<Label>("version-label");
            versionLabel.text = Application.productName + " " + LocalizeText.Get("Early Access") + " " + Application.version;
            Add(versionLabel);
        }
    }
}
