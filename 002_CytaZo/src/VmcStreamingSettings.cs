/*
 * A settings element exposing static subjects for the VMC streaming enabled flag and port; on
 * detach it disposes, unregistering its detach handler.
 */
using System;
using R3;
using UnityEngine.UIElements;

namespace CytaZo {
	public class VmcStreamingSettings : VisualElement, IDisposable {
		public static Subject<bool> IsEnabled = new Subject<bool>();
		public static Subject<int>  Port      = new Subject<int>();

		private void OnDetachFromPanel(DetachFromPanelEvent evt) {
			Dispose();
		}

		public void Dispose() {
			UnregisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			GC.SuppressFinalize(this);
		}
	}
}
