/*
 * Base class for asset importer plugins. Subclasses supply a name, the asset type and file endings
 * they handle, a factory for import processes, and their own settings section. During setup the
 * base registers a menu item in the importers menu. When that page opens, the base builds a shared
 * header with the asset type's icon and name and the internal and supported endings. If the
 * subclass lists experimental endings, it also adds an On/Off switch saved in the builder
 * settings, then appends the subclass section.
 */
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment.Processes;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.UI;

namespace WorldBuilder.AssetManagment
{
    public abstract class AssetImporterPluginBase : PluginBase, Plugins.IAssetImporter
    {
        /// <summary>
        /// Serves as the menu item's id and label, as the page title and as the prefix of the
        /// experimental setting key, so a different name reads and writes a different setting.
        /// </summary>
        protected abstract string ImporterName { get; }

        public abstract AssetTypes SupportedAssetType { get; }

        public abstract string[] SupportedFileEndings { get; }

        public abstract AssetImportProcess CreateImportProcess(string filePath, string outputPath);

        protected abstract void BuildSettingsPage(VisualElement root);

        public override PluginFeatureFlags Features => PluginFeatureFlags.AssetImporter;

        /// <summary>
        /// Localization keys for the labels on the shared settings page.
        /// </summary>
        private const string ASSET_TYPE_LABEL_KEY = "ASSET_IMPORTER_BASE_ASSET_TYPE_LABEL";
        private const string ASSET_TYPE_NAME_LABEL_KEY = "ASSET_IMPORTER_BASE_ASSET_TYPE_NAME_LABEL";
        private const string INTERNAL_TYPE_NAMES_LABEL_KEY = "ASSET_IMPORTER_BASE_INTERNAL_TYPE_NAMES_LABEL";
        private const string SUPPORTED_TYPE_NAMES_LABEL_KEY = "ASSET_IMPORTER_BASE_SUPPORTED_TYPE_NAMES_LABEL";
        private const string USE_EXPERIMENTAL_LABEL_KEY = "ASSET_IMPORTER_BASE_USE_EXPERIMENTAL_LABEL";
        private const string EXPERIMENTAL_TYPE_NAMES_LABEL_KEY = "ASSET_IMPORTER_BASE_EXPERIMENTAL_TYPE_NAMES_LABEL";
        private const string INFO_BOX_LABEL_KEY = "ASSET_IMPORTER_INFO_BOX_LABEL";
        private const string ON_LABEL_KEY = "ON_LABEL";
        private const string OFF_LABEL_KEY = "OFF_LABEL";
        private const string NONE_LABEL_KEY = "NONE_LABEL";
        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();

            // Subscribes to the menu's build event, so the item is registered each time the menu
            // is built and not only once here.
            ReferenceProvider.ImportersMenu.OnMenuBuild += (menu) =>
            {
                menu.RegisterMenuItem(ImporterName, ImporterName, null, BuildSettingsPage);
            };
        }

        /// <summary>
        /// Null by default, which hides the experimental section of the settings page.
        /// </summary>
        public virtual string[] ExperimentalFileEndings { get; } = null;

        /// <summary>
        /// Example: an ImporterName of "Mesh" gives the key "Mesh_USE_EXPERIMENTAL".
        /// </summary>
        public string UseExperimentalKey => $"{ImporterName}_USE_EXPERIMENTAL";
        /// <summary>
        /// Read from the settings on every access, not cached.
        /// </summary>
        public bool UseExperimental => ReferenceProvider.BuilderSettings.ReadBool(UseExperimentalKey);

        /// <summary>
        /// Receives the open state of the menu item, and only an opening call builds the page.
        /// </summary>
        private void BuildSettingsPage(bool open, VisualElement root)
        {
            if (!open)
            {
                return;
            }

            // Clearing first stops a reopened page from stacking a second copy of its content.
            root.Clear();

            IUIElementFactory elementFactory = ReferenceProvider.ElementFactory;
            elementFactory.CreateLabel(root, ImporterName, LabelStyles.SectionTitle);

            elementFactory.CreateLabelLocalized(root, ASSET_TYPE_LABEL_KEY, LabelStyles.LabelFancy);
            var typeRow = elementFactory.CreateContainer(root, ContainerStyles.MarginTop | ContainerStyles.Horizontal);

            elementFactory.CreateIcon(typeRow, ReferenceProvider.AssetDataProvider.GetIconByAssetType(SupportedAssetType), 125, 125);
            elementFactory.CreateSpaceHorizontal(typeRow, 30);

            var typeCol = elementFactory.CreateContainer(typeRow, ContainerStyles.Centered);
            elementFactory.CreateLabelLocalized(typeCol, ASSET_TYPE_NAME_LABEL_KEY, LabelStyles.LabelFancy);

            var typeNameLocalizationKey = ReferenceProvider.AssetDataProvider.GetNameLocalizationKeyForAssetType(SupportedAssetType);

            ReferenceProvider.ElementFactory.CreateLabelLocalized(typeCol, typeNameLocalizationKey, LabelStyles.Default);

            ReferenceProvider.ElementFactory.CreateLabelLocalized(typeCol, INTERNAL_TYPE_NAMES_LABEL_KEY, LabelStyles.LabelFancy);

            var internalTypeNamesText = GenerateSupportedFileTypesText(AssetTypeUtilities.GetInternalFileTypesByAssetType(SupportedAssetType));

            ReferenceProvider.ElementFactory.CreateLabel(typeCol, internalTypeNamesText, LabelStyles.Default);

            elementFactory.CreateSpaceVertical(root, 30);

            ReferenceProvider.ElementFactory.CreateLabelLocalized(root, SUPPORTED_TYPE_NAMES_LABEL_KEY, LabelStyles.LabelFancy);

            ReferenceProvider.ElementFactory.CreateLabel(root, GenerateSupportedFileTypesText(SupportedFileEndings), LabelStyles.Default);

            if(ExperimentalFileEndings != null && ExperimentalFileEndings.Length > 0)
            {
                elementFactory.CreateSpaceVertical(root, 30);

                ReferenceProvider.ElementFactory.CreateLabelLocalized(root,
                    USE_EXPERIMENTAL_LABEL_KEY, LabelStyles.LabelFancy);

                var useSwitch = ReferenceProvider.ElementFactory.CreateTabSelection(root, false);
                // Keeps the switch from shrinking when the page runs short of space.
                useSwitch.Root.style.flexShrink = 0;

                var experimentalContainer = elementFactory.CreateContainer(root, ContainerStyles.Default);

                elementFactory.CreateLabelLocalized(experimentalContainer, EXPERIMENTAL_TYPE_NAMES_LABEL_KEY, LabelStyles.LabelFancy);
                elementFactory.CreateLabel(experimentalContainer, GenerateSupportedFileTypesText(ExperimentalFileEndings), LabelStyles.Default);

                var infoBox = elementFactory.CreateInfoBoxLocalized(experimentalContainer, INFO_BOX_LABEL_KEY, InfoBoxStyles.Warning);

                // On is added first and Off second, so On is tab index 0 and Off is index 1; the
                // selection below relies on this order.
                useSwitch.Add(ReferenceProvider.LocalizationSystem.Localize(ON_LABEL_KEY), () =>
                {
                    ReferenceProvider.BuilderSettings.WriteBool(UseExperimentalKey, true, true);
                    experimentalContainer.SetEnabled(true);
                    infoBox.style.display = DisplayStyle.Flex;
                }, null);

                useSwitch.Add(ReferenceProvider.LocalizationSystem.Localize(OFF_LABEL_KEY), () =>
                {
                    ReferenceProvider.BuilderSettings.WriteBool(UseExperimentalKey, false, true);
                    experimentalContainer.SetEnabled(false);
                    infoBox.style.display = DisplayStyle.None;
                }, null);

                // Keeps each tab at its own width instead of stretching it across the row.
                for (int i = 0; i < useSwitch.Root.childCount; i++)
                {
                    useSwitch.Root[i].style.flexGrow = 0;
                }

                bool currentUseValue = UseExperimental;
                // The tab is selected from the stored value without notification, and the
                // container and info box state are then applied directly below instead of through
                // the tab handlers.
                useSwitch.SelectNoNotify(currentUseValue ? 0 : 1);
                experimentalContainer.SetEnabled(currentUseValue);
                infoBox.style.display = currentUseValue ? DisplayStyle.Flex : DisplayStyle.None;
            }

            elementFactory.CreateSpaceVertical(root, 30);
            // The subclass section is placed after the shared header.
            BuildSettingsPage(root);
        }

        /// <summary>
        /// Joins the endings with ", ", so {"png", "jpg"} becomes "png, jpg", while null or empty
        /// input yields the localized none label.
        /// </summary>
        private string GenerateSupportedFileTypesText(string[] fileEndings)
        {
            if (fileEndings == null || fileEndings.Length == 0)
            {
                return ReferenceProvider.LocalizationSystem.Localize(NONE_LABEL_KEY);
            }
            else
            {
                string value = fileEndings[0];
                for (int i = 1; i < fileEndings.Length; i++)
                {
                    value += $", {fileEndings[i]}";
                }
                return value;
            }
        }
    }
}
