/*
 * Stores a slider's travel range and connects it to an XRSlider, keeping the slider's value,
 * handle and colliders in step with the model and value data managed by the ValueInteractableData
 * base. Init creates and configures the XRSlider, and later changes push their results to it.
 * OnEnable and OnDisable add and remove the value listener when the slider exists.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;

namespace WorldBuilder.Core.Components
{
    public class SliderData : ValueInteractableData
    {
        [JsonIgnore] private const string SLIDER_GAME_OBJECT_NAME = "Slider";

        // Backing data
        [JsonProperty("MinPosition")] private float m_MinPosition = -1f;
        /// <summary>
        /// MinPosition and MaxPosition are the ends of the handle's travel passed to
        /// SetPositionRange; the defaults give a travel of 2.
        /// </summary>
        [JsonProperty("MaxPosition")] private float m_MaxPosition = 1f;

        // helpers
        [JsonIgnore] public float MinPosition => m_MinPosition;
        [JsonIgnore] public float MaxPosition => m_MaxPosition;
        [JsonIgnore] private XRSlider m_XRSlider;

        private void OnEnable()
        {
            // m_XRSlider is set only in Init, so enabling before Init subscribes nothing.
            if (m_XRSlider != null)
            {
                m_XRSlider.onValueChange.AddListener(OnValueChanged);
            }
        }

        private void OnDisable()
        {
            if (m_XRSlider != null)
            {
                m_XRSlider.onValueChange.RemoveListener(OnValueChanged);
            }
        }

        protected override void Init()
        {
            base.Init();

            gameObject.name = SLIDER_GAME_OBJECT_NAME;

            // Required
            m_XRSlider = AddOrGetComponent<XRSlider>();
            // The range is set before the value, so the handle is placed within the correct
            // travel.
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
            m_XRSlider.value = m_Value;
            m_XRSlider.interactionLayers = 1 << INTERACTABLE_LAYER;

            SetModel();
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            // Restarts the slider since we are maually setting its time/pos after instantiation
            if (gameObject.activeSelf) StartCoroutine(RestartSliderCoroutine());

        }

        public override void ChangeValue(float value)
        {
            base.ChangeValue(value);
            // The base receives the raw value, while the XRSlider gets it clamped to 0..1; for
            // example, 1.4 reaches the slider as 1.
            m_XRSlider.value = Mathf.Clamp01(value);
        }

        public void ChangeMinPosition(float minPosition)
        {
            m_MinPosition = minPosition;
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
            // Reapplying the current value moves the handle to the same fraction of the new range.
            ChangeValue(m_Value);
        }

        public void ChangeMaxPosition(float maxPosition)
        {
            m_MaxPosition = maxPosition;
            m_XRSlider.SetPositionRange(m_MinPosition, m_MaxPosition);
            ChangeValue(m_Value);
        }

        public override void ChangeObjectGuid(System.Guid id, out string errorMessage)
        {
            base.ChangeObjectGuid(id, out errorMessage);
            m_XRSlider.SetHandle(m_Handle);
        }

        public override void SetModelAsset(System.Guid modelAssetGuid)
        {
            base.SetModelAsset(modelAssetGuid);
            // reset slider save position since we imported a different looking THING
            m_XRSlider.SetHandle(m_Handle);
            m_XRSlider.value = m_Value;
            Collider[] colliders = m_Visuals.GetComponentsInChildren<Collider>();
            // Colliders come from the new visuals so that grabbing targets the new model.
            m_XRSlider.SetColliders(colliders);
        }

        public override void SetDefaultModel()
        {
            base.SetDefaultModel();
            // The default handle is a generated box mesh, with a box collider added for grabbing.
            m_MeshFilter.sharedMesh = GenerateCubeMesh(0.25f, 0.5f, 0.2f);
            BoxCollider boxCollider = m_Handle.gameObject.AddComponent<BoxCollider>();
            Collider[] collidersArray = { boxCollider };
            m_XRSlider.SetColliders(collidersArray);
            m_XRSlider.SetHandle(m_Handle);
            m_XRSlider.value = m_Value;
        }

        protected override string TrySetLocationObjectAsHandle(string objectGuid, bool setPosToObjectPos = false)
        {
            string errorMessage = base.TrySetLocationObjectAsHandle(objectGuid, setPosToObjectPos);
            m_XRSlider.SetHandle(m_Handle);
            m_XRSlider.value = m_Value;
            return errorMessage;
        }

        protected override void SetPositionToObjectPosition(ObjectIdentifierData objectInLocation)
        {
            float totalMovableDistance = this.MaxPosition - this.MinPosition;

            // Places the slider so the handle at the current value lands on the object. For
            // example, min −1, max 1 and value 0.5 give a travel of 2, and the position works out
            // to the object's position plus right minus right, which is the object's position.
            transform.position = objectInLocation.transform.position - MinPosition * Vector3.right - (totalMovableDistance * m_Value * Vector3.right);
        }

        /// <summary>
        /// Handles setting the initial position of the handle of the slider after deserialization
        /// </summary>
        private System.Collections.IEnumerator RestartSliderCoroutine()
        {
            // Disabling for one frame and then enabling makes the slider start again from the
            // value and position set after deserialization.
            m_XRSlider.enabled = false;
            yield return null;
            m_XRSlider.enabled = true;
        }
    }
}
