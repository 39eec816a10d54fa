// Stand-in for Unity's engine: XR Content Interaction sample controls (XRSlider, XRKnob). Not Unity's code; only what World Builder calls.
// Setting `value` is how the XR control reports a move: it places the handle and raises onValueChange.
using System;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Content.Interaction
{
    [Serializable]
    public class ValueChangeEvent : UnityEvent<float>
    {
    }

    public class XRSlider : XRBaseInteractable
    {
        Transform m_Handle;
        float m_Value = 0.5f;
        float m_MinPosition = -0.5f;
        float m_MaxPosition = 0.5f;
        ValueChangeEvent m_OnValueChange = new ValueChangeEvent();

        public ValueChangeEvent onValueChange => m_OnValueChange;
        public Transform handle => m_Handle;
        public float minPosition => m_MinPosition;
        public float maxPosition => m_MaxPosition;

        public float value
        {
            get => m_Value;
            set
            {
                m_Value = Mathf.Clamp01(value);
                m_OnValueChange.Invoke(m_Value);
                SetSliderPosition();
            }
        }

        public void SetPositionRange(float minPosition, float maxPosition)
        {
            m_MinPosition = minPosition;
            m_MaxPosition = maxPosition;
            SetSliderPosition();
        }

        public void SetHandle(Transform newHandle)
        {
            m_Handle = newHandle;
            SetSliderPosition();
        }

        public void SetColliders(Collider[] newColliders)
        {
            colliders.Clear();
            if (newColliders != null)
            {
                colliders.AddRange(newColliders);
            }
        }

        /// <summary>
        /// Enabling here only places the handle. The sample slider's OnEnable also subscribes to
        /// select events so that a grabbing interactor drags the handle, which this stub never
        /// does.
        /// </summary>
        void OnEnable()
        {
            SetSliderPosition();
        }

        // The handle slides along its parent's x axis between minPosition and maxPosition.
        void SetSliderPosition()
        {
            if (m_Handle == null)
            {
                return;
            }
            Vector3 position = m_Handle.localPosition;
            position.x = Mathf.Lerp(m_MinPosition, m_MaxPosition, m_Value);
            m_Handle.localPosition = position;
        }
    }

    public class XRKnob : XRBaseInteractable
    {
        Transform m_Handle;
        float m_Value = 0.5f;
        float m_MinAngle = -90f;
        float m_MaxAngle = 90f;
        float m_AngleIncrement;
        ValueChangeEvent m_OnValueChange = new ValueChangeEvent();

        public ValueChangeEvent onValueChange => m_OnValueChange;
        public Transform handle => m_Handle;
        public float minAngle => m_MinAngle;
        public float maxAngle => m_MaxAngle;
        public float angleIncrement => m_AngleIncrement;

        public float value
        {
            get => m_Value;
            set
            {
                // The stub always clamps to 0..1, while the sample knob clamps only when its
                // clamped-motion option is on, which it is by default.
                float newValue = Mathf.Clamp01(value);
                if (m_AngleIncrement > 0f)
                {
                    float angleRange = m_MaxAngle - m_MinAngle;
                    float angle = Mathf.Round(Mathf.Lerp(0f, angleRange, newValue) / m_AngleIncrement) * m_AngleIncrement;
                    newValue = Mathf.Clamp01(Mathf.InverseLerp(0f, angleRange, angle));
                }
                m_Value = newValue;
                m_OnValueChange.Invoke(m_Value);
                SetKnobRotation();
            }
        }

        public void SetRotationRange(float minAngle, float maxAngle)
        {
            m_MinAngle = minAngle;
            m_MaxAngle = maxAngle;
            SetKnobRotation();
        }

        public void SetAngleIncrement(float angleIncrement)
        {
            m_AngleIncrement = angleIncrement;
        }

        public void SetHandle(Transform newHandle)
        {
            m_Handle = newHandle;
            SetKnobRotation();
        }

        public void SetColliders(Collider[] newColliders)
        {
            colliders.Clear();
            if (newColliders != null)
            {
                colliders.AddRange(newColliders);
            }
        }

        void OnEnable()
        {
            SetKnobRotation();
        }

        // The handle turns about its local y axis between minAngle and maxAngle.
        void SetKnobRotation()
        {
            if (m_Handle == null)
            {
                return;
            }
            m_Handle.localEulerAngles = new Vector3(0f, Mathf.Lerp(m_MinAngle, m_MaxAngle, m_Value), 0f);
        }
    }
}
