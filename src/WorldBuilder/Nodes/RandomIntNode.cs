/*
 * Defines a graph node with seed, min and max inputs and two int outputs: a number in a range and
 * a coin flip of 0 or 1. Both output functions share one lazily created generator per node. The
 * generator is seeded if the seed input is connected on first use. Which output is read first also
 * decides the unseeded fallback, because the two methods pick different fallbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class RandomIntNode : NodeBase, INodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private InputBase m_SeedInput;
        private InputBase m_MinInput;
        private InputBase m_MaxInput;
        private IntOutput m_RandomResult;
        private IntOutput m_RandomBoolResult;

        /// <summary>
        /// Class-wide unseeded generator. Only GetRandom falls back to it.
        /// </summary>
        private static System.Random m_StaticRandom;
        private System.Random m_Random;

        public static string NODE_GUID
        { get { return "a5c13296-8154-4399-bc4b-be74050ec4f1"; } }

        public static string NODE_CLASS_NAME
        { get { return "Random Number/Boolean"; } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }

        public static List<NodeFactory.VarType> InputTypes
        { get { return m_InputTypes; } }

        public static List<NodeFactory.VarType> OutputTypes
        { get { return m_OutputTypes; } }

        static RandomIntNode()
        {
            // Index order matters: MakeIO takes 0 as seed, 1 as min and 2 as max.
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int, NodeFactory.VarType.Int, NodeFactory.VarType.Int };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int, NodeFactory.VarType.Int };
            m_StaticRandom = new System.Random();
        }

        public RandomIntNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public RandomIntNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
            : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_SeedInput = Inputs[0];
            m_SeedInput.DisplayName = "seed";

            m_MinInput = Inputs[1];
            m_MinInput.DisplayName = "min";

            m_MaxInput = Inputs[2];
            m_MaxInput.DisplayName = "max";

            m_RandomResult = Outputs[0] as IntOutput;
            m_RandomResult.DisplayName = "random";
            m_RandomResult.SetGetValueFunc(GetRandom);

            m_RandomBoolResult = Outputs[1] as IntOutput;
            m_RandomBoolResult.DisplayName = "random bool";
            m_RandomBoolResult.SetGetValueFunc(GetRandom01);

        }

        private int GetRandom()
        {
            // The seed is read once, here. Later reads reuse the same generator without reseeding.
            if (m_Random == null)
            {
                if (m_SeedInput.HasValidConnection())
                {
                    m_Random = new System.Random(m_SeedInput.GetInt());
                }
                else
                {
                    m_Random = m_StaticRandom;
                }
            }

            // Math.Min and Math.Max allow the inputs in either order, and Next excludes the upper
            // bound. For example, min 7 and max 3 call Next(3,7) and give 3 to 6. Equal bounds,
            // such as 5 and 5, return 5.
            if (m_MinInput.HasValidConnection() && m_MaxInput.HasValidConnection())
            {
                return m_Random.Next(Math.Min(m_MinInput.GetInt(), m_MaxInput.GetInt()), Math.Max(m_MinInput.GetInt(), m_MaxInput.GetInt()));
            }
            else if (m_MaxInput.HasValidConnection()){
                // With only max connected, 0 serves as the other bound. Max 5 gives 0 to 4, and
                // max -3 gives -3 to -1.
                return m_Random.Next(Math.Min(0, m_MaxInput.GetInt()), Math.Max(0, m_MaxInput.GetInt()));
            }

            // With no range connected, the result is any non-negative int below int.MaxValue.
            return m_Random.Next();
        }

        private int GetRandom01()
        {
            if (m_Random == null)
            {
                if (m_SeedInput.HasValidConnection())
                {
                    m_Random = new System.Random(m_SeedInput.GetInt());
                }
                else
                {
                    // Unlike GetRandom, this fallback creates a generator private to this node
                    // instead of the class-wide one.
                    m_Random = new System.Random();
                }
            }
            // The upper bound is exclusive, so the result is 0 or 1.
            return m_Random.Next(0, 2);
        }
    }
}
