/*
 * Saved form of one node output: its guid, the connected input's guid, and its value type.
 */
using System;
using Newtonsoft.Json;
using WorldBuilder.Nodes;

namespace Worldbuilder.Nodes.FileIO
{
    [Serializable]
    public class OutputFileEntry
    {
        public Guid Identity;
        public Guid ConnectionGuid;
        public NodeFactory.VarType Type;
    }
}
