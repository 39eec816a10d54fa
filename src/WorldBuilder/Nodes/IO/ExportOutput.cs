/*
 * Provides an output connector that adds nothing to OutputBase. The caller picks the display name,
 * variable type and symbol class, and the filled circle symbol is used when no symbol class is
 * given.
 */
using System;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;
using WBType = WorldBuilder.Nodes.NodeFactory.VarType;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;
using NodeFileEntry = Worldbuilder.Nodes.FileIO.NodeFileEntry;

namespace WorldBuilder.Nodes.IO
{
    public class ExportOutput : OutputBase
    {
        public ExportOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid, string displayName, NodeFactory.VarType varType, string symbolClass = NodeBase.SYMBOL_CIRCLE_FILLED)
            : base(nodeTree, ownerGuid, outputGuid, displayName, varType, symbolClass)
        {
        }
    }
}
