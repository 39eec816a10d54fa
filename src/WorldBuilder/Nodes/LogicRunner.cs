/*
 * Loads a location's logic file into a NodeTree and drives it each frame while running is switched
 * on. LoadLogicFileLocal reads and builds the tree, compiles its IO, then reconnects group inputs
 * and outputs from each GroupNode's patch set. SetRunTree raises OnIsRunningChanged, and its
 * StartRun handler runs every StartNode once when running turns on. After that, Update runs every
 * UpdateNode of both trees each frame. Two trees are kept, a world tree and a location tree, and
 * each run step skips a tree that is null.
 */
using System;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;
using NodeFile = Worldbuilder.Nodes.FileIO.NodeFile;

namespace WorldBuilder.Nodes {
    public class LogicRunner : MonoBehaviour, ILogicRunner {
        [SerializeField] GameObject m_ReferenceProviderGO = null;

        NodeTree      m_WorldNodeTree;
        NodeFile      m_WorldNodeFile;

        NodeTree             m_LocationNodeTree;
        NodeFile             m_LocationNodeFile;
        private bool         m_RunTree                             = false;
        IReferenceProvider m_ReferenceProvider;
        NodeFactory          m_NodeFactory;
        private bool         m_HasCurrentLocationLogicFileBeenLoaded = false;

        const string TEMP_FILE_NAME = "currentLocationLogicTempFile.wbl";

        public NodeTree WorldNodeTree => m_WorldNodeTree;
        public NodeFile WorldNodeFile => m_WorldNodeFile;
        public string   WorldNodeFilePath => "";
        

        public NodeTree LocationNodeTree => m_LocationNodeTree;
        public NodeFile LocationNodeFile => m_LocationNodeFile;
        /// <summary>
        /// Reads through the reference provider, so it is usable only after LoadLogicFileLocal has
        /// set one.
        /// </summary>
        public string LocationNodeFilePath => m_ReferenceProvider.LoadedLocation.LogicPath;

        public event Action<bool> OnIsRunningChanged;
        public bool IsRunning => m_RunTree;

        void Awake() {
            m_NodeFactory                = new NodeFactory();
            
            // This ties StartRun to every SetRunTree call, including calls that stop running,
            // which StartRun ignores.
            OnIsRunningChanged                     += StartRun;
        }

        private void OnDestroy() {
            OnIsRunningChanged -= StartRun;
        }

        void Update() {
            if (!m_RunTree) return;

            // The world tree runs before the location tree in each frame.
            RunNodeTree(m_WorldNodeTree);
            RunNodeTree(m_LocationNodeTree);
        }

        public void RefreshNodeFactory() {
            m_NodeFactory?.Refresh();
        }

        public void LoadLogicFileLocal(string path, IReferenceProvider referenceProvider, out string fileContent) {
            // Must be set before LoadNodeTree, which passes it to the new NodeTree and to
            // BuildTree.
            m_ReferenceProvider = referenceProvider;
            
            // On a read failure this still yields an empty tree and an empty NodeFile, so the
            // steps below run on nothing rather than failing.
            m_LocationNodeFile = LoadNodeTree(path, out  m_LocationNodeTree, out fileContent);
            m_LocationNodeTree.CompileIO();
            m_LocationNodeTree.LogicRunner = this;

            foreach ( var node in m_LocationNodeTree.NodeList )
            {
                if ( node.Value is GroupNode groupNode )
                {
                    PatchGroupIOReferences(m_LocationNodeTree, groupNode.GroupPatchSet);
                }
            }

            // Set even when the file could not be read, since LoadNodeTree reports that only in
            // the log.
            m_HasCurrentLocationLogicFileBeenLoaded = true;
        }

        

        /// <summary>
        /// Setting the same value again still raises the event, so calling with true twice reruns
        /// every StartNode.
        /// </summary>
        public void SetRunTree(bool runTree) {
            m_RunTree = runTree;
            OnIsRunningChanged?.Invoke(m_RunTree);
        }
        
        /// <summary>
        /// Only opening and reading the file are guarded. A read error is logged and returns an
        /// empty NodeFile with fileContent "{}", while an error thrown later by parsing or
        /// BuildTree goes to the caller. The running flag is restored to its value on entry on both
        /// the read-failure and success paths.
        /// </summary>
        NodeFile LoadNodeTree(string path, out NodeTree nodeTree, out string fileContent) {
            bool wasRunningBeforeLoad = m_RunTree;
            string jsonString         = "{}";
            // The tree is created before reading so the out parameter is set on every path.
            nodeTree              = new NodeTree(m_ReferenceProvider, m_NodeFactory);


            nodeTree.CurrentGroupGuid = NodeTree.INVALID_GUID;

            try {
                var reader = System.IO.File.OpenText(path);
                jsonString    = reader.ReadToEnd();
                fileContent = jsonString;
                reader.Close();
            }
            catch (Exception exception) {
                Debug.LogError($"Couldn't read logic file {path}: {exception.Message}");
                m_RunTree = wasRunningBeforeLoad;
                fileContent = "{}";
                return new NodeFile();
            }

            var nodeFile = NodeFile.LoadFromJsonString(jsonString);

            nodeFile.BuildTree(nodeTree, m_ReferenceProvider);

            Debug.Log("successfully loaded NodeTree file from " + path);

            m_RunTree = wasRunningBeforeLoad;

            return nodeFile;
        }
        
        void StartRun(bool isRunning) {
            if ( !isRunning ) return;

            StartRunNodeTree(m_WorldNodeTree);
            StartRunNodeTree(m_LocationNodeTree);
        }

        void RunNodeTree(NodeTree nodeTree) {
            if ( nodeTree == null ) return;

            foreach ( var node in nodeTree.NodeList ) {
                if ( node.Value is UpdateNode n )
                    n.Run();
            }
        }

        void StartRunNodeTree(NodeTree nodeTree) {
            if ( nodeTree == null ) return;

            foreach ( var node in nodeTree.NodeList ) {
                if ( node.Value is StartNode n )
                    n.Run();
            }
        }
        
        /// <summary>
        /// Rewires the connections listed in a group's patch set so that each input's
        /// OutputReference and its output's InputReference point at each other. In
        /// InputToOutputRefs, From names an input and To names an output; OutputToInputRefs is the
        /// reverse. A pair where either guid is not found in the tree is logged and left unchanged.
        /// </summary>
        void PatchGroupIOReferences(NodeTree nodeTree, GroupNode.PatchSet patchSet) {
            foreach ( GroupNode.PatchElement patch in patchSet.InputToOutputRefs ) {
                var source = nodeTree.FindInput(patch.From);
                var target = nodeTree.FindOutput(patch.To);

                if ( source is null || target is null ) {
                    Debug.LogWarning("patch failed");
                    continue;
                }

                source.OutputReference = target.OutputGuid;
                target.InputReference  = source.InputGuid;
            }

            foreach ( GroupNode.PatchElement patch in patchSet.OutputToInputRefs ) {
                var source = nodeTree.FindOutput(patch.From);
                var target = nodeTree.FindInput(patch.To);

                if ( target is null || source is null ) {
                    Debug.LogWarning("patch failed");
                    continue;
                }

                target.OutputReference = source.OutputGuid;
                source.InputReference  = target.InputGuid;
            }
        }
    }
}
