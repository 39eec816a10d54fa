// Stand-in for the editor application's reference provider, the one it hands to plugins and windows: it holds the
// builder settings (a SettingsSystem on a file) and the UI services of EditorUI.cs; every other service is null.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Commands;
using WorldBuilder.Core.Localization;
using WorldBuilder.Editor;
using WorldBuilder.Hopper;
using WorldBuilder.Licensing;
using WorldBuilder.Nodes;
using WorldBuilder.Parameter;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.Themes;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.UI;

namespace WorldBuilderEditor
{
    /// <summary>
    /// Holds builder settings loaded from the given file, a localization that echoes keys, an
    /// element factory built on it, the Importers submenu and an asset-type data provider; every
    /// other member returns null or default.
    /// </summary>
    public sealed class EditorReferenceProvider : IReferenceProvider
    {
        private readonly SettingsSystem m_BuilderSettings = new SettingsSystem();
        private readonly EditorLocalization m_Localization = new EditorLocalization();
        private readonly EditorElementFactory m_ElementFactory;

        /// <summary>The Importers menu: the editor builds it with <see cref="EditorSubMenu.Build"/>.</summary>
        public readonly EditorSubMenu Importers = new EditorSubMenu();

        public EditorReferenceProvider(string builderSettingsFile)
        {
            m_BuilderSettings.Load(builderSettingsFile);
            m_ElementFactory = new EditorElementFactory(m_Localization);
        }

        public ISettingsSystem BuilderSettings => m_BuilderSettings;
        public ILocalizationSystem LocalizationSystem => m_Localization;
        public IUIElementFactory ElementFactory => m_ElementFactory;
        public ISubMenu ImportersMenu => Importers;
        public IUIAssetDataProvider AssetDataProvider { get; } = new EditorAssetDataProvider();

        /// <summary>
        /// The empty accessors drop every subscription, so handlers added to these two events never
        /// run in this stub.
        /// </summary>
        public event Action<IProject> OnProjectLoaded { add { } remove { } }
        public event Action<ILocation> OnLocationLoaded { add { } remove { } }
        public Scripts.Interfaces.References.LoadProcessHooks LoadProcessHooks => null;
        public Scripts.Interfaces.References.SaveProcessHooks SaveProcessHooks => null;
        public IParameterSystem GlobalParameters => null;
        public IPluginProvider PluginProvider => null;
        public IAssetDatabase AssetDatabase => null;
        public WorldBuilder.AssetManagment.IAssetImporter AssetImporter => null;
        public IProject Project => null;
        public ILocation LoadedLocation => null;
        public Transform HiddenVisualObjectsParent => null;
        public IMouseHandler MouseHandler => null;
        public IWorldEditor WorldEditor => null;
        public ICommandMapper CommandMapper => null;
        public IHopperReference HopperReference => null;
        public Dictionary<string, string> HopperParameters => null;
        public IPlacingManager PlacingManager => null;
        public ILicenseManager LicenseManager => null;
        public IObjectReinstantiator ObjectReinstantiator => null;
        public IAssetImportManager AssetImportManager => null;
        public IUIThemeLoader ThemeLoader => null;
        public IIconProvider IconProvider => null;
        public IUIProgressScreen ProgressScreen => null;
        public IUIAnimator UIAnimator => null;
        public IPopupSystem PopupSystem => null;
        public IMenu MainMenu => null;
        public ISubMenu SettingsMenu => null;
        public ISubMenu WorldMenu => null;
        public VisualElement StartUIRoot => null;
        public VisualElement HUD_UIRoot => null;
        public Vector2Int ReferenceResolution => default;
        public IUIProjectsScreenController ProjectsScreenController => null;
        public IUICreateProjectScreenController CreateProjectScreenController => null;
        public IUIAssetManagerController AssetManagerController => null;
        public IUIExportPageController ExportPageController => null;
        public IUIInspectorController InspectorController => null;
        public ICursorController CursorController => null;
        public ICameraController CameraController => null;
        public ILocationViewToolbar LocationViewToolbar => null;
    }
}
