/*
 * Helpers for URP materials: switching a material between opaque and transparent rendering,
 * reading the current mode back, and creating Lit or Simple Lit materials.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public static class MaterialHelper
    {
        public enum SurfaceType
        {
            Opaque,
            Transparent
        }

        /// <summary>
        /// Both branches write the same set of properties (surface value, keyword, render queue,
        /// depth write and blend factors), so switching in either direction fully overwrites the
        /// previous mode. Opaque uses the geometry queue with depth writes and One/Zero blending;
        /// transparent uses the transparent queue without depth writes and source-alpha blending.
        /// </summary>
        public static void SetSurfaceType(Material mat, SurfaceType surfaceType)
        {
            if (SurfaceType.Opaque == surfaceType)
            {
                mat.SetFloat("_Surface", (byte)SurfaceType.Opaque);
                mat.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
                mat.SetInt("_ZWrite", 1);
                mat.SetFloat("_SrcBlend", (byte)UnityEngine.Rendering.BlendMode.One);
                mat.SetFloat("_DstBlend", (byte)UnityEngine.Rendering.BlendMode.Zero);
            }
            else if (SurfaceType.Transparent == surfaceType)
            {
                mat.SetFloat("_Surface", (byte)SurfaceType.Transparent);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                mat.SetInt("_ZWrite", 0);
                mat.SetFloat("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetFloat("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            }
        }

        public static SurfaceType GetSurfaceType(Material mat)
        {
            // Any nonzero _Surface value counts as transparent.
            if (mat.GetFloat("_Surface") != (int)SurfaceType.Opaque)
            {
                return SurfaceType.Transparent;
            }
            return SurfaceType.Opaque;
        }

        /// <summary>
        /// Shader.Find returns null when the URP shader is not in the build, so these helpers
        /// require it to be included.
        /// </summary>
        public static Material CreateURPLitMaterial()
        {
            return new Material(Shader.Find("Universal Render Pipeline/Lit"));
        }
        
        public static Material CreateURPSimpleLitMaterial()
        {
            return new Material(Shader.Find("Universal Render Pipeline/Simple Lit"));
        }
    }
}
