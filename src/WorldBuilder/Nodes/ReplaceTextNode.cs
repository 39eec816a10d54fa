/*
 * Builds a node whose string output returns the source input with every occurrence of a stored key
 * replaced by the replace input's value. The key is not a connector. A new node starts with an
 * empty key, and a loaded node reads its key from the file's string list. The result is computed
 * by the Replace callback when the output's value is asked for, so it follows the current inputs.
 */
using System;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class ReplaceTextNode : NodeBase
    {
        InputBase m_SourceInput;
        InputBase m_ReplaceInput;
        StringOutput m_ResultOutput;
        float m_Result;
        /// <summary>
        /// Text to search for; while empty, the output passes the source through unchanged.
        /// </summary>
        string m_Key;
        public static string NODE_GUID => "1b273f78-38cd-4c9d-b694-831e7d6af27e";
        public static string NODE_CLASS_NAME => "Replace Text";

        public ReplaceTextNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            m_Key = "";
            MakeIO(nodeInstanceGuid, Guid.NewGuid(), NodeTree.INVALID_GUID,
                 Guid .NewGuid(), NodeTree.INVALID_GUID, Guid.NewGuid(), NodeTree.INVALID_GUID);
        }
        public ReplaceTextNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : 
            base(nodeTree, nodeFileEntry.Identity)
        {
            // The key comes from the file's string list at the entry's ExtraDataStringId.
            m_Key = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            // Saved connectors are read by position: input 0 is source, input 1 is replace, output
            // 0 is result.
            MakeIO(nodeFileEntry.Identity,  
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid );
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid, Guid sourceInputId, Guid sourceInputRef,
            Guid replaceInputId, Guid replaceInputRef, Guid resultOutputId, Guid resultOutputRef)
        {
            m_SourceInput = new InputBase(NodeTree, nodeInstanceGuid, sourceInputId, "source",
                NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);
            m_SourceInput.OutputReference = sourceInputRef;
            Inputs.Add(m_SourceInput);

            m_ReplaceInput = new InputBase(NodeTree, nodeInstanceGuid, replaceInputId, "replace",
                NodeFactory.VarType.String, SYMBOL_CIRCLE_FILLED);            
            // Besides String, the replace input accepts GameObject, numeric, Bool and vector
            // connections; its value is read with GetString.
            m_ReplaceInput.CompatibleTypes = new System.Collections.Generic.List<NodeFactory.VarType>
            {
                NodeFactory.VarType.GameObject,
                NodeFactory.VarType.Float,
                NodeFactory.VarType.Bool,
                NodeFactory.VarType.Int,
                NodeFactory.VarType.Vector2, 
                NodeFactory.VarType.Vector3,
                NodeFactory.VarType.Vector4
            };
            m_ReplaceInput.OutputReference = replaceInputRef;
            Inputs.Add(m_ReplaceInput);

            // Replace is the value callback, so the result is recomputed from the inputs each time
            // it runs.
            m_ResultOutput = new StringOutput(NodeTree, nodeInstanceGuid, resultOutputId, Replace);
            m_ResultOutput.InputReference = resultOutputRef;
            m_ResultOutput.DisplayName = "result";
            Outputs.Add(m_ResultOutput);
        }
     
        private string Replace()
        {
            // Without a source the result is an empty string, even if replace is connected.
            if(!m_SourceInput.HasValidConnection())
            {
                return "";
            }

            // This guard also keeps the empty key away from String.Replace, which throws on an
            // empty search string.
            if(!m_ReplaceInput.HasValidConnection() || String.IsNullOrEmpty(m_Key))
            {
                return m_SourceInput.GetString();
            }

            // Replacement is ordinal and covers all matches; for example source "a-b-c", key "-"
            // and replace "+" give "a+b+c".
            return m_SourceInput.GetString().Replace(m_Key, m_ReplaceInput.GetString());
        }        

        public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);

        public override string NodeClassName => NODE_CLASS_NAME;
    }
}
