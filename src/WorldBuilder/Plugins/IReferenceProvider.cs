/*
 * One object through which plugins and processes reach the rest of the builder. It offers events
 * for project and location loading, load and save hooks, and the settings, localization,
 * parameter, plugin, asset, editor, licensing and UI systems, plus the loaded project and
 * location. LoadLocalAssetProcess receives one and passes it on to the memory stream loader.
 */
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
using WorldBuilder.Plugins.Themes;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.UI;

namespace WorldBuilder.Plugins
{
    public interface IReferenceProvider
    {
        event Action<IProject> OnProjectLoaded;
        event Action<ILocation> OnLocationLoaded;

        Scripts.Interfaces.References.LoadProcessHooks LoadProcessHooks { get; }
        Scripts.Interfaces.References.SaveProcessHooks SaveProcessHooks { get; }

        ISettingsSystem BuilderSettings { get; }
        ILocalizationSystem LocalizationSystem { get; }
        IParameterSystem GlobalParameters { get; }
        IPluginProvider PluginProvider { get; }
        IAssetDatabase AssetDatabase { get; }
        /// <summary>
        /// Qualified because inside WorldBuilder.Plugins the bare name IAssetImporter means the
        /// plugin interface; this property returns the file and stream importer instead.
        /// </summary>
        AssetManagment.IAssetImporter AssetImporter { get; }
        IProject Project { get; }
        ILocation LoadedLocation { get; }
        Transform HiddenVisualObjectsParent { get; }
        IMouseHandler MouseHandler { get; }
        IWorldEditor WorldEditor { get; }
        ICommandMapper CommandMapper { get; }
        IHopperReference HopperReference { get; }
        Dictionary<string, string> HopperParameters { get; }
        IPlacingManager PlacingManager { get; }
        ILicenseManager LicenseManager { get; }
        IObjectReinstantiator ObjectReinstantiator { get; }
        IAssetImportManager AssetImportManager { get; }
        IUIThemeLoader ThemeLoader { get; }
        IUIElementFactory ElementFactory { get; }
        IIconProvider IconProvider { get; }
        IUIProgressScreen ProgressScreen { get; }
        IUIAnimator UIAnimator { get; }
        IPopupSystem PopupSystem { get; }

        /// <summary>
        /// The main menu plus three submenus, one each for settings, importers and the world.
        /// </summary>
        IMenu MainMenu { get; }
        ISubMenu SettingsMenu { get; }
        ISubMenu ImportersMenu { get; }
        ISubMenu WorldMenu { get; }

        /// <summary>
        /// Root elements of the start screen and the HUD, and the reference resolution for UI
        /// layout.
        /// </summary>
        VisualElement StartUIRoot { get; }
        VisualElement HUD_UIRoot { get; }
        Vector2Int ReferenceResolution { get; }

        /// <summary>
        /// Controllers of the main screens, the inspector, the cursor, the camera and the location
        /// view toolbar.
        /// </summary>
        IUIProjectsScreenController ProjectsScreenController { get; }
        IUICreateProjectScreenController CreateProjectScreenController { get; }
        IUIAssetManagerController AssetManagerController { get; }
        IUIExportPageController ExportPageController { get; }
        IUIInspectorController InspectorController { get; }
        IUIAssetDataProvider AssetDataProvider { get; }
        ICursorController CursorController { get;  }
        ICameraController CameraController { get; }
        ILocationViewToolbar LocationViewToolbar { get; }
    }
}
