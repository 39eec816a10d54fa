/*
 * Exposes one color value on a single output socket. A new node starts as yellow, with a fresh
 * output id and no connection. A loaded node takes its color from the file's Vector4 list, keyed
 * by the output's id, and is marked editable; its group is also restored.
 */
using System;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Nodes
{
    public class ColorNode : NodeBase
    {
        public static string NODE_GUID => "4cf07da6-a511-43bc-b685-f1b95792909e";
        public static string NODE_CLASS_NAME => "Color";
        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
        public override string NodeClassName => NODE_CLASS_NAME;

        ColorOutput m_ColorOutput;
        InputBase m_Vector4Input;

        public ColorNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            Initialize(nodeInstanceGuid, Color.yellow, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public ColorNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            VariableMode = VarMode.editable;

            // The saved Vector4 is converted to a Color by Unity, with x, y, z and w mapped to r,
            // g, b and a. The lookup key is the output socket's identity.
            Initialize(nodeFileEntry.Identity,
                (Color)nodeFile.Vector4List[nodeFileEntry.Outputs[0].Identity],
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid);

            GroupGuid = nodeFileEntry.GroupGuid;
        }

        void Initialize(Guid nodeInstanceGuid, Color colorValue, Guid outputId, Guid outputRef)
        {
            m_ColorOutput = new ColorOutput(NodeTree, nodeInstanceGuid, outputId, "Color");
            // The starting color is stored through the GetColorValue property.
            m_ColorOutput.GetColorValue = colorValue;
            m_ColorOutput.InputReference = outputRef;
            Outputs.Add(m_ColorOutput);
        }
    }
}
