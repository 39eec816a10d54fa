/*
 * Declares a color output connector that stores a Color and returns it directly through
 * GetColorValue, with no linked-input lookup or delegate. It gives OutputBase the caller's display
 * name and the Color type.
 */
using System;

using NodeFactory = WorldBuilder.Nodes.NodeFactory;

using UnityEngine.UIElements;
using UnityEngine;

namespace WorldBuilder.Nodes.IO
{
    public class ColorOutput : OutputBase
    {
        public const string CLASS_OUTPUTCONNECTOR_ENUM = "outputconnector_enum";

        private Color m_ColorValue;
        public Color GetColorValue { get { return m_ColorValue; } set { m_ColorValue = value; } }

        public ColorOutput(NodeTree nodeTree, Guid ownerGuid, Guid outputGuid,
            string displayName = "Color")
            : base(nodeTree, ownerGuid, outputGuid, displayName, NodeFactory.VarType.Color, NodeBase.SYMBOL_CIRCLE_FILLED)
        {
        }

        public enum BoolEnum
        {
            False = 0,
            True = 1,
        }
    }
}
