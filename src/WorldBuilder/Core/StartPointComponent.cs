using UnityEngine;

namespace WorldBuilder.Core
{
    /// <summary>
    /// The place in the scene where the user starts a location.
    /// </summary>
    public class StartPointComponent : MonoBehaviour
    {
        /// <summary>
        /// Null leaves the point unchanged. Rotation is Euler angles in degrees.
        /// </summary>
        public void SetStartPoint(StartPointData startPointData)
        {
            if (startPointData == null)
                return;
            transform.position = startPointData.Position;
            transform.rotation = Quaternion.Euler(startPointData.Rotation);
        }
    }
}
