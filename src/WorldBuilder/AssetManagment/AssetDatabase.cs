/*
 * Keeps an in-memory list of Asset objects, reachable through a static Instance, and answers
 * lookups by ID, by ID string, or by type with optional provider and text filters. Adding or
 * removing an asset sets a dirty flag. The flag stays set until a caller resets it through
 * SetIsDirty, so other code can poll IsDirty to learn that the list changed since it last
 * synchronised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class AssetDatabase : MonoBehaviour, IAssetDatabase
    {
        private List<Asset> m_Assets = new List<Asset>();
        /// <summary>
        /// The first AssetDatabase to run Awake claims this; later instances leave it unchanged,
        /// and it is only cleared when that same instance is destroyed.
        /// </summary>
        public static AssetDatabase Instance { get; private set; }

        private bool m_IsDirty;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void AddAsset(Asset asset)
        {
            if (asset == null)
            {
                return;
            }

            // Adding the same object a second time is logged and ignored, and the dirty flag stays
            // as it was.
            if (m_Assets.Contains(asset))
            {
                Debug.Log("Skipped adding");
                return;
            }

            // Avoid duplicate entries when a different asset instance carries an ID that is already registered.
            if (m_Assets.Any(entry => entry.MetaData.Id == asset.MetaData.Id))
            {
                return;
            }
            
            m_Assets.Add(asset);
            m_IsDirty = true;
        }

        public void RemoveAsset(Asset asset)
        {
            if (asset == null)
            {
                return;
            }

            // The dirty flag is set even when the asset was not in the list and nothing was
            // removed.
            m_Assets.Remove(asset);
            m_IsDirty = true;
        }

        /// <summary>
        /// Linear scan that returns the first asset with a matching ID, or null.
        /// </summary>
        public Asset Search(Guid id)
        {
            foreach (Asset asset in m_Assets)
            {
                if(asset.MetaData.Id == id)
                {
                    return asset;
                }
            }
            return null;
        }

        public Asset Search(string guidString)
        {
            Guid id;
            // A null or malformed string yields null rather than an exception.
            if(Guid.TryParse(guidString, out id))
            {
                return Search(id);
            }
            return null;
        }

        /// <summary>
        /// Returns a new list of the assets whose type is in types, which must not be null;
        /// providers, when given, also limits the result to those providers. The term is matched as
        /// a case-insensitive substring against the field chosen by options, and a null term skips
        /// the text filter. Example: the term "Tree" with the Name option matches an asset named
        /// "Old tree".
        /// </summary>
        public List<Asset> Search(List<AssetTypes> types, string searchTerm = null, List<IAssetsProvider> providers = null, IAssetDatabase.SearchOptions options = IAssetDatabase.SearchOptions.Name)
        {
            List<Asset> returnList = new List<Asset>();
            if (searchTerm != null)
            {
                searchTerm = searchTerm.ToLower();
            }
            foreach (Asset asset in m_Assets)
            {
                if (providers != null && !providers.Contains(asset.Provider))
                {
                    continue;
                }

                if (types.Contains(asset.MetaData.AssetType))
                {
                    switch (options)
                    {
                        case IAssetDatabase.SearchOptions.Name:
                            if (!ReferenceEquals(searchTerm, null) && !asset.MetaData.Name.ToLower().Contains(searchTerm))
                            {
                                continue;
                            }
                            break;
                        case IAssetDatabase.SearchOptions.OriginCreator:
                            if(!ReferenceEquals(searchTerm, null) && !asset.MetaData.Origin.Creator.ToLower().Contains(searchTerm))
                            {
                                continue;
                            }
                            break;
                        // Any other option applies no text filter, so every asset of a listed type
                        // is returned.
                        default:
                            break;
                    }

                    returnList.Add(asset);
                }
            }
            return returnList;
        }

        public bool IsDirty()
        {
            return m_IsDirty;
        }

        public void SetIsDirty(bool value)
        {
            m_IsDirty = value;
        }
    }
}
