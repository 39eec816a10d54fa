using UnityEngine;

namespace WorldBuilder.Core
{
    /// <summary>
    /// The scene's sun: a directional light that takes a location's sun settings.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class SunComponent : MonoBehaviour
    {
        /// <summary>
        /// Null leaves the light unchanged. The light is forced to directional because the settings
        /// give only a rotation, no position.
        /// </summary>
        public void ApplyLocationSunData(SunData sunData)
        {
            if (sunData == null)
                return;
            var sun = GetComponent<Light>();
            sun.type = LightType.Directional;
            sun.color = sunData.Color;
            sun.intensity = sunData.Intensity;
            transform.rotation = Quaternion.Euler(sunData.Rotation);
        }
    }
}
