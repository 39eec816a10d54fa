/*
 * Shows one image asset on the inherited screen mesh, storing its GUID as a string for JSON. Awake
 * and AfterDeserialization both build a transparent URP simple-lit material, mesh and collider.
 * AfterDeserialization additionally disables culling, applies the shadow setting and reloads the
 * saved image. SetImage accepts either a Texture2D asset or a TextureFrame, then resizes the
 * screen once the texture has real dimensions.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Core.Components
{
    public class ImageScreenData : ScreenData 
    {
        [JsonProperty("ImageAssetGuid")]
        private string m_ImageAssetGuid = "";
        [JsonIgnore] private Texture2D m_Image;
        [JsonIgnore] private Coroutine m_InitialAdjustScreenCoroutine;

        protected override void Awake()
        {
            m_MeshFilter = AddOrGetComponent<MeshFilter>();

            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();
            Material mat = MaterialHelper.CreateURPSimpleLitMaterial();
            MaterialHelper.SetSurfaceType(mat, MaterialHelper.SurfaceType.Transparent);
            m_MeshRenderer.material = mat;

            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType, null);
            ScaleCollider(m_Width, m_Height);
        }

        public void SetImage(Guid id)
        {
            // An empty GUID leaves the current image unchanged.
            if (id == Guid.Empty)
                return;

            var image = GetObjectFromAssetGuid<Texture2D>(id);

            if (image == null)
            {
                // Falls back to a TextureFrame asset when the GUID is not a plain texture; if
                // neither is found, nothing changes.
                TextureFrame textureFrame = GetObjectFromAssetGuid<TextureFrame>(id);

                if (textureFrame == null)
                    return;

                image = textureFrame.Texture;
            }
                

            m_Image = image;
            m_ImageAssetGuid = id.ToString();
            m_MeshRenderer.material.mainTexture = image;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

            if (m_InitialAdjustScreenCoroutine == null)
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            else
            {
                // Restarting makes the resize wait on the new image rather than the previous one.
                StopCoroutine(m_InitialAdjustScreenCoroutine);
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();

            m_MeshFilter = AddOrGetComponent<MeshFilter>();

            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();
            Material mat = MaterialHelper.CreateURPSimpleLitMaterial();
            MaterialHelper.SetSurfaceType(mat, MaterialHelper.SurfaceType.Transparent);
            m_MeshRenderer.material = mat;

            int cullPropertyId = Shader.PropertyToID("_Cull");
            // _Cull 0 is Off in URP shaders, so both faces render.
            m_MeshRenderer.material.SetFloat(cullPropertyId, 0);

            ChangeHasShadow(m_HasShadow);
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType, null);
            ScaleCollider(m_Width, m_Height);

            if (!string.IsNullOrEmpty(m_ImageAssetGuid))
                SetImage(Guid.Parse(m_ImageAssetGuid));
        }

        public override List<string> GetAssetReferences()
        {
            var references = new List<string>();

            if (!string.IsNullOrEmpty(m_ImageAssetGuid))
                references.Add(m_ImageAssetGuid);

            return references;
        }

        void UpdateContentRatio()
        {
            if (m_Image == null || m_Image.width == 0 || m_Image.height == 0)
                return;

            m_ContentRatio = (float)m_Image.width / m_Image.height;
        }

        IEnumerator InitialAdjustScreenCoroutine()
        {
            // Reads m_Image each frame, so it waits on whichever image is current.
            yield return new WaitUntil(() => m_Image.width != 0 && m_Image.height != 0);

            UpdateContentRatio();
            AdjustSize();

            m_InitialAdjustScreenCoroutine = null;
        }

        void OnAssetLoaded(Asset asset)
        {
            // Unsubscribes first so each subscription reapplies the saved image only once.
            asset.OnAssetLoaded -= OnAssetLoaded;

            if (!string.IsNullOrEmpty(m_ImageAssetGuid))
                SetImage(Guid.Parse(m_ImageAssetGuid));
        }
    }
}
