/*
 * MonoBehaviour base exposing one static Instance: the first to awake claims it, later ones leave
 * it alone, and only the holder clears it when destroyed.
 */
using UnityEngine;

namespace WorldBuilder.Core.Commands
{
    public abstract class CommandSystemBase : MonoBehaviour
    {
        public static CommandSystemBase Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
                Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        public abstract void ExecuteCommand(Command command);
    }
}
