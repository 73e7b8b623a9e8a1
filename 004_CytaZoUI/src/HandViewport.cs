/*
 * Shows one hand's render texture as the background of a child element. The constructor subscribes
 * to the stream for the given viewport type, takes the first texture dictionary it receives and
 * uses the entry for this handedness. Detaching from the panel disposes the subscription.
 */
using System;
using R3;
using CytaZo.Pipeline;
using UnityEngine;
using UnityEngine.UIElements;

namespace CytaZo.UI
{
    public class HandViewport : VisualElement, IDisposable
    {
        public HandViewport(Handedness handedness, ViewportType viewportType)
        {
            AddToClassList("hand-viewport");
            VisualElement texture = ElementFactory.Create<VisualElement>("hand-viewport-texture");
            Add(texture);
            // Because the subject is a ReplaySubject, a viewport created after the textures were
            // published still receives the latest dictionary. Take(1) means that any later
            // dictionary is ignored.
            _subscription = HandViewportRenderTextures.Ready[viewportType]
                .Take(1)
                .Subscribe(textures =>
                {
                    // If the dictionary has no entry for this handedness, as with an empty
                    // dictionary, the background stays unset.
                    if (textures.TryGetValue(handedness, out var leftRenderTexture))
                    {
                        texture.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(leftRenderTexture));
                    }
                });
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel, TrickleDown.NoTrickleDown);
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            Dispose();
        }

        private readonly IDisposable _subscription;

        public void Dispose()
        {
            UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
