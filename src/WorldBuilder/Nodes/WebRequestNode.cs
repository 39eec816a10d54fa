/*
 * Implements a node that sends an HTTP request when flow arrives and reports the outcome through
 * separate success and error flow outputs plus a string value output. The method and URL come from
 * a Params object, which is either the defaults or JSON read from the node's saved extra data. The
 * header and payload come from optional string inputs that are read at send time. RunAction builds
 * and starts a WebRequestProcess, then continues the main flow output without waiting. Later, the
 * process's onFinished callback stores the response text in m_Result and picks the success or
 * error output. GetValue exposes m_Result to anything that reads the value output.
 */
using System;
using System.Collections.Generic;
using static WorldBuilder.Nodes.NodeFactory;
using Worldbuilder.Nodes.FileIO;
using Daltavio.Processes;
using Worldbuilder.Nodes;
using UnityEngine.UIElements;
using UnityEngine;
using WorldBuilder.Nodes.IO;

namespace WorldBuilder.Nodes
{
    public class WebRequestNode : NodeBase, INodeBase
    {

        /// <summary>
        /// Holds the node's saved settings; StringToMethodType matches MessageType against the
        /// names of the method enum.
        /// </summary>
        public class Params
        {
            public string MessageType;

            public string Url;
        }

        private IO.InputBase m_FlowInput;
        private IO.InputBase m_HeaderInput;
        private IO.InputBase m_PayloadInput;

        private IO.OutputBase m_FlowOutput;
        private IO.OutputBase m_SuccessFlowOut;
        private IO.OutputBase m_ErrorFlowOut;
        private IO.StringOutput m_ResultOut;

        private WebRequestNode.Params m_Params;
        private List<string> m_MessageTypes;

        private DropdownField m_MessageTypeDropdown;
        private TextField m_UrlTextField;
        private string m_Result;

        public static string NODE_GUID { get { return "48f562e5-40a5-46c1-b7de-f4a9df4b1723"; } }
        public static string NODE_CLASS_NAME { get { return "Web Request"; } }


        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get { return NODE_CLASS_NAME; } }



        public WebRequestNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
        {
            // Names of the four supported methods in a fixed order; MessageTypeIndex uses this
            // order to map a method name to a position.
            m_MessageTypes = new List<string>()
            {
                WebRequestProcess.MethodTypes.POST.ToString(),
                WebRequestProcess.MethodTypes.GET.ToString(),
                WebRequestProcess.MethodTypes.PUT.ToString(),
                WebRequestProcess.MethodTypes.DELETE.ToString()
            };

            m_Result = "";
            m_Params = new WebRequestNode.Params()
            {
                MessageType = "POST",
                Url = "http://mydomain/myendpoint"
            };

            MakeIO(NodeInstanceGuid,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(),NodeTree.INVALID_GUID, 
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID,
                Guid.NewGuid(), NodeTree.INVALID_GUID);
        }

        public WebRequestNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
        {
            m_Result = "";
            // The extra data id selects a string-table entry holding the Params JSON; without one,
            // the same defaults as a new node are used.
            m_Params = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID
                ? Newtonsoft.Json.JsonConvert.DeserializeObject<WebRequestNode.Params>(nodeFile.StringList[nodeFileEntry.ExtraDataStringId])
                : new WebRequestNode.Params() { MessageType = "POST", Url = "http://mydomain/myendpoint" };

            // The indices must follow the order in which MakeIO adds the ports: the inputs are
            // flow, header and payload, and the outputs are flow, success, error and value.
            MakeIO(nodeFileEntry.Identity,
                nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
                nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
                nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
                nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
                nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
                nodeFileEntry.Outputs[2].Identity, nodeFileEntry.Outputs[2].ConnectionGuid,
                nodeFileEntry.Outputs[3].Identity, nodeFileEntry.Outputs[3].ConnectionGuid);
            GroupGuid = nodeFileEntry.GroupGuid;
        }

        private void MakeIO(Guid nodeInstanceGuid,
            Guid flowInputId, Guid flowInputRef,
            Guid headerInputId, Guid headerInputRef,
            Guid payloadInputId, Guid payloadInputRef,
            Guid flowOutputId, Guid flowOutputRef,
            Guid successFlowOutId, Guid successFlowOutRef,
            Guid errorFlowOutId, Guid errorFlowOutRef,
            Guid resultOutputId, Guid resultOutputRef)
        {
            //input1
            m_FlowInput = new IO.InputBase(NodeTree, nodeInstanceGuid, flowInputId, "", VarType.Flow, SYMBOL_FLOW);
            m_FlowInput.OutputReference = flowInputRef;
            m_FlowInput.RunAction = RunAction;
            Inputs.Add(m_FlowInput);

            //input2
            m_HeaderInput = new IO.InputBase(NodeTree, nodeInstanceGuid, headerInputId, "Header", VarType.String, SYMBOL_CIRCLE_FILLED);
            m_HeaderInput.OutputReference = headerInputRef;
            Inputs.Add(m_HeaderInput);

            //input3
            m_PayloadInput = new IO.InputBase(NodeTree, nodeInstanceGuid, payloadInputId, "Payload", VarType.String, SYMBOL_CIRCLE_FILLED);
            m_PayloadInput.OutputReference = payloadInputRef;
            Inputs.Add(m_PayloadInput);


            //output1
            m_FlowOutput = new IO.OutputBase(NodeTree, nodeInstanceGuid, flowOutputId, "", VarType.Flow, SYMBOL_FLOW);
            m_FlowOutput.InputReference = flowOutputRef;
            Outputs.Add(m_FlowOutput);
  
            //output2
            m_SuccessFlowOut = new IO.OutputBase(NodeTree, nodeInstanceGuid, successFlowOutId, "on success", VarType.Flow, SYMBOL_FLOW);
            m_SuccessFlowOut.InputReference = successFlowOutRef;
            Outputs.Add(m_SuccessFlowOut);

            //output3
            m_ErrorFlowOut = new IO.OutputBase(NodeTree, nodeInstanceGuid, errorFlowOutId, "on error", VarType.Flow, SYMBOL_FLOW);
            m_ErrorFlowOut.InputReference = errorFlowOutRef;
            Outputs.Add(m_ErrorFlowOut);
            

            // The value output calls GetValue on each read, so it reports the latest response
            // text, or an empty string before any request has set it.
            m_ResultOut = new IO.StringOutput(
              NodeTree, nodeInstanceGuid, resultOutputId,
              GetValue,
              canEditValue: false,
              "Text");
            m_ResultOut.InputReference = resultOutputRef;
            m_ResultOut.DisplayName = "Value";
            Outputs.Add(m_ResultOut);

        }

        /// <summary>
        /// Searches m_MessageTypes in order for messageType; an unknown name returns 0, the same as
        /// "POST", so a caller cannot tell a miss from the first entry.
        /// </summary>
        private int MessageTypeIndex(string messageType)
        {
            int index = 0;
            foreach (var type in m_MessageTypes)
            {
                if (type == messageType)
                {
                    return index;
                }
                index++;
            }

            return 0;
        }

        private WebRequestProcess.MethodTypes StringToMethodType(string method)
        {
            WebRequestProcess.MethodTypes result;
            // Enum.TryParse is case-sensitive here, so "GET" parses but "get" falls back to POST.
            if(Enum.TryParse(method, out result)){

                return result;
            }

            return WebRequestProcess.MethodTypes.POST;
  
        }

        private void RunAction()
        {
            SendWebRequest();
            // Run is called after SendWebRequest returns, so the main flow output continues at
            // once. The success or error output fires when the request completes, except for a bad
            // URL, where the error output fires before Run.
            Run();
        }

        private string GetValue()
        {
            return m_Result;
        }

        private void SendWebRequest()
        {

            // Only well-formed absolute URLs are sent; a relative path or malformed text puts a
            // message in m_Result and takes the error output without starting a request.
            if (!Uri.IsWellFormedUriString(m_Params.Url, UriKind.Absolute)){
                m_Result = "invalid URL!! (" + m_Params.Url + ")";
                RunFlowOutput(m_ErrorFlowOut);
                return;
            }
            
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // Stays null when the payload input is not connected, so the process receives null
            // instead of an empty string.
            string payload = null;

            if (m_PayloadInput.HasValidConnection())
            {
                payload = m_PayloadInput.GetString();
            }

            headers["Content-Type"] = "application/json";
            headers["accept"] = "*/*";
            
            if (m_HeaderInput.HasValidConnection())
            {
                var headerToken = m_HeaderInput.GetString();

                // A token "abc" becomes "Bearer abc", while a token already starting with "Bearer
                // " is used unchanged.
                headers["Authorization"] = headerToken.StartsWith("Bearer ") ? headerToken : $"Bearer {headerToken}";
            }


            WebRequestProcess process = new WebRequestProcess(
                StringToMethodType(m_Params.MessageType),
                "Node WebRequest",
                m_Params.Url,
                payload,
                headers,
                null);

            // The handler copies the process's Result before choosing the output, so anything
            // reading the value output sees the new text when the success or error branch runs.
            process.onFinished += delegate (Process.ProcessStatus status)
            {
                m_Result = process.Result;
                RunFlowOutput(status == Process.ProcessStatus.Success ? m_SuccessFlowOut : m_ErrorFlowOut);
            };

            process.Start();

        }
    }
}
