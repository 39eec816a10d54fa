/*
 * Keeps a GameObject's active state in step with a saved visibility flag, which can be changed
 * directly or by an incoming Boolean signal. AfterDeserialization applies the saved flag and
 * connects the signal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class VisibilityData : DataComponentBase
    {
        [JsonProperty("IsVisible")]
        private bool m_IsVisible = true;
        [JsonIgnore]
        public bool IsVisible
        {
            get
            {
                return m_IsVisible;
            }
        }

        [JsonIgnore]
        public SignalConnector IsVisibleSignalConnector
        {
            get
            {
                return m_IsVisibleSignalConnector;
            }
        }
        [JsonProperty("IsVisibleSignalConnector")]
        private SignalConnector m_IsVisibleSignalConnector = new SignalConnector(SignalTypes.Boolean, SignalTypes.Unknown);

        #region Serialization

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {

        }

        #endregion

        #region Change Values

        /// <summary>
        /// Stores the flag and sets the object active or inactive to match.
        /// </summary>
        public void ChangeVisibility(bool isVisible)
        {
            m_IsVisible = isVisible;
            gameObject.SetActive(isVisible);
        }

        #endregion


        /// <summary>
        /// Refers to no assets, so it always returns null.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            return null;
        }

        /// <summary>
        /// Removing the handler before adding it keeps repeated calls from subscribing twice.
        /// </summary>
        public override void AfterDeserialization()
        {
            gameObject.SetActive(m_IsVisible);

            m_IsVisibleSignalConnector.Setup();
            m_IsVisibleSignalConnector.IncomingBoolActions -= ChangeVisibility;
            m_IsVisibleSignalConnector.IncomingBoolActions += ChangeVisibility;
        }

        #region Signal Handling

        /// <summary>
        /// Ignores the old value and applies the new one.
        /// </summary>
        private void ChangeVisibility(bool oldValue, bool newValue)
        {
            ChangeVisibility(newValue);
        }

        #endregion
    }
}
