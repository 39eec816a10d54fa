/*
 * Uses reflection to find every concrete NodeBase subclass in the loaded assemblies and turns each
 * into a NodeDescription. A description holds the node's name, class guid and searchable flag,
 * plus two constructor delegates: one for a new node (NodeTree, Guid) and one for a loaded node
 * (NodeTree, NodeFile, NodeFileEntry). The list is built in the constructor and rebuilt by
 * Refresh; every lookup and creation method scans it by class guid. Creating a node invokes the
 * matching delegate and adds the result to the NodeTree, logging exceptions instead of rethrowing
 * them. Types that lack a required static property or constructor, or that reuse a guid, are
 * logged and left out.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Worldbuilder.Nodes.FileIO;
using WorldBuilder.Nodes.IO;
using WorldBuilder.Plugins;

namespace WorldBuilder.Nodes
{
    public class NodeFactory
    {
        /// <summary>
        /// The context given to every description built here; ListData also uses it as its default.
        /// </summary>
        public const string STD_CONTEXT = "DALTAVIO";

        /// <summary>
        /// Replaced whenever Refresh runs and read by all the creation and lookup methods.
        /// </summary>
        private List<NodeDescription> m_NodeDescriptons;

        public enum VarType
        {
            Flow,
            String,
            Bool,
            Vector2,
            Vector3,
            Vector4,
            Float,
            Int,
            GameObject,
            Color,
            Image2D,
            Image360,
            Audio,
            Model,
            TaskDescription
        }

        public class ListData
        {
            public string Context = STD_CONTEXT;
            public string Name;
            public VarType VarType;
            public System.Func<NodeTree, Guid, NodeBase> create;
        }

        public class NodeDescription
        {
            /// <summary>
            /// classId must be a guid string; new Guid throws otherwise, and GetNodeDescriptionList
            /// catches and logs that.
            /// </summary>
            public NodeDescription(string name, string context, string classId, bool isSearchable, Func<NodeTree, Guid, NodeBase> create, Func<NodeTree, NodeFile, NodeFileEntry, NodeBase> load)
            {
                this.name = name;
                this.context = context;
                this.isSearchable = isSearchable;
                this.create = create;
                this.load = load;
                classGuid = new Guid(classId);
            }

            public string name;
            public string context;

            public bool isSearchable;

            public Func<NodeTree, Guid, NodeBase> create;
            public Func<NodeTree, NodeFile, NodeFileEntry, NodeBase> load;

            public Guid classGuid;
        }

        public NodeFactory()
        {
            Refresh();
        }

        public void Refresh()
        {
            m_NodeDescriptons = GetNodeDescriptionList();
        }

        /// <summary>
        /// Gives the node a fresh instance guid. If the delegate throws, or is null, the method
        /// returns null and the tree is left unchanged.
        /// </summary>
        public NodeBase CreateNode(NodeTree nodeTree, Func<NodeTree, Guid, NodeBase> create)
        {
            NodeBase node = null;
            try
            {
                node = create?.Invoke(nodeTree, Guid.NewGuid());
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            if (node != null)
                nodeTree.AddNode(node);

            return node;
        }

        /// <summary>
        /// Uses the first description whose class guid matches the file entry. Because AddNode sits
        /// inside the try, a failure in loading or in adding is logged as a warning and the scan
        /// moves on; with no successful match the method returns null.
        /// </summary>
        public NodeBase CreateNode(NodeTree nodeTree, IReferenceProvider referenceProvider, NodeFile nodeFile, NodeFileEntry nodeFileEntry)
        {
            foreach (var nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.classGuid == nodeFileEntry.ClassGuid)
                {
                    try
                    {
                        var node = nodeDescription.load?.Invoke(nodeTree, nodeFile, nodeFileEntry);
                        nodeTree.AddNode(node);
                        return node;
                    }
                    catch (Exception exception)
                    {
                        Debug.LogWarning($"cannot create node of class {nodeFileEntry.ClassGuid}, Exception: {exception}");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the create delegate with signalGuid as the instance guid, so the new node's
        /// instance id equals the signal id; returns null when no class matches.
        /// </summary>
        public NodeBase CreateSignalNode(NodeTree nodeTree, Guid signalGuid, Guid nodeClassGuid)
        {
            NodeBase node = null;
            foreach (var nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.classGuid == nodeClassGuid)
                {
                    try
                    {
                        node = nodeDescription.create?.Invoke(nodeTree, signalGuid);
                        nodeTree.AddNode(node);
                        return node;
                    }
                    catch (Exception exception)
                    {
                        Debug.LogWarning($"cannot create node of class {nodeClassGuid} for signal {signalGuid}, Exception: {exception}");
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Compares in lower case. An empty title or "flow" returns every searchable description;
        /// any other text is matched as a case-insensitive substring of the name, so "del" finds
        /// "Delay". Descriptions that are not searchable never appear.
        /// </summary>
        public List<NodeDescription> FilterTitles(string title)
        {
            var titles = new List<NodeDescription>();
            title = title.ToLower();
            foreach (var nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.isSearchable)
                    if (title == "" || title == "flow"|| nodeDescription.name.ToLower().Contains(title))
                        titles.Add(nodeDescription);
            }

            return titles;
        }

        public NodeDescription GetNodeDescription(Guid classGuid)
        {
            foreach (var nodeDescription in m_NodeDescriptons)
            {
                if (nodeDescription.classGuid == classGuid)
                {
                    return nodeDescription;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks against a fixed set of five signal node classes, parsing each NODE_GUID string on
        /// every call.
        /// </summary>
        public static bool IsSignalNode(Guid nodeClassGuid)
        {
            if (nodeClassGuid == Guid.Parse(BoolSignalNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(FloatSignalNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(IntSignalNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(StringSignalNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(ObjectSignalNode.NODE_GUID))
                return true;

            return false;
        }

        /// <summary>
        /// Checks against the fixed set of five signal event node classes in the same way.
        /// </summary>
        public static bool IsSignalEventNode(Guid nodeClassGuid)
        {
            if (nodeClassGuid == Guid.Parse(BoolSignalEventNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(IntSignalEventNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(FloatSignalEventNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(StringSignalEventNode.NODE_GUID))
                return true;
            if (nodeClassGuid == Guid.Parse(ObjectSignalEventNode.NODE_GUID))
                return true;

            return false;
        }

        private static List<NodeDescription> GetNodeDescriptionList()
        {
            // One set is shared across all types, so when two types declare the same guid, the one
            // enumerated first is kept and the second throws and is logged.
            var guids = new HashSet<string>();
            var nodeDescriptions = new List<NodeDescription>();
            foreach (var nodeType in GetAllNodeTypes())
            {
                try
                {
                    var nodeDescription = CreateNodeDescriptionFromType(nodeType, guids);
                    if (nodeDescription != null) nodeDescriptions.Add(nodeDescription);
                }
                catch (Exception exception)
                {
                    Debug.LogError(exception);
                }
            }

            return nodeDescriptions;
        }

        private static List<Type> GetAllNodeTypes()
        {
            var nodeTypes = new List<Type>();

            var nodeBaseType = typeof(NodeBase);
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    // When an assembly only partly loads, the types that did load are kept and the
                    // null slots are dropped, so one bad assembly does not hide nodes from the
                    // rest.
                    types = exception.Types.Where(type => type != null).ToArray();
                }
                // IsSubclassOf also matches indirect subclasses; abstract intermediate classes are
                // excluded because they cannot be constructed.
                nodeTypes.AddRange(types
                    .Where(myType => myType.IsClass && !myType.IsAbstract && myType.IsSubclassOf(nodeBaseType)));
            }

            return nodeTypes;
        }

        private static NodeDescription CreateNodeDescriptionFromType(Type type, HashSet<string> guids)
        {
            // The lookup searches only public static properties, so a NODE_CLASS_NAME declared as
            // a field or const would not be found; FlattenHierarchy also lets an inherited public
            // static property count.
            var nodeClassNameProperty = type.GetProperty("NODE_CLASS_NAME",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            if (nodeClassNameProperty == null)
                throw new NotImplementedException("Node " + type.Name + " has no property of type string and name \"NODE_CLASS_NAME\"");

            var name = nodeClassNameProperty.GetValue(null) as string;

            var nodeClassGuidProperty = type.GetProperty("NODE_GUID",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            if (nodeClassGuidProperty == null)
                throw new NotImplementedException("Node " + type.Name + " has no property of type string and name \"NODE_GUID\"");

            var guid = nodeClassGuidProperty.GetValue(null) as string;

            // A duplicate guid makes this type fail, and GetNodeDescriptionList catches and logs
            // the exception.
            if (guids.Contains(guid))
                throw new Exception("A node with the same node guid already exists! guid: " + guid);

            guids.Add(guid);

            // This property is optional; a type without it is treated as searchable.
            var isSearchableProperty = type.GetProperty("IsSearchable",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

            var isSearchable = true;
            if (isSearchableProperty != null)
            {
                isSearchable = (bool) isSearchableProperty.GetValue(null);
            }

            // GetConstructor with only a type array finds public instance constructors only, so
            // both node constructors must be public.
            var createConstructorInfo = type.GetConstructor(new Type[]{ typeof(NodeTree), typeof(Guid)});
            if (createConstructorInfo == null)
                throw new NotImplementedException("Node " + type.Name + " has no constructor with types: NodeTree, Guid");

            // The delegate captures the ConstructorInfo; an exception inside the node constructor
            // reaches callers wrapped in a TargetInvocationException, which the CreateNode methods
            // catch and log.
            Func<NodeTree, Guid, NodeBase> create =
                (nodeTree, guidInNodeTree) => createConstructorInfo.Invoke(new object[] {nodeTree, guidInNodeTree}) as NodeBase;

            var loadConstructorInfo = type.GetConstructor(new Type[]{typeof(NodeTree), typeof(NodeFile), typeof(NodeFileEntry)});
            if (loadConstructorInfo == null)
                throw new NotImplementedException("Node " + type.Name + " has no constructor with types: NodeTree, NodeFile, NodeFileEntry");

            Func<NodeTree, NodeFile, NodeFileEntry, NodeBase> load =
                (nodeTree, nodeFile, nodeFileEntry) =>
                    loadConstructorInfo.Invoke(new object[] {nodeTree, nodeFile, nodeFileEntry}) as NodeBase;

            // Passes the guid as a string; the NodeDescription constructor parses it into
            // classGuid.
            return new NodeDescription(name, STD_CONTEXT, guid, isSearchable, create, load);
        }
    }
}
