/*
 * Acts as an IReferenceProvider for deserialization in which only three members return real
 * objects. AssetImporter returns an AssetImport created with the provider, HopperReference is
 * found on a GameObject assigned in the Inspector, and HopperParameters is read from the
 * PortalManager's persistent parameters. Every other property is a getter-only auto-property with
 * no initializer or setter, so it always returns null or default.
 */
using Scripts.Interfaces.References;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Unity.Mathematics;
using VRWeb.Managers;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Localization;
using WorldBuilder.Editor;
using WorldBuilder.Hopper;
using WorldBuilder.Licensing;
using WorldBuilder.Parameter;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Themes;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.UI;

namespace Scripts.Serialization
{
    /// <summary>
    /// As a MonoBehaviour it must sit on a scene GameObject, so that Unity assigns the serialized
    /// field and calls Awake.
    /// </summary>
    public class DeserializationReferenceProvider : MonoBehaviour, IReferenceProvider
    {
        /// <summary>
        /// Must hold a component that implements IHopperReference; otherwise GetComponent returns
        /// null and HopperReference stays null.
        /// </summary>
        [SerializeField] GameObject m_HopperReferenceGO;

        private IHopperReference m_HopperReference;
        private WorldBuilder.AssetManagment.IAssetImporter m_AssetImporter = new AssetImport();

        public event System.Action<IProject> OnProjectLoaded;
        public event System.Action<ILocation> OnLocationLoaded;

        private void Awake()
        {
            // HopperReference is null until Awake has run.
            m_HopperReference = m_HopperReferenceGO.GetComponent<IHopperReference>();
        }

        public LoadProcessHooks LoadProcessHooks { get; }
        public SaveProcessHooks SaveProcessHooks { get; }
        public ISettingsSystem BuilderSettings { get; }
        public ILocalizationSystem LocalizationSystem { get; }
        public IParameterSystem GlobalParameters { get; }
        public IPluginProvider PluginProvider { get; }
        public IAssetDatabase AssetDatabase { get; }
        /// <summary>
        /// Reads the field initialized at construction, so every call returns the same importer
        /// instance.
        /// </summary>
        public WorldBuilder.AssetManagment.IAssetImporter AssetImporter { get { return m_AssetImporter; } }
        public IProject Project { get; }
        public ILocation LoadedLocation { get; }
        public Transform HiddenVisualObjectsParent { get; }
        public IMouseHandler MouseHandler { get; }
        public IWorldEditor WorldEditor { get; }
        public ICommandMapper CommandMapper { get; }
        public IHopperReference HopperReference { get { return m_HopperReference; } }
        /// <summary>
        /// Not cached: each access resolves the PortalManager through HopperRoot again.
        /// </summary>
        public Dictionary<string, string> HopperParameters { get { return HopperRoot.Get<PortalManager>().PersistentParams.Params; } }
        public IPlacingManager PlacingManager { get; }
        public IUIThemeLoader ThemeLoader { get; }
        public IUIElementFactory ElementFactory { get; }
        public IIconProvider IconProvider { get; }
        public IUIProgressScreen ProgressScreen { get; }
        public IUIAnimator UIAnimator { get; }
        public IPopupSystem PopupSystem { get; }
        public IMenu MainMenu { get; }
        public ISubMenu SettingsMenu { get; }
        public ISubMenu WorldMenu { get; }
        public VisualElement StartUIRoot { get; }
        public VisualElement HUD_UIRoot { get; }
        /// <summary>
        /// Because Vector2Int is a struct, this reads as (0, 0) rather than null.
        /// </summary>
        public Vector2Int ReferenceResolution { get; }
        public IUIProjectsScreenController ProjectsScreenController { get; }
        public IUICreateProjectScreenController CreateProjectScreenController { get; }
        public IUIAssetManagerController AssetManagerController { get; }
        public IUIExportPageController ExportPageController { get; }
        public IUIInspectorController InspectorController { get; }
        public IUIAssetDataProvider AssetDataProvider { get; }
        public ICursorController CursorController { get; }
        public ICameraController CameraController { get; }
        public ILocationViewToolbar LocationViewToolbar { get; }
        public ILicenseManager LicenseManager { get; }
        public IObjectReinstantiator ObjectReinstantiator { get; }
        public ISubMenu ImportersMenu { get; }

        public IAssetImportManager AssetImportManager { get; }
    }
}
