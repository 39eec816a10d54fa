/*
 * Defines a graph node with seed, min and max inputs and two float outputs: one value between min
 * and max, and one raw value in [0,1]. Both output functions share one generator per node, created
 * on whichever output is read first. With a seed connection at that moment it is a seeded
 * System.Random; otherwise it is a class-wide generator shared by every node of this class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class RandomFloatNode : NodeBase, INodeBase
    {
        private static List<NodeFactory.VarType> m_InputTypes;
        private static List<NodeFactory.VarType> m_OutputTypes;

        private InputBase m_SeedInput;
        private InputBase m_MinInput;
        private InputBase m_MaxInput;
        private FloatOutput m_RandomResult;
        private FloatOutput m_Random01Result;

        /// <summary>
        /// Created once in the static constructor and used by every unseeded instance, so their
        /// draws interleave in one shared sequence.
        /// </summary>
        private static System.Random m_StaticRandom;
        /// <summary>
        /// Stays null until an output is first read. After that it is never replaced, so a later
        /// seed change does not reseed this node.
        /// </summary>
        private System.Random m_Random;

        public static string NODE_GUID
        { get { return "698f9c44-7349-47d2-a24c-fb0d8415a073"; } }

        public static string NODE_CLASS_NAME
        { get { return "Random Float"; } }

        public override Guid NodeClassGuid
        { get { return Guid.Parse(NODE_GUID); } }

        public override string NodeClassName
        { get { return NODE_CLASS_NAME; } }

        public static List<NodeFactory.VarType> InputTypes
        { get { return m_InputTypes; } }

        public static List<NodeFactory.VarType> OutputTypes
        { get { return m_OutputTypes; } }

        static RandomFloatNode()
        {
            // Order matters: MakeIO reads index 0 as seed, 1 as min and 2 as max.
            m_InputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Int, NodeFactory.VarType.Float, NodeFactory.VarType.Float };
            m_OutputTypes = new List<NodeFactory.VarType>() { NodeFactory.VarType.Float, NodeFactory.VarType.Float };
            m_StaticRandom = new System.Random();
        }

        public RandomFloatNode(NodeTree nodeTree, Guid nodeInstanceGuid)
            : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
        }

        public RandomFloatNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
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

            m_RandomResult = Outputs[0] as FloatOutput;
            m_RandomResult.DisplayName = "random";
            m_RandomResult.SetGetValueFunc(GetRandom);

            m_Random01Result = Outputs[1] as FloatOutput;
            m_Random01Result.DisplayName = "random 01";
            m_Random01Result.SetGetValueFunc(GetRandom01);
        }

        private float GetRandom()
        {
            // The seed is read only here, on the first call. The seeded generator then yields the
            // same sequence each run for the same seed and call order.
            if(m_Random == null)
            {
                if(m_SeedInput.HasValidConnection())
                {
                    m_Random = new System.Random(m_SeedInput.GetInt());
                }
                else
                {
                    m_Random = m_StaticRandom;
                }
            }

            if(m_MinInput.HasValidConnection() && m_MaxInput.HasValidConnection())
            {
                return Mathf.Lerp(m_MinInput.GetFloat(), m_MaxInput.GetFloat(), (float) m_Random.NextDouble());
            }
            else if(m_MaxInput.HasValidConnection())
            {
                return Mathf.Lerp(m_MinInput.GetFloat(), m_MaxInput.GetFloat(), (float)m_Random.NextDouble());
            }

            // NextDouble gives t in [0,1), so the result runs from min toward max. For example,
            // min 2, max 6 and t 0.25 give 3. If min exceeds max, such as 6 and 2, the same t
            // gives 5.
            return Mathf.Lerp(m_MinInput.GetFloat(), m_MaxInput.GetFloat(), (float)m_Random.NextDouble());
        }

        private float GetRandom01()
        {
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

            // This call and GetRandom advance the same generator, so reading one output changes
            // what the other returns next.
            return (float)m_Random.NextDouble();
        }

    }
}
