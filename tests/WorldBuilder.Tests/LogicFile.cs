/*
 * Node classes are found through their public static NODE_GUID string property, and the tree's IO
 * is compiled again after each node is added. Save reaches NodeFile's non-public SaveInputs
 * (static) and SaveOutputs (instance) by reflection, so renaming them or changing their parameters
 * breaks it at runtime. Extra data strings go into the file's string list under a new GUID on each
 * save. Run loads the written file into a new LogicRunner and sets its tree running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Tests
{
    /// <summary>
    /// Builds a logic file (.wbl) as the node editor would: nodes made by the factory, connected through their
    /// inputs, saved with NodeFile's own input and output writers, plus each node's extra data string.
    /// </summary>
    public class LogicFile
    {
        public readonly NodeTree Tree = new NodeTree(null, new NodeFactory());
        private readonly Dictionary<Guid, string> m_ExtraData = new Dictionary<Guid, string>();

        public NodeBase Add<T>(string extraData = null) where T : NodeBase
        {
            // A node type without a public static NODE_GUID property fails here with an exception.
            var classGuid = Guid.Parse((string)typeof(T).GetProperty("NODE_GUID").GetValue(null));
            var node = Tree.NodeFactory.CreateNode(Tree, Tree.NodeFactory.GetNodeDescription(classGuid).create);
            Tree.CompileIO();
            if (extraData != null)
                m_ExtraData[node.NodeInstanceGuid] = extraData;
            return node;
        }

        public NodeBase AddSignalNode<T>(Guid signalId) where T : NodeBase
        {
            var classGuid = Guid.Parse((string)typeof(T).GetProperty("NODE_GUID").GetValue(null));
            var node = Tree.NodeFactory.CreateSignalNode(Tree, signalId, classGuid);
            Tree.CompileIO();
            // CreateSignalNode may return null; then nothing is stored and null is returned.
            if (node != null)
                m_ExtraData[node.NodeInstanceGuid] = signalId.ToString(); // signal nodes load their signal id from the extra data
            return node;
        }

        public static void Connect(NodeBase from, int output, NodeBase to, int input)
        {
            // A refused connection throws, with the node titles and indices in the message.
            Assert(to.Inputs[input].TryConnectTo(from.Outputs[output]), $"connect {from.Title}[{output}] -> {to.Title}[{input}]");
        }

        public string Save(string path)
        {
            var file = new NodeFile();
            var saveInputs = typeof(NodeFile).GetMethod("SaveInputs", BindingFlags.NonPublic | BindingFlags.Static);
            var saveOutputs = typeof(NodeFile).GetMethod("SaveOutputs", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var node in Tree.NodeList.Values)
            {
                var entry = new NodeFileEntry
                {
                    Identity = node.NodeInstanceGuid,
                    ClassGuid = node.NodeClassGuid,
                    GroupGuid = node.GroupGuid,
                    Title = node.Title,
                    VarMode = node.VariableMode
                };
                saveInputs.Invoke(null, new object[] { node, entry });
                saveOutputs.Invoke(file, new object[] { node, entry });
                if (m_ExtraData.TryGetValue(node.NodeInstanceGuid, out var extraData))
                {
                    // A new string id on every save, so two saves of one tree differ in these ids.
                    entry.ExtraDataStringId = Guid.NewGuid();
                    // The string list is created only when the first node with extra data is
                    // saved.
                    file.StringList ??= new Dictionary<Guid, string>();
                    file.StringList[entry.ExtraDataStringId] = extraData;
                }
                file.NodeFileEntries.Add(entry);
            }
            File.WriteAllText(path, JsonConvert.SerializeObject(file));
            return path;
        }

        /// <summary>Starts a logic file as LoadLogicFileProcess does.</summary>
        public static LogicRunner Run(string path, IReferenceProvider referenceProvider = null)
        {
            var logicRunner = new GameObject("LogicRunner").AddComponent<LogicRunner>();
            // The load result is discarded, and SetRunTree(true) starts the tree after loading.
            logicRunner.LoadLogicFileLocal(path, referenceProvider, out _);
            logicRunner.SetRunTree(true);
            return logicRunner;
        }

        private static void Assert(bool condition, string what)
        {
            if (!condition)
                throw new InvalidOperationException("Logic file: cannot " + what);
        }
    }
}
