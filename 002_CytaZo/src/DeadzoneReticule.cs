/*
 * Sizes a round UI Toolkit box to follow the joystick deadzone value for one hand, as a percentage
 * of its parent. The style is rewritten each time the per-hand deadzone stream emits. When the
 * element is detached from its panel, the subscription ends, so the size stops tracking.
 */
using R3;
using System;
using UnityEngine.UIElements;

namespace CytaZo
{
	public class DeadzoneReticule : Box, IDisposable
	{
		readonly IDisposable _deadzoneSubscription;

		readonly int _deadzoneExtraRadius = 10; //px

		public DeadzoneReticule(Handedness handedness)
		{
			AddToClassList("joystick-reticule");
			AddToClassList("joystick-reticule-deadzone");

			_deadzoneSubscription = ModelPostProcessing.JoystickDeadzoneByHandedness[handedness]
				.Subscribe((x) =>
				{
					// The deadzone value is scaled to a percentage, 10 is added in percentage
					// points, and the result is clamped to 0–100. For example, 0.2 gives 20 + 10 =
					// 30%, and 0.95 gives 105, which is clamped to 100%. The same length goes to
					// width and height, so the box keeps equal sides.
					StyleLength length = new StyleLength(Length.Percent(Math.Clamp(x * 100f + _deadzoneExtraRadius, 0, 100f)));
					style.width = length;
					style.height = length;
				});

			// Detaching from the panel disposes the element. Re-adding the same instance later
			// does not subscribe again.
			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}

		protected void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			Dispose();
		}

		public void Dispose()
		{
			_deadzoneSubscription?.Dispose();
			UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			GC.SuppressFinalize(this);
		}
	}
}
