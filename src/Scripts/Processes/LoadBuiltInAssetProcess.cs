/*
 * Creates a Unity primitive when the asset is a GameObject whose name parses as a PrimitiveType;
 * otherwise LoadedObject stays null and the process still finishes without error. It ends on its
 * first step, so Start returns with it already Finished.
 */
using System;
using System.Collections;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace Scripts.Processes
{
    /// <summary>
    /// Creates a built-in asset: a primitive object named after it (Cube, Sphere, ...).
    /// </summary>
    public class LoadBuiltInAssetProcess : Process
    {
        private readonly AssetMetaData m_AssetMetaData;

        public object LoadedObject { get; private set; }

        public LoadBuiltInAssetProcess(AssetMetaData assetMetaData) : base($"Load Built-In Asset: {assetMetaData.Name}")
        {
            m_AssetMetaData = assetMetaData;
        }

        protected override IEnumerator ProcessFunc()
        {
            // The parse is case-sensitive, so "cube" creates nothing.
            if (m_AssetMetaData.AssetType == AssetTypes.GameObject &&
                Enum.TryParse(m_AssetMetaData.Name, out PrimitiveType primitiveType))
            {
                var primitive = GameObject.CreatePrimitive(primitiveType);
                primitive.name = m_AssetMetaData.Name;
                LoadedObject = primitive;
            }
            yield break;
        }
    }
}
