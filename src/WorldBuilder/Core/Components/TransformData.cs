/*
 * Keeps a serialized copy of a GameObject's position, rotation and scale in float3 fields and
 * applies it back to the Transform after loading. Start and the OnSerializing hook copy the live
 * Transform into the fields, the Change methods write both the field and the Transform, and
 * AfterDeserialization writes the fields back. A local center offset lets callers place the object
 * by a point other than its pivot.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace WorldBuilder.Core.Components
{
    public class TransformData : DataComponentBase
    {
        [JsonProperty("Position")]
        private float3 m_Position = float3.zero;

        [JsonProperty("Rotation")]
        private float3 m_Rotation = float3.zero;

        [JsonProperty("Scale")]
        private float3 m_Scale = float3.zero;

        [JsonProperty("CenterOffset")]
        private float3 m_CenterOffset = float3.zero;

        [JsonIgnore]
        public Vector3 WorldPosition => transform.position;

        [JsonIgnore]
        public Vector3 Rotation => transform.rotation.eulerAngles;

        [JsonIgnore]
        public Vector3 Scale => transform.localScale;

        [JsonIgnore]
        public Vector3 CenterOffset => m_CenterOffset;

        /// <summary>
        /// The center offset is local, so rotation and scale apply to it; with offset (1,0,0),
        /// scale 2 and no rotation or parent, Center lies 2 units along x from the pivot.
        /// </summary>
        [JsonIgnore]
        public Vector3 Center => transform.TransformPoint(CenterOffset);

        [JsonIgnore]
        public Vector3 SerializedPosition => m_Position;

        private void Start()
        {
            m_Position = transform.position;
            m_Rotation = transform.rotation.eulerAngles;
            m_Scale = transform.localScale;
        }

        /// <summary>
        /// Refreshes the fields from the live Transform right before JSON writing, so moves made
        /// directly on the Transform, including ChangeCenterPosition, are still saved.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_Position = new float3(transform.position.x, transform.position.y, transform.position.z);
            m_Rotation = new float3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
            m_Scale = new float3(transform.lossyScale.x, transform.lossyScale.y, transform.lossyScale.z);
        }

        public void ChangePosition(Vector3 position)
        {
            m_Position = new float3(position.x, position.y, position.z);
            transform.position = position;
        }

        public void ChangeCenterOffset(Vector3 offset)
        {
            m_CenterOffset = new float3(offset.x, offset.y, offset.z);
        }

        /// <summary>
        /// Moves the pivot so that the offset point lands on the given world position. With no
        /// parent, scale 2, offset (1,0,0) and a target of (5,0,0), the local position becomes 5 -
        /// 2 = 3, and Center then returns (5,0,0).
        /// </summary>
        public void ChangeCenterPosition(Vector3 position)
        {
            Vector3 localPosition;
            if (transform.parent != null)
            {
                localPosition = transform.parent.InverseTransformPoint(position);
            }
            else
            {
                localPosition = position;
            }

            // The offset is scaled and rotated in the parent's space before it is subtracted,
            // which matches how TransformPoint maps it in Center.
            localPosition -= transform.localRotation * Vector3.Scale(transform.localScale, CenterOffset);

            transform.localPosition = localPosition;
        }

        public void ChangeRotation(Vector3 rotation)
        {
            m_Rotation = new float3(rotation.x, rotation.y, rotation.z);
            transform.rotation = Quaternion.Euler(rotation);
        }

        public void ChangeScale(Vector3 scale)
        {
            m_Scale = new float3(scale.x, scale.y, scale.z);
            transform.localScale = scale;
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        /// <summary>
        /// Position and rotation are applied in world space, and the stored scale is applied as
        /// local scale.
        /// </summary>
        public override void AfterDeserialization()
        {
            transform.position = new Vector3(m_Position.x, m_Position.y, m_Position.z);
            transform.rotation = Quaternion.Euler(m_Rotation.x, m_Rotation.y, m_Rotation.z);
            transform.localScale = new Vector3(m_Scale.x, m_Scale.y, m_Scale.z);
        }
    }
}
