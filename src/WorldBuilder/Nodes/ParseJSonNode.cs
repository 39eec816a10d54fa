/*
 * Provides a graph node that takes one JSON string input and has two string outputs. The first
 * output passes the input through unchanged. The second output returns the string value found at a
 * JSON path stored in the node's saved extra data. Both outputs are pulled: they read the input
 * each time they are asked, and nothing is cached. A newly created node has an empty path, so its
 * result is always empty.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;
using static WorldBuilder.Nodes.NodeFactory;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using System.Collections.Generic;

namespace WorldBuilder.Nodes
{
    public class ParseJSonNode : NodeBase, INodeBase
    {
        public static string NODE_GUID { get { return "fda49b44-6df0-4465-ba3d-6db91198af43"; } }
        public static string NODE_CLASS_NAME { get { return "Parse JSON"; } }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }

        /// <summary>
        /// These lists are shared by every instance and filled once by the static constructor; the
        /// base constructor uses them to build one string input and two string outputs.
        /// </summary>
        private static List<VarType> m_InputTypes;
        private static List<VarType> m_OutputTypes;

        public static List<VarType> InputTypes => m_InputTypes;
        public static List<VarType> OutputTypes => m_OutputTypes;

        private InputBase m_JsonStringInput;

        private StringOutput m_JsonStringOutput;
        private StringOutput m_JsonResultOutput;

        private string m_PatternString = "";

        static ParseJSonNode()
        {
            m_InputTypes = new List<VarType>()
            {
                VarType.String
            };
            m_OutputTypes = new List<VarType>()
            {
                VarType.String,
                VarType.String
            };
        }
        
        public ParseJSonNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
        }
        public ParseJSonNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
        {
            // The extra data id selects an entry in the file's string table; without one, the path
            // stays empty.
            m_PatternString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : "";
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            // The indices follow the type lists: input 0 is the JSON text, output 0 is the
            // pass-through and output 1 is the extracted value.
            m_JsonStringInput = Inputs[0];
            m_JsonStringInput.DisplayName = "JSon string";

            m_JsonStringOutput = Outputs[0] as StringOutput;
            m_JsonStringOutput.DisplayName = "JSon string";
            m_JsonStringOutput.SetGetValueFunc(() => { return m_JsonStringInput.GetString(); });
            m_JsonResultOutput = Outputs[1] as StringOutput;
            m_JsonResultOutput.DisplayName = "result";
            m_JsonResultOutput.SetGetValueFunc(ExtractPattern);
        }


        private string ExtractPattern()
        {
            var pattern = m_PatternString;
            var jsonString = m_JsonStringInput.GetString();

            if (string.IsNullOrEmpty(pattern) || string.IsNullOrEmpty(jsonString))
            {
                return "";
            }

            // A missing root marker is added, so ".a.b" becomes "$.a.b"; with the JSON
            // {"a":{"b":"x"}} the result is then "x".
            if (!pattern.StartsWith("$"))
            {
                pattern = "$" + pattern;
            }

            string result = "";
            // Any exception from parsing or selecting is caught and logged, and the result stays
            // an empty string.
            try
            {
                result = JToken.Parse(jsonString).SelectToken(pattern).Value<string>();
            }
            catch
            {
                Debug.LogWarning("Failed to parse JSON");
            }

            return result;

        }
    }

}
