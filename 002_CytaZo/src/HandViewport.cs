/*
 * Shows one hand's camera image in a UI element. It waits for the render textures published for
 * its viewport type and uses the texture for its handedness as the background. Only the first
 * published set is used, and detaching from the panel ends the wait.
 */
using R3;
using System;
using UnityEngine;
using UnityEngine.UIElements;
namespace CytaZo
{
	public class HandViewport : VisualElement, IDisposable
	{
		readonly IDisposable _subscription;
		readonly ViewportType _viewportType;

		public HandViewport(Handedness handedness, ViewportType viewportType)
		{
			_viewportType = viewportType;

			AddToClassList("hand-viewport");

			var texture = ElementFactory.Create<VisualElement>("hand-viewport-texture");
			Add(texture);

			_subscription = HandViewportRenderTextures.Ready[viewportType]
				.Take(1)
				.Subscribe(textures =>
				{
					// The dictionary published on teardown is empty. A viewport that subscribes
					// after that point replays the empty set, finds no texture, and keeps no
					// background image.
					if (textures.TryGetValue(handedness, out var renderTexture))
					{
						texture.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(renderTexture));
					}
				});

			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}

		void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			Dispose();
		}

		public void Dispose()
		{
			UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			_subscription.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
