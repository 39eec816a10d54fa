/*
 * Exposes only whether the logic runner is running.
 */
using WorldBuilder.Parameter;
using UnityEngine.Scripting;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.Nodes
{
    public interface ILogicRunner
    {
        bool IsRunning { get; }
    }
}
