/*
 * Keeps one bare GameObject per remote user id, created the first time a join or a runtime update
 * names that id and then positioned from the network messages. Show stores the local user's id and
 * subscribes handlers to the NetworkManager's events, so nothing is tracked until it has been
 * called. Entries are removed when a user disconnects, and OnDestroy destroys whatever is left.
 * The position log runs on every TickRate-th runtime update.
 */
using System.Collections.Generic;
using Daltavio.VRWeb.MultiUser;
using Daltavio.VRWeb.NetworkMessages;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;

namespace VRWeb
{
    /// <summary>
    /// The other users of a multi-user world: one object per remote user, moved by the runtime server's updates and
    /// removed when the user leaves. Logs joins, avatar changes, errors and, once a second, where the others are.
    /// </summary>
    public class RemoteUsers : MonoBehaviour
    {
        /// <summary>
        /// Keyed by user id; each value is the transform of a GameObject this component created and
        /// later destroys.
        /// </summary>
        private readonly Dictionary<string, Transform> m_Users = new Dictionary<string, Transform>();
        private string m_OwnUserId;
        private int m_UpdateCount;

        public IReadOnlyDictionary<string, Transform> Users => m_Users;

        public void Show(NetworkManager networkManager, string ownUserId)
        {
            m_OwnUserId = ownUserId;
            networkManager.OnUserJoined += message => Debug.Log($"Multi-user: joined as {message.Guid}");
            networkManager.OnUserJoin += message =>
            {
                Debug.Log($"Multi-user: user {message.Guid} joined (avatar '{message.AvatarModel}')");
                // A join sets only the position, creating the object if no update has done so yet;
                // the rotation stays at identity until the first runtime update.
                GetUser(message.Guid).position = new Vector3(message.StartPosition.X, message.StartPosition.Y, message.StartPosition.Z);
            };
            networkManager.OnUserChangeAvatar += message => Debug.Log($"Multi-user: user {message.Guid} changed avatar to '{message.AvatarModel}' ({message.AvatarLink})");
            networkManager.OnError += error => Debug.LogError($"Multi-user server error: {error.ErrorMessage}");
            networkManager.OnUpdateRuntime += OnUpdateRuntime;
            networkManager.OnUserDisconnect += message =>
            {
                Debug.Log($"Multi-user: user {message.Guid} left");
                // Remove hands back the transform only for a known id, so a disconnect for an
                // unknown id destroys nothing.
                if (m_Users.Remove(message.Guid, out var user))
                    Destroy(user.gameObject);
            };
        }

        private void OnUpdateRuntime(UpdateRuntimeMessage message)
        {
            foreach (var user in message.VrUsers)
                Move(user.Guid, user.Transform);
            foreach (var user in message.NonVrUsers)
                Move(user.Guid, user.Transform);
            // With TickRate 20, this logs on the 20th, 40th and later updates. Mathf.Max(1, …)
            // keeps a zero or negative tick rate from dividing by zero; in that case it logs on
            // every update.
            if (++m_UpdateCount % Mathf.Max(1, message.TickRate) == 0)
            {
                foreach (var user in m_Users)
                    Debug.Log($"Multi-user: user {user.Key} at {user.Value.position}");
            }
        }

        private void Move(string userId, UserTransform userTransform)
        {
            // Skipping the local id means no object is ever made for the local user from runtime
            // updates.
            if (userId == m_OwnUserId)
                return;
            var user = GetUser(userId);
            user.position = new Vector3(userTransform.Position.X, userTransform.Position.Y, userTransform.Position.Z);
            // The four components are copied as they arrive, with no normalizing.
            user.rotation = new Quaternion(userTransform.Rotation.X, userTransform.Rotation.Y, userTransform.Rotation.Z, userTransform.Rotation.W);
        }

        private Transform GetUser(string userId)
        {
            if (!m_Users.TryGetValue(userId, out var user))
            {
                // The object has only a Transform, named after the id.
                user = new GameObject($"RemoteUser {userId}").transform;
                m_Users[userId] = user;
            }
            return user;
        }

        private void OnDestroy()
        {
            foreach (var user in m_Users.Values)
                Destroy(user.gameObject);
            m_Users.Clear();
        }
    }
}
