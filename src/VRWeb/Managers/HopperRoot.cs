using System;
using System.Collections.Generic;

namespace VRWeb.Managers
{
    /// <summary>
    /// Hopper's managers, each made once on first use and kept while the player runs.
    /// </summary>
    public static class HopperRoot
    {
        /// <summary>
        /// Static, so each manager lives for the whole run; nothing ever removes one. Dictionary is
        /// not thread-safe, so Get belongs on one thread.
        /// </summary>
        private static readonly Dictionary<Type, object> s_Managers = new Dictionary<Type, object>();

        /// <summary>
        /// The first call for a type creates it with its parameterless constructor. Later calls
        /// return that same instance.
        /// </summary>
        public static T Get<T>() where T : class, new()
        {
            if (!s_Managers.TryGetValue(typeof(T), out var manager))
            {
                manager = new T();
                s_Managers[typeof(T)] = manager;
            }
            return (T)manager;
        }
    }

    /// <summary>
    /// Hopper's portal manager: the parameters that live on while the user moves between worlds.
    /// </summary>
    public class PortalManager
    {
        public class PersistentParameters
        {
            public Dictionary<string, string> Params = new Dictionary<string, string>();
        }

        public PersistentParameters PersistentParams { get; } = new PersistentParameters();
    }
}
