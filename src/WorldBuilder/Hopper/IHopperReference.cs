/*
 * A host reference that changes the location from a file path, shows info, warning and error
 * popups, and exposes the player rig. Each popup takes any number of label and action pairs as its
 * buttons parameter.
 */
using System;
using UnityEngine;

namespace WorldBuilder.Hopper
{
    public interface IHopperReference
    {
        void ChangeLocation(string vrmlFilePath);

        void ShowInfoPopup(string title, string message, params (string label, Action action)[] buttons);
        void ShowWarningPopup(string title, string message, params (string label, Action action)[] buttons);
        void ShowErrorPopup(string title, string message, params (string label, Action action)[] buttons);

        IRig Rig { get; }
    }

    /// <summary>
    /// Body, head and hand positions and directions of the rig, all as Vector3; rotations here are
    /// Vector3 too rather than Quaternion.
    /// </summary>
    public interface IRig
    {
        Vector3 GetPosition();
        Vector3 GetForward();
        void SetAvatarPosition(Vector3 position, Vector3 forward);

        Vector3 GetHeadPosition();
        Vector3 GetHeadRotation();
        Vector3 GetGazeDirection();

        Vector3 GetLeftHandPosition();
        Vector3 GetLeftHandRotation();
        Vector3 GetLeftHandDirection();

        Vector3 GetRightHandPosition();
        Vector3 GetRightHandRotation();
        Vector3 GetRightHandDirection();
    }
}
