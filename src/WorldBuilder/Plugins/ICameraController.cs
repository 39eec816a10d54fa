/*
 * Gives the camera, places it behind the start position, and signals camera movement or rotation.
 */
using System;
using UnityEngine;

namespace WorldBuilder.Plugins
{
    public interface ICameraController
    {
        Camera Camera { get; }
        void PlaceCameraBehindStartPosition();
        event Action OnCameraMovedOrRotated;
    }
}
