using System.Collections.Generic;
using R3;
using CytaZo.Pipeline;
using UnityEngine;

namespace CytaZo.UI
{
    public class HandViewportRenderTextures : MonoBehaviour
    {
        /// <summary>
        /// One stream per viewport type (the profile panel's USER view and the articulation
        /// window's ARTICULATION view, each with its own camera). Buffer size 1 keeps only the
        /// latest dictionary for late subscribers; it is static, so it outlives any one component.
        /// </summary>
        public static Dictionary<ViewportType, ReplaySubject<Dictionary<Handedness, RenderTexture>>> Ready = new()
        {
            { ViewportType.USER, new ReplaySubject<Dictionary<Handedness, RenderTexture>>(1) },
            { ViewportType.ARTICULATION, new ReplaySubject<Dictionary<Handedness, RenderTexture>>(1) },
        };

        [SerializeField] private ViewportType _viewportType;
        [SerializeField] private Shader _cropHalfShader;
        private readonly string _maskDirectionShaderField = "_RenderedPortion";
        private Material _halfMaskMaterial;
        private readonly int _textureWidth = 570;
        private readonly int _textureHeight = 690;
        private readonly FilterMode _filterMode = FilterMode.Bilinear;
        private readonly int _antiAliasing = 4;
        private RenderTexture _leftRenderTexture;
        private RenderTexture _rightRenderTexture;

        private void Start()
        {
            _halfMaskMaterial = new Material(_cropHalfShader);
            _leftRenderTexture = new RenderTexture(_textureWidth, _textureHeight, 0)
            {
                filterMode = _filterMode,
                antiAliasing = _antiAliasing
            };
            _rightRenderTexture = new RenderTexture(_textureWidth, _textureHeight, 0)
            {
                filterMode = _filterMode,
                antiAliasing = _antiAliasing
            };

            if (TryGetComponent<Camera>(out var camera))
            {
                camera.targetTexture = _leftRenderTexture;
                // The camera renders both hands side by side into one wide frame: (570 + 570) /
                // 690 is about 1.65, while the target texture itself is 570 by 690.
                camera.aspect = (float)(_leftRenderTexture.width + _rightRenderTexture.width) / _leftRenderTexture.height;
                // Published only when a camera exists; otherwise subscribers wait forever and the
                // viewports stay blank.
                Ready[_viewportType].OnNext(new Dictionary<Handedness, RenderTexture>
                {
                    { Handedness.LEFT, _leftRenderTexture },
                    { Handedness.RIGHT, _rightRenderTexture },
                });
                return;
            }

            Debug.LogError("Camera component not found! The hand viewports will not be rendered");
        }

#pragma warning disable IDE0051 // Remove unused private members
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
#pragma warning restore IDE0051 // Remove unused private members
        {
            // Start creates the material, so a frame rendered before Start or without a shader
            // stops here.
            if (_halfMaskMaterial == null)
            {
                throw new System.Exception("Half mask material not set!");
            }

            // Due to the technical limitations it is impossible to render both 3d hands in the same frame buffer sequentially (left, then right, or vice versa).
            // On android, Unity's OnRenderImage declares a shared buffer for both `destination` render textures; writing the first one will populate its texture data for a backbuffer
            // that the second curent write will overwrite. This code is calling OnRenderImage 3 times, and performing the two halved renders to an intermediate texture. Copying the intermediate
            // textures to the output textures will cause a framebuffer boundary, preventing corruption between the two rendered 3D models.
            if (Main.IsAndroid)
            {
                RenderTexture intermediateRenderTextureOne = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
                Graphics.Blit(source, intermediateRenderTextureOne);

                RenderTexture intermediateRenderTextureTwo = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
                Graphics.Blit(source, intermediateRenderTextureTwo);

                // The shader field picks which half of the wide frame is kept: 0 feeds the left
                // texture, 1 the right.
                _halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
                Graphics.Blit(intermediateRenderTextureOne, _leftRenderTexture, _halfMaskMaterial);

                _halfMaskMaterial.SetFloat(_maskDirectionShaderField, 1);
                Graphics.Blit(intermediateRenderTextureTwo, _rightRenderTexture, _halfMaskMaterial);

                // The camera target is the left texture, so it receives the masked left half too.
                _halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
                Graphics.Blit(intermediateRenderTextureOne, destination, _halfMaskMaterial);

                // Temporary textures go back to the pool only after every blit that reads them.
                RenderTexture.ReleaseTemporary(intermediateRenderTextureOne);
                RenderTexture.ReleaseTemporary(intermediateRenderTextureTwo);

                return;
            }

            _halfMaskMaterial.SetFloat(_maskDirectionShaderField, 0);
            Graphics.Blit(source, _leftRenderTexture, _halfMaskMaterial);
            _halfMaskMaterial.SetFloat(_maskDirectionShaderField, 1);
            Graphics.Blit(source, _rightRenderTexture, _halfMaskMaterial);
        }

        private void OnDestroy()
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

            // An empty dictionary tells listeners the textures are gone; later subscribers replay
            // it instead of the released textures.
            Ready[_viewportType].OnNext(new Dictionary<Handedness, RenderTexture>());
        }
    }
}
