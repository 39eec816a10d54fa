/*
 * Saved form of one node input: its guid, the guid it connects to, and its value type.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.FileIO
{
    [Serializable]
    public class InputFileEntry
    {
        public Guid Identity;
        public Guid ConnectionGuid;
        public NodeFactory.VarType Type;
    }
}
