/*
 * Stores serializable light settings and mirrors them onto a Unity Light that is on this object or
 * on a child it creates. Awake and AfterDeserialization both find or build that Light and push the
 * stored values to it, so every Change method needs one of them to have run first. Each Change
 * method writes the field and the Light together, so what is saved matches what is shown. After
 * deserialization, two signal connectors are wired so that incoming range and intensity signals
 * reach the same Change methods.
 */
using Newtonsoft.Json;
using WorldBuilder.Signals;
using UnityEngine;
using WorldBuilder.Core.Gizmos;

namespace WorldBuilder.Core.Components
{
    public class LightData : DataComponentBase
    {
        [JsonProperty("Color")]
        private Color m_Color = Color.white;
        [JsonProperty("Range")]
        private float m_Range = 10;
        [JsonProperty("Type")]
        private LightType m_Type = LightType.Point;
        [JsonProperty("InnerSpotAngle")]
        private float m_InnerSpotAngle = 21.80208f;
        [JsonProperty("OuterSpotAngle")]
        private float m_OuterSpotAngle = 30;
        [JsonProperty("RangeSignalConnector")]
        private SignalConnector m_RangeSignalConnector = new SignalConnector(SignalTypes.Int | SignalTypes.Float, SignalTypes.Unknown);
        [JsonProperty("Intensity")]
        private float m_Intensity = 1;
        [JsonProperty("IntensitySignalConnector")]
        private SignalConnector m_IntensitySignalConnector = new SignalConnector(SignalTypes.Boolean | SignalTypes.Int | SignalTypes.Float, SignalTypes.Unknown);
        [JsonProperty("IsShadowEnabled")]
        private bool m_IsShadowEnabled = true;

        /// <summary>
        /// Not serialized; it is found or created at runtime and stays null until Awake or
        /// AfterDeserialization runs.
        /// </summary>
        [JsonIgnore]
        private Light m_Light;
        [JsonIgnore]
        public Color Color => m_Color;
        [JsonIgnore]
        public float Range => m_Range;
        [JsonIgnore]
        public LightType Type => m_Type;
        [JsonIgnore]
        public float InnerSpotAngle => m_InnerSpotAngle;
        [JsonIgnore]
        public float OuterSpotAngle => m_OuterSpotAngle;
        [JsonIgnore]
        public SignalConnector RangeSignalConnector => m_RangeSignalConnector;
        [JsonIgnore]
        public float Intensity => m_Intensity;
        [JsonIgnore]
        public SignalConnector IntensitySignalConnector => m_IntensitySignalConnector;
        [JsonIgnore]
        public bool IsShadowEnabled => m_IsShadowEnabled;

        /// <summary>
        /// Applies colour, range, intensity and shadows only; the light type and spot angles reach
        /// the Light in AfterDeserialization. A gizmo is spawned only when a GizmoSpawner instance
        /// exists.
        /// </summary>
        private void Awake()
        {
            m_Light = AddOrGetLightObject();

            m_Light.color = m_Color;
            m_Light.range = m_Range;
            m_Light.intensity = m_Intensity;
            // True maps to soft shadows and false to none; hard shadows are never chosen.
            m_Light.shadows = m_IsShadowEnabled ? LightShadows.Soft : LightShadows.None;

            GizmoSpawner.Instance?.SpawnGizmo(this);
        }

        /// <summary>
        /// Every Change method dereferences m_Light, so calling one before Awake or
        /// AfterDeserialization throws a NullReferenceException.
        /// </summary>
        public void ChangeColor(Color color)
        {
            m_Color = color;
            m_Light.color = color;
        }

        public void ChangeRange(float range)
        {
            m_Range = range;
            m_Light.range = range;
        }

        public void ChangeIntensity(float intensity)
        {
            m_Intensity = intensity;
            m_Light.intensity = intensity;
        }

        public void ChangeIsShadowEnabled(bool isShadowEnabled)
        {
            m_IsShadowEnabled = isShadowEnabled;
            m_Light.shadows = isShadowEnabled ? LightShadows.Soft : LightShadows.None;
        }

        public void ChangeLightType(LightType type)
        {
            m_Type = type;
            m_Light.type = type;
        }

        public void ChangeInnerSpotAngle(float value)
        {
            m_InnerSpotAngle = value;
            m_Light.innerSpotAngle = value;
        }

        /// <summary>
        /// The outer angle drives Light.spotAngle, which is Unity's full cone angle, while the
        /// inner angle goes to innerSpotAngle.
        /// </summary>
        public void ChangeOuterSpotAngle(float value)
        {
            m_OuterSpotAngle = value;
            m_Light.spotAngle = value;
        }

        public override System.Collections.Generic.List<string> GetAssetReferences()
        {
            return null;
        }

        /// <summary>
        /// Re-applies every stored field, including type and both spot angles, then sets up both
        /// connectors.
        /// </summary>
        public override void AfterDeserialization()
        {
            m_Light = AddOrGetLightObject();

            m_Light.color = m_Color;
            m_Light.range = m_Range;
            m_Light.intensity = m_Intensity;
            m_Light.shadows = m_IsShadowEnabled ? LightShadows.Soft : LightShadows.None;
            m_Light.type = m_Type;
            m_Light.spotAngle = m_OuterSpotAngle;
            m_Light.innerSpotAngle = m_InnerSpotAngle;

            // Each handler is removed before it is added, and removing an absent delegate does
            // nothing, so repeated calls leave one subscription instead of stacking duplicates.
            m_RangeSignalConnector.Setup();
            m_RangeSignalConnector.IncomingFloatActions -= ChangeRange;
            m_RangeSignalConnector.IncomingFloatActions += ChangeRange;
            m_RangeSignalConnector.IncomingIntActions -= ChangeRange;
            m_RangeSignalConnector.IncomingIntActions += ChangeRange;

            m_IntensitySignalConnector.Setup();
            m_IntensitySignalConnector.IncomingFloatActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingFloatActions += ChangeIntensity;
            m_IntensitySignalConnector.IncomingIntActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingIntActions += ChangeIntensity;
            m_IntensitySignalConnector.IncomingBoolActions -= ChangeIntensity;
            m_IntensitySignalConnector.IncomingBoolActions += ChangeIntensity;
        }

        /// <summary>
        /// These overloads adapt the connectors' (old, new) callbacks to the one-argument Change
        /// methods and ignore the old value; int values widen to float, so an int signal of 5 sets
        /// the range to 5f.
        /// </summary>
        private void ChangeRange(float oldValue, float newValue)
        {
            ChangeRange(newValue);
        }

        private void ChangeRange(int oldValue, int newValue)
        {
            ChangeRange(newValue);
        }

        private void ChangeIntensity(float oldValue, float newValue)
        {
            ChangeIntensity(newValue);
        }

        private void ChangeIntensity(int oldValue, int newValue)
        {
            ChangeIntensity(newValue);
        }
        /// <summary>
        /// A boolean signal acts as an on/off switch: true sets intensity 1 and false sets 0,
        /// discarding any earlier intensity.
        /// </summary>
        private void ChangeIntensity(bool oldValue, bool newValue)
        {
            ChangeIntensity(newValue ? 1f : 0f);
        }

        /// <summary>
        /// GetComponentInChildren also checks this object itself, so an existing Light here or on a
        /// descendant is reused, and a child is created only when none is found.
        /// </summary>
        private Light AddOrGetLightObject()
        {
            Light light = GetComponentInChildren<Light>();
            if (light == null)
            {
                GameObject lightObject = new GameObject();
                lightObject.name = "LightObject";
                lightObject.transform.parent = transform;
                lightObject.transform.localPosition = Vector3.zero;
                // Rotating 90 degrees about X turns the Light's forward axis (0,0,1) into
                // (0,-1,0), so a spot light created here points down the parent's local Y axis.
                lightObject.transform.localEulerAngles = new Vector3(90, 0, 0);
                light = lightObject.AddComponent<Light>();
            }
            return light;
        }
    }
}
