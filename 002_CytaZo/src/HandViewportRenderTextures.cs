/*
 * Splits one camera's render into left-hand and right-hand textures and publishes them for UI
 * viewports through a static replay stream keyed by viewport type. Start creates the mask material
 * and both textures, points the camera at the left texture, and publishes the pair. Each frame,
 * OnRenderImage crops the camera output through the mask shader into the two textures. OnDestroy
 * releases them and publishes an empty set to replace the stale one.
 */
using R3;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaZo
{
	public class HandViewportRenderTextures : MonoBehaviour
	{
		[SerializeField] private ViewportType _viewportType;
		[SerializeField] private Shader _cropHalfShader;

		readonly string _maskDirectionShaderField = "_RenderedPortion";
		readonly int _textureWidth = 570;
		readonly int _textureHeight = 690;
		readonly FilterMode _filterMode = FilterMode.Bilinear;
		readonly int _antiAliasing = 4;

		Material _halfMaskMaterial;

		RenderTexture _leftRenderTexture;
		RenderTexture _rightRenderTexture;

		public ViewportType ViewportType => _viewportType;

		/// <summary>
		/// Only USER and ARTICULATION have entries, so indexing with any other ViewportType throws
		/// KeyNotFoundException. With a replay count of 1, each subscriber, including late ones,
		/// receives the most recent dictionary for that type.
		/// </summary>
		public static Dictionary<ViewportType, ReplaySubject<Dictionary<Handedness, RenderTexture>>> Ready = new Dictionary<ViewportType, ReplaySubject<Dictionary<Handedness, RenderTexture>>>
		{
			{ ViewportType.USER, new ReplaySubject<Dictionary<Handedness, RenderTexture>>(replayCount: 1) },
			{ ViewportType.ARTICULATION, new ReplaySubject<Dictionary<Handedness, RenderTexture>>(replayCount: 1) },
		};

		void Start()
		{
			// OnRenderImage needs this material and throws if it is missing, so it must exist
			// before the first frame is rendered.
			_halfMaskMaterial = new Material(_cropHalfShader);

			_leftRenderTexture = new RenderTexture(_textureWidth, _textureHeight, 0)
			{
				filterMode = _filterMode,
				antiAliasing = _antiAliasing,
			};

			_rightRenderTexture = new RenderTexture(_textureWidth, _textureHeight, 0)
			{
				filterMode = _filterMode,
				antiAliasing = _antiAliasing,
			};

			if (TryGetComponent(out Camera camera))
			{
				camera.targetTexture = _leftRenderTexture;
				// The aspect is set to the combined width over the height, (570 + 570) / 690 ≈
				// 1.65. The camera's view therefore spans both textures side by side, even though
				// it renders into a single 570×690 target.
				camera.aspect = (float)(_leftRenderTexture.width + _rightRenderTexture.width) / _leftRenderTexture.height;
				Ready[_viewportType].OnNext(new Dictionary<Handedness, RenderTexture>
				{
					{ Handedness.LEFT, _leftRenderTexture },
					{ Handedness.RIGHT, _rightRenderTexture },
				});
			}
			else
			{
				// Without a Camera, nothing is ever published, so viewports waiting on this type
				// never get an image.
				Debug.LogError("Camera component not found! The hand viewports will not be rendered");
			}
		}

		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			if (_halfMaskMaterial == null)
			{
				// Failing loudly here avoids blitting without the mask, which would copy the full
				// frame into both hand textures.
				throw new Exception("Half mask material not set!");
			}

			// On Android the source is first copied into temporaries, and each half is cropped
			// from its own copy. The destination, the left texture, gets the masked left half too.
			if (Main.IsAndroid)
			{
				// The temporaries match the source's size and format and come from Unity's pool.
				// Each one must be handed back by ReleaseTemporary at the end of the branch, or a
				// new one would be held every frame.
				RenderTexture leftTempTexture = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				Graphics.Blit(source, leftTempTexture);

				RenderTexture rightTempTexture = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				Graphics.Blit(source, rightTempTexture);

				// The shader's portion field selects the half to keep: 0 for the left texture and
				// 1 for the right. It is set again before each blit because the one material is
				// shared across all of them.
				_halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
				Graphics.Blit(leftTempTexture, _leftRenderTexture, _halfMaskMaterial);

				_halfMaskMaterial.SetFloat(_maskDirectionShaderField, 1);
				Graphics.Blit(rightTempTexture, _rightRenderTexture, _halfMaskMaterial);

				_halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
				Graphics.Blit(leftTempTexture, destination, _halfMaskMaterial);

				RenderTexture.ReleaseTemporary(leftTempTexture);
				RenderTexture.ReleaseTemporary(rightTempTexture);
			}
			else
			{
				// Outside Android, both halves are cropped straight from the source, with no
				// intermediate copies and no blit to the destination.
				_halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
				Graphics.Blit(source, _leftRenderTexture, _halfMaskMaterial);

				_halfMaskMaterial.SetFloat(_maskDirectionShaderField, 1);
				Graphics.Blit(source, _rightRenderTexture, _halfMaskMaterial);
			}
		}

		void OnDestroy()
		{
			if (_leftRenderTexture != null)
			{
				_leftRenderTexture.Release();
				_leftRenderTexture = null;
			}

			if (_rightRenderTexture)
			{
				_rightRenderTexture.Release();
				_rightRenderTexture = null;
			}

			// Publishing an empty dictionary replaces the replayed value, so later subscribers are
			// not handed textures that have just been released.
			Ready[_viewportType].OnNext(new Dictionary<Handedness, RenderTexture>());
		}
	}
}
