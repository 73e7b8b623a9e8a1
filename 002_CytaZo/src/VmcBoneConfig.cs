using System;
using CytaZo.Pipeline;
using UnityEngine;

namespace CytaZo
{
	/// <summary>
	/// Per-bone settings that turn a glove reading into a rotation between a start and an end
	/// quaternion.
	/// </summary>
	public class VmcBoneConfig
	{
		/// <summary>
		/// Picks this bone's own flex or splay reading out of the shared SliderValues.
		/// </summary>
		public Func<SliderValues, float> BendGetter { get; set; }
		public Func<SliderValues, float> SplayGetter { get; set; }

		/// <summary>
		/// Initial rotation of the bone in a standard unity hand model.
		/// </summary>
		public Quaternion StartQuatBend { get; set; }

		/// <summary>
		/// End rotation when bending the fingers in the Unity hand model.
		/// </summary>

		public Quaternion EndQuatBend { get; set; }

		/// <summary>
		/// Splay counterpart of StartQuatBend.
		/// </summary>
		public Quaternion StartQuatSplay { get; set; }

		/// <summary>
		/// Same as <see cref="EndQuatBend"/>, but for splaying the fingers.
		/// </summary>
		public Quaternion EndQuatSplay { get; set; }

		/// <summary>
		/// Sensor flex readings at which the finger is fully bent
		/// </summary>
		public float BendStart { get; set; }
		/// <summary>
		/// Sensor flex reading at which the finger is fully straight
		/// </summary>
		public float BendEnd { get; set; }
		public VmcBone Bone { get; set; }
		public Vector3 Position { get; set; }
	}
}
