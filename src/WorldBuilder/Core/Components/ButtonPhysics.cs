/*
 * Turns a trigger collider into a pressable button. A finger's distance to a plane at the bottom
 * transform drives the touch base back along local z, and reaching the plane raises click, toggle
 * or hold callbacks according to the push mode. Colour feedback goes out through a single
 * indicating-colour callback. Both transforms must be assigned before Setup, which records their
 * rest distance for later position maths. InvokeTestPush drives the same callbacks from mouse
 * input without physics, moving the touch base to local z 1 instead.
 */
using System;
using System.Collections;
using UnityEngine;
namespace WorldBuilder.Core.Components {
    public class ButtonPhysics : MonoBehaviour {
        /// <summary>
        /// Subtracted from every plane distance so contact counts at the fingertip's surface rather
        /// than its centre.
        /// </summary>
        private const float INDEX_FINGER_TRIGGER_RADIUS = 0.005f;
        private const float CLICKED_COLOR_TIME = 0.5f;
        /// <summary>
        /// Multiplied with m_DeadZone and the touch base's world z scale to give the minimum entry
        /// distance; for example 0.1 * 1 * 0.05 gives 0.005.
        /// </summary>
        private float m_InteractionZone = 1;
        private float m_DeadZone = 0.1f;
        /// <summary>
        /// Set only in OnTriggerEnter, so an entry rejected as too close stays ignored until the
        /// next enter.
        /// </summary>
        private bool m_ValidEntering = true;
        private Vector3 m_EnterPoint = Vector3.zero;
        /// <summary>
        /// Hover feedback and pressing start only once m_HighlightWaitTime seconds have passed
        /// since this time.
        /// </summary>
        private float m_EnterTime;
        private float m_HighlightWaitTime;
        private Transform m_TouchBaseTransform;
        private float m_TouchBaseDefault;
        private Transform m_BottomTransform;
        private bool m_IsClicked;
        private Action m_Clicked;
        private bool m_IsActive = true;
        private bool m_IsHoverHighlightActive;
        private bool m_IsToggled;
        private Action<bool> m_Toggled;
        private bool m_IsHeld;
        private Action<bool> m_Held;
        private Action<ButtonData.IndicatingColor> m_ChangeIndicatingColor;
        private Coroutine m_SetColorCoroutine;
        private Coroutine m_SetTouchBasePositionCoroutine;
        /// <summary>
        /// Zero point for ChangeTouchBasePosition; it stays 0 until Setup runs.
        /// </summary>
        private float m_DistanceBottomToTouchBaseDefault;
        private PushMode m_PushMode;
        private bool m_SimulateHolding;
        public enum PushMode {
            Click,
            Toggle,
            Hold
        }
        /// <summary>
        /// While a simulated hold is active, Held(true) and the held colour are re-sent every
        /// frame.
        /// </summary>
        void Update() {
            if (m_SimulateHolding && m_IsHeld)
                InvokeHeld();
        }
        internal void RegisterClickedCallback(Action callback) {
            m_Clicked += callback; 
        }
        internal void DeregisterClickedCallback(Action callback) {
            m_Clicked -= callback;
        }
        internal void RegisterToggledCallback(Action<bool> callback) {
            m_Toggled += callback;
        }
        internal void DeregisterToggledCallback(Action<bool> callback) {
            m_Toggled -= callback;
        }
        internal void RegisterHeldCallback(Action<bool> callback) {
            m_Held += callback;
        }
        internal void DeregisterHeldCallback(Action<bool> callback) {
            m_Held -= callback;
        }
        /// <summary>
        /// Snaps the new touch base to local z m_TouchBaseDefault straight away.
        /// </summary>
        internal void SetTouchBaseTransform(Transform transform) {
            m_TouchBaseTransform = transform;
            SetTouchBasePositionToDefault();
        }
        internal void SetBottomTransform(Transform transform) {
            m_BottomTransform = transform;
        }
        /// <summary>
        /// Reads both transforms, so SetBottomTransform and SetTouchBaseTransform must come first.
        /// </summary>
        internal void Setup() {
            m_DistanceBottomToTouchBaseDefault = (m_BottomTransform.position - m_TouchBaseTransform.position).magnitude;
        }
        internal void SetChangeIndicatingColor(Action<ButtonData.IndicatingColor> changeIndicatingColor) {
            m_ChangeIndicatingColor = changeIndicatingColor;
        }
        internal void SetIsActive(bool isActive) {
            m_IsActive = isActive;
        }
        internal void ChangePushMode(PushMode pushMode) {
            m_PushMode = pushMode;
        }
        internal void InvokeTestPush(bool mouseDown) {
            switch(m_PushMode) {
                case PushMode.Click:
                    if (mouseDown) {
                        InvokeClick();
                        m_TouchBaseTransform.localPosition = new Vector3(m_TouchBaseTransform.localPosition.x, m_TouchBaseTransform.localPosition.y, 1);
                        if (m_SetTouchBasePositionCoroutine != null)
                            StopCoroutine(m_SetTouchBasePositionCoroutine);
                        // Restarting the timer means repeated clicks keep the base pressed until
                        // 0.5 s after the last one.
                        m_SetTouchBasePositionCoroutine = StartCoroutine(SetTouchBaseToDefaultAfterSeconds(CLICKED_COLOR_TIME));
                    }
                    break;
                case PushMode.Toggle:
                    if (mouseDown) {
                        // Flipped before InvokeToggle so listeners receive the new state.
                        m_IsToggled = !m_IsToggled;
                        InvokeToggle();
                        if (m_IsToggled)
                            m_TouchBaseTransform.localPosition = new Vector3(m_TouchBaseTransform.localPosition.x, m_TouchBaseTransform.localPosition.y, 1);
                        else
                            SetTouchBasePositionToDefault();
                    }
                    break;
                case PushMode.Hold:
                    // Set before SimulateHolding so Update reports true each frame; on release
                    // SimulateHolding(false) sends Held(false) once and restores the normal
                    // colour.
                    m_IsHeld = mouseDown;
                    SimulateHolding(mouseDown);
                    if (mouseDown) {
                        m_TouchBaseTransform.localPosition = new Vector3(m_TouchBaseTransform.localPosition.x, m_TouchBaseTransform.localPosition.y, 1);
                    }
                    else {
                        SetTouchBasePositionToDefault();
                    }
                    break;
            }
        }
        internal void SimulateHolding(bool value) {
            m_SimulateHolding = value;
            if(!value) {
                InvokeHeld();
                ActivateNormalHighlighting();
            }
        }
        void OnTriggerEnter(Collider other) {
            if(!CheckIfInteractionIsValid(other))
                return;
            m_EnterPoint = other.transform.position;
            m_EnterTime = Time.time;
            float distance = CalculateDistance(other.transform);
            // Rejects fingers that enter already near the bottom, such as from the side. With
            // threshold 0.005, an entry at 0.003 never presses.
            m_ValidEntering = distance >= m_DeadZone * m_InteractionZone * m_TouchBaseTransform.lossyScale.z;
        }
        void OnTriggerStay(Collider other) {
            if(!CheckIfInteractionIsValid(other))
                return;
            if(!m_ValidEntering)
                return;
            if(m_EnterTime + m_HighlightWaitTime <= Time.time) {
                if(!m_IsClicked) {
                    ActivateHoverHighlighting();
                }
                float distance = CalculateDistance(other.transform);
                // In Hold mode m_IsClicked is not set, so Held(true) is raised on every stay step
                // while the finger touches the plane.
                if(distance <= 0 && m_IsClicked == false) {
                    HandleClickMechanism();
                    switch(m_PushMode) {
                        case PushMode.Click:
                            InvokeClick();
                            break;
                        case PushMode.Toggle:
                            InvokeToggle();
                            break;
                        case PushMode.Hold:
                            InvokeHeld();
                            break;
                    }
                }
                
                else if(!m_IsClicked)
                    ChangeTouchBasePosition(distance);
            }
        }
        void OnTriggerExit(Collider other) {
            if(!CheckIfInteractionIsValid(other))
                return;
            ActivateNormalHighlighting();
            SetTouchBasePositionToDefault();
            m_IsClicked = false;
            // Releasing in Hold mode sends Held(false) directly; the colour was already reset by
            // ActivateNormalHighlighting above.
            if(m_PushMode == PushMode.Hold && m_IsHeld) {
                m_IsHeld = false;
                m_Held?.Invoke(m_IsHeld);
            }
        }
        /// <summary>
        /// Depends only on m_IsActive; the collider is not inspected.
        /// </summary>
        private bool CheckIfInteractionIsValid(Collider other) {
            return m_IsActive;
        }
        private void ChangeTouchBasePosition(float distance) {
            if(m_TouchBaseTransform != null) {
                Vector3 localPosition = m_TouchBaseTransform.localPosition;
                
                // Guards against division by zero when the base is scaled flat.
                float scale = m_TouchBaseTransform.lossyScale.z == 0?0.00000001f:m_TouchBaseTransform.lossyScale.z;
                // Converts world distance to a local z offset. With a rest distance of 0.02, a
                // finger at 0.01 and scale 1, tempZ is 0.01. Fingers farther than the rest
                // distance give negative values, which are clamped below.
                float tempZ = -(distance - m_DistanceBottomToTouchBaseDefault) / scale;

                if( tempZ < m_TouchBaseDefault)
                    localPosition.z = m_TouchBaseDefault;
                else
                    localPosition.z = tempZ;
                m_TouchBaseTransform.localPosition = localPosition;
            }
        }
        private float CalculateDistance(Transform other) {
            // The normal points opposite the bottom's forward, so fingers on that side get
            // positive distances. Points behind the plane clamp to 0 and count as touching.
            Plane plane = new Plane(-m_BottomTransform.forward, m_BottomTransform.position);
            // For example, a finger 0.012 from the plane gives 0.007.
            float distance = plane.GetDistanceToPoint(other.position) - INDEX_FINGER_TRIGGER_RADIUS;
            if(distance < 0)
                distance = 0;
            return distance;
        }
        private void HandleClickMechanism() {
            switch(m_PushMode) {
                case PushMode.Click:
                    m_IsClicked = true;
                    ChangeTouchBasePosition(0);
                    break;
                case PushMode.Toggle:
                    m_IsClicked = true;
                    m_IsToggled = !m_IsToggled;
                    ChangeTouchBasePosition(0);
                    break;
                // Hold only marks held and moves nothing; the base keeps following the finger.
                case PushMode.Hold:
                    m_IsHeld = true;
                    break;
            }
        }
        private void InvokeClick() {
            m_Clicked?.Invoke();
            m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Clicked);
            if(m_SetColorCoroutine != null)
                StopCoroutine(m_SetColorCoroutine);
            // Holds the Clicked colour for 0.5 s, during which ActivateNormalHighlighting does
            // nothing.
            m_SetColorCoroutine = StartCoroutine(SetNormalHighlightingAfterSeconds(CLICKED_COLOR_TIME));
        }
        private void InvokeToggle() {
            m_Toggled?.Invoke(m_IsToggled);
            m_ChangeIndicatingColor?.Invoke(m_IsToggled ? ButtonData.IndicatingColor.Toggled : ButtonData.IndicatingColor.Normal);
        }
        private void InvokeHeld() {
            m_Held?.Invoke(m_IsHeld);
            // The Toggled colour doubles as the held colour.
            m_ChangeIndicatingColor?.Invoke(m_IsHeld ? ButtonData.IndicatingColor.Toggled : ButtonData.IndicatingColor.Normal);
        }
        /// <summary>
        /// The flag makes the Pushed colour go out once per hover instead of every stay step.
        /// </summary>
        private void ActivateHoverHighlighting() {
            if(m_IsHoverHighlightActive)
                return;
            m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Pushed);
            m_IsHoverHighlightActive = true;
        }
        private void ActivateNormalHighlighting() {
            // Leaves the Clicked colour in place; the delayed coroutine clears the handle and
            // calls back here.
            if(m_SetColorCoroutine != null)
                return;
            // In Toggle mode a button that is toggled on keeps its Toggled colour.
            if(m_PushMode == PushMode.Toggle && m_IsToggled == false ||
                m_PushMode != PushMode.Toggle)
                m_ChangeIndicatingColor?.Invoke(ButtonData.IndicatingColor.Normal);
            m_IsHoverHighlightActive = false;
        }
        private void SetTouchBasePositionToDefault() {
            if(m_TouchBaseTransform != null) {
                Vector3 localPosition = m_TouchBaseTransform.localPosition;
                localPosition.z = m_TouchBaseDefault;
                m_TouchBaseTransform.localPosition = localPosition;
            }
        }
        private IEnumerator SetNormalHighlightingAfterSeconds(float seconds) {
            yield return new WaitForSeconds(seconds);
            m_SetColorCoroutine = null;
            ActivateNormalHighlighting();
        }
        /// <summary>
        /// Undoes the z 1 push made by InvokeTestPush in Click mode.
        /// </summary>
        private IEnumerator SetTouchBaseToDefaultAfterSeconds(float seconds) {
            yield return new WaitForSeconds(seconds);
            SetTouchBasePositionToDefault();
        }
    }
}
