/*
 * Spawns a copy of an asset when its "Spawn" flow input runs. The asset is found in AssetDatabase
 * by a GUID string kept as the node's extra data. The port types come from the static lists handed
 * to the base constructor. MakeIO takes the ports at the matching indexes and names them. A
 * GameObject asset is cloned. Any other asset gets an empty GameObject, and a GltfImport asset has
 * each of its scenes instantiated under that object. The copy is then named, activated, and
 * optionally parented, positioned and rotated from connected inputs. After that the flow
 * continues.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;
using WorldBuilder.Core.Components;
using WorldBuilder.AssetManagment;
using GLTFast;
using Object = UnityEngine.Object;

namespace WorldBuilder.Nodes
{
    public class SpawnObjectNode : NodeBase
    {
        /// <summary>
        /// The order sets the indexes MakeIO reads: 0 flow, 1 position, 2 rotation, 3 parent. Every
        /// instance shares these lists.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Vector3,
            NodeFactory.VarType.Vector3,
            NodeFactory.VarType.GameObject
        };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow
        };

        IO.InputBase m_FlowIn;
        IO.InputBase m_PositionInput;
        IO.InputBase m_RotationInput;
        IO.InputBase m_ParentInput;

        List<Asset> m_Assets;
        string m_AssetGuidString;
        NodeTree m_NodeTree;
        public static string NODE_GUID { get => "cb9ea505-beb1-45cb-bd1c-d40a0952898d"; }
        public static string NODE_CLASS_NAME { get => "Spawn Object"; }
        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get => NODE_CLASS_NAME; }
        public static bool IsSearchable { get => false; }
        public static List<NodeFactory.VarType> InputTypes { get => m_InputTypes; }
        public static List<NodeFactory.VarType> OutputTypes { get => m_OutputTypes; }

        public SpawnObjectNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            // A new node starts with the string of Guid.Empty, so Guid.Parse in SpawnObject can
            // parse it.
            m_AssetGuidString = Guid.Empty.ToString();
        }

        public SpawnObjectNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            m_AssetGuidString = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_FlowIn = Inputs[0];
            m_FlowIn.DisplayName = "Spawn";
            m_FlowIn.RunAction = () => {
                SpawnObject();
            };

            m_PositionInput = Inputs[1];
            m_PositionInput.DisplayName = "position";

            m_RotationInput = Inputs[2];
            m_RotationInput.DisplayName = "rotation";

            m_ParentInput = Inputs[3];
            m_ParentInput.DisplayName = "parent";

            Outputs[0].DisplayName = "Run";
        }

        private void SpawnObject()
        {
            if (AssetDatabase.Instance == null)
            {
                Debug.LogWarning("AssetDatabase is null. Can't spawn object");
                return;
            }                

            // Guid.Parse throws a FormatException if the stored string is not a GUID.
            var asset = AssetDatabase.Instance.Search(Guid.Parse(m_AssetGuidString));
            GameObject parentObject = null;

            // Only a GameObject asset is cloned. Any other asset yields an empty object that
            // serves as a container.
            var spawnedObject = asset.GetObject() is GameObject go ? Object.Instantiate(go) : new GameObject();
            if (asset.GetObject() is GltfImport gltfImport)
            {
                // The scene instantiation tasks are started but not awaited, so
                // AdjustInstantiatedGltfImport runs without waiting for them to finish.
                for (int sceneIndex = 0; sceneIndex < gltfImport.SceneCount; sceneIndex++)
                    gltfImport.InstantiateSceneAsync(spawnedObject.transform, sceneIndex);
                Model3DHelper.AdjustInstantiatedGltfImport(spawnedObject);
            }
            spawnedObject.name = asset.MetaData.Name;
            spawnedObject.SetActive(true);

            // Parenting comes before position and rotation. Those two are set in world space, so
            // they take effect as world values under the new parent.
            if (m_ParentInput.HasValidConnection())
            {
                parentObject = ObjectManager.Instance.GetObjectIdentifierData(m_ParentInput.GetGameObjectId())?.gameObject;
                // With worldPositionStays false the local transform is kept. If the lookup fails,
                // the parent is null and the object stays at the root.
                spawnedObject.transform.SetParent(parentObject?.transform, false);
            }
            if (m_PositionInput.HasValidConnection())
            {
                spawnedObject.transform.position = m_PositionInput.GetVector3();
            }
            if (m_RotationInput.HasValidConnection())
            {
                // eulerAngles takes degrees in world space.
                spawnedObject.transform.eulerAngles = m_RotationInput.GetVector3();
            }

            Debug.Log("Spawn Object: " + asset.MetaData.Name + " | Parent: " + (parentObject == null ? "null" : parentObject.name));
            Run();
        }
    }
}
