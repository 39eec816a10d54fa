// Stand-ins for the editor application's UI services that plugins and windows use: the element factory, windows,
// tab selections, the Importers menu with its menu page, localization and the asset-type data. They build UIElements
// stand-in elements; only the members that some code calls do work, the others throw NotSupportedException.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Core.Localization;
using WorldBuilder.Plugins;
using WorldBuilder.Plugins.UI;
using WorldBuilder.Settings;
using WorldBuilder.Signals;
using WorldBuilder.UI;

namespace WorldBuilderEditor
{
    /// <summary>
    /// Builds plain UIElements trees. The factory creates labels, containers, icons, spacers,
    /// windows, tab selections and menu pages, and attaches each one to its parent when a parent is
    /// given. It localizes keys through the injected localization, which here returns the key
    /// itself. EditorSelection and EditorMenuPage keep their own selection state and call the
    /// registered callbacks when it changes. EditorSubMenu hands a page to its subscribers when
    /// Build is called.
    /// </summary>
    public sealed class EditorElementFactory : IUIElementFactory
    {
        private readonly ILocalizationSystem m_Localization;

        public EditorElementFactory(ILocalizationSystem localization) => m_Localization = localization;

        /// <summary>
        /// Styles, animation, the close action and the help button are ignored; the window is built
        /// from the parent and name alone.
        /// </summary>
        public IUIWindowElement CreateWindow(VisualElement parent, WindowStyles styles, string name, bool isAnimated, Action onCloseAction, Button helpButton) => new EditorWindow(parent, name);
        public VisualElement CreateContainer(VisualElement parent, ContainerStyles styles, string name, string tooltip) => Add(parent, new VisualElement { name = name, tooltip = tooltip });
        public Label CreateLabel(VisualElement parent, string text, LabelStyles styles, string name, string tooltip) => Add(parent, new Label(text) { name = name, tooltip = tooltip });
        /// <summary>
        /// Localizes the key first; with EditorLocalization the label text is the key itself, so a
        /// key of "IMPORT" shows as "IMPORT".
        /// </summary>
        public Label CreateLabelLocalized(VisualElement parent, string labelKey, LabelStyles styles, string name, string tooltip) => CreateLabel(parent, m_Localization.Localize(labelKey), styles, name, tooltip);
        public VisualElement CreateIcon(VisualElement parent, Texture2D icon, int width, int height, IconStyles styles, string name, string tooltip) => Add(parent, new Image { image = icon, name = name, tooltip = tooltip, style = { width = width, height = height } });
        public VisualElement CreateSpaceHorizontal(VisualElement parent, float width) => Add(parent, new VisualElement { style = { width = width } });
        public VisualElement CreateSpaceVertical(VisualElement parent, float height) => Add(parent, new VisualElement { style = { height = height } });
        public VisualElement CreateInfoBoxLocalized(VisualElement parent, string textKey, InfoBoxStyles styles, Texture2D icon, string name) => Add(parent, new Label(m_Localization.Localize(textKey)) { name = name });
        /// <summary>
        /// The entries become buttons added as children of this container, and EditorSelection
        /// marks them by child position.
        /// </summary>
        public IUISelection CreateTabSelection(VisualElement parent, bool isMultiSelection, string name) => new EditorSelection(Add(parent, new VisualElement { name = name }));
        public IUIMenuPage CreateMenuPage(VisualElement parent, string title) => new EditorMenuPage(Add(parent, new VisualElement { name = title }), title);

        /// <summary>
        /// A null parent leaves the element detached; it is returned either way so callers can keep
        /// configuring it.
        /// </summary>
        private static T Add<T>(VisualElement parent, T element) where T : VisualElement
        {
            parent?.Add(element);
            return element;
        }

        // Declared by the interface, called by no code.
        public VisualElement CreateSeperatorHorizontal(VisualElement parent) => throw new NotSupportedException();
        public VisualElement CreateSeperatorVertical(VisualElement parent) => throw new NotSupportedException();
        public IUIWindowElement CreateLocationViewWindow(string name, Action onOpen, Action onClose, Button helpButton) => throw new NotSupportedException();
        public ScrollView CreateScrollView(VisualElement parent, ScrollViewMode scrollViewMode, ScrollViewStyles style, string name, string tooltip) => throw new NotSupportedException();
        public VisualElement CreateInfoBox(VisualElement parent, string text, InfoBoxStyles styles, Texture2D icon, string name) => throw new NotSupportedException();
        public Button CreateButton(VisualElement parent, string labelText, ButtonStyles styles, string name, string tooltip, Texture2D iconTexture, Sprite iconSprite, string subCaption) => throw new NotSupportedException();
        public Button CreateButtonLocalized(VisualElement parent, string labelKey, ButtonStyles styles, string name, string tooltip, Texture2D iconTexture, Sprite iconSprite, string subCaption) => throw new NotSupportedException();
        public Button CreateHelpButton(VisualElement parent, string url, HelpButtonStyles style, string name, bool useAsSuburl) => throw new NotSupportedException();
        public Toggle CreateToggle(VisualElement parent, string labelText, bool startValue, ToggleStyles styles, string name, string tooltip) => throw new NotSupportedException();
        public Toggle CreateToggleLocalized(VisualElement parent, string labelKey, bool startValue, ToggleStyles styles, string name, string tooltip) => throw new NotSupportedException();
        public TextField CreateTextField(VisualElement parent, string labelText, TextFieldStyles styles, string name, string tooltip) => throw new NotSupportedException();
        public TextField CreateTextFieldLocalized(VisualElement parent, string labelKey, TextFieldStyles styles, string name, string tooltip) => throw new NotSupportedException();
        public IntegerField CreateIntegerField(VisualElement parent, string labelText, string name, string tooltip, TextFieldStyles styles) => throw new NotSupportedException();
        public IntegerField CreateIntegerFieldLocalized(VisualElement parent, string labelKey, string name, string tooltip, TextFieldStyles styles) => throw new NotSupportedException();
        public FloatField CreateFloatField(VisualElement parent, string labelText, string name, string tooltip, TextFieldStyles styles) => throw new NotSupportedException();
        public FloatField CreateFloatFieldLocalized(VisualElement parent, string labelKey, string name, string tooltip, TextFieldStyles styles) => throw new NotSupportedException();
        public TextField CreateInspectorTextField(VisualElement parent, string labelText, string startValue, Action<string, string> valueChanged, string name, string tooltip) => throw new NotSupportedException();
        public TextField CreateInspectorFieldLocalized(VisualElement parent, string labelKey, string startValue, Action<string, string> valueChanged, string name, string tooltip) => throw new NotSupportedException();
        public FloatField CreateInspectorFloatField(VisualElement parent, string labelText, float startValue, Action<float, float> valueChanged, string unit, string name, string tooltip, SignalConnector signalConnector) => throw new NotSupportedException();
        public FloatField CreateInspectorFloatFieldLocalized(VisualElement parent, string labelKey, float startValue, Action<float, float> valueChanged, string unit, string name, string tooltip, SignalConnector signalConnector) => throw new NotSupportedException();
        public IntegerField CreateInspectorIntegerField(VisualElement parent, string labelText, int startValue, Action<int, int> valueChanged, string unit, string name, string tooltip) => throw new NotSupportedException();
        public IntegerField CreateInspectorIntegerFieldLocalized(VisualElement parent, string labelKey, int startValue, Action<int, int> valueChanged, string unit, string name, string tooltip) => throw new NotSupportedException();
        public Vector3Field CreateInspectorVector3Field(VisualElement parent, string labelText, Vector3 startValue, Action<Vector3, Vector3> valueChanged, string unit, string name, string tooltip) => throw new NotSupportedException();
        public Vector3Field CreateInspectorVector3FieldLocalized(VisualElement parent, string labelKey, Vector3 startValue, Action<Vector3, Vector3> valueChanged, string unit, string name, string tooltip) => throw new NotSupportedException();
        public DropdownField CreateDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, DropdownStyles styles, LabelStyles labelStyles, string name, string tooltip) => throw new NotSupportedException();
        public DropdownField CreateDropdownFieldLocalized(VisualElement parent, string labelKey, List<string> entries, int startIndex, DropdownStyles styles, LabelStyles labelStyles, string name, string tooltip) => throw new NotSupportedException();
        public DropdownField CreateInspectorDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, string name, string tooltip) => throw new NotSupportedException();
        public IUIDropdownField CreateDropdownField(VisualElement parent, Action selectedCallback, DropdownStyles styles, bool isDropup, UIDocument document) => throw new NotSupportedException();
        public IUIAssetSelectionDropdownField CreateAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId, Action<Asset> onSelectedCallback, bool createNoneEntry, string noneEntryLabel, LabelStyles labelStyles) => throw new NotSupportedException();
        public IUIAssetSelectionDropdownField CreateInspectorAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId, Action<Asset> onSelectedCallback, bool createNoneEntry, string noneEntryLabel) => throw new NotSupportedException();
        public IUIObjectSelectionDropdownField CreateInspectorObjectSelectionDropdownField(VisualElement parent, string label, Guid selectedObjectId, Type filterDataType, Action<ObjectIdentifierData> onSelectedCallback, bool createNoneEntry, string noneEntryLabel, bool includeExposedChildren) => throw new NotSupportedException();
        public IUIContextMenu CreateContextMenu(VisualElement root) => throw new NotSupportedException();
        public IUITable CreateTable(VisualElement parent, string[] labels, int[] widths, TableStyles style, TableLabelStyles labelStyle, TableEntryStyles entryStyle, string name, IUITable.Selectability selectability) => throw new NotSupportedException();
        public Worldbuilder.UI.IUITableDragAndDropManipulator CreateTableDragAndDropManipulator<T>(IReferenceProvider referenceProvider, VisualElement visualTarget, VisualElement parent, List<IUITable> allTables, IUITable draggedFromTable, Func<T, IUITable, VisualElement> addFileToTableFunc) where T : class => throw new NotSupportedException();
        public IUISelection CreateSelection(VisualElement parent, ScrollViewMode scrollViewMode, ScrollViewStyles scrollViewStyle, string name) => throw new NotSupportedException();
        public IUISelection CreateInspectorTabSelection(VisualElement parent, bool isMultiSelection, string name, SignalConnector signalConnector) => throw new NotSupportedException();
        public IUISelectionEntry CreateSelectionEntry(VisualElement parent, Texture2D texture, bool isSelected, ButtonStyles styles, string name, string selectedLabelText, IUISelectionGroup selectionGroup, bool selfDeselectionEnabled, string subCaption) => throw new NotSupportedException();
        public IUISelectionGroup CreateSelectionGroup(bool isSelectionRequired) => throw new NotSupportedException();
        public VisualElement CreateSetApplicationPathGUI(VisualElement parent, string label, string buttonLabel, ISettingsSystem settingsSystem, string parameterKey, TextFieldStyles textFieldStyles, string name) => throw new NotSupportedException();
        public VisualElement CreateSetPathGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, out TextField textField, TextFieldStyles textFieldStyle, string name, string buttonLabel) => throw new NotSupportedException();
        public IUIPathsElement CreateSetPathsGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, bool multiplePaths, TextFieldStyles textFieldStyle, string name, string buttonLabel) => throw new NotSupportedException();
        public IUIPathsElement CreateSetFolderPathGUI(VisualElement parent, string label, TextFieldStyles textFieldStyle, string name, string buttonLabel) => throw new NotSupportedException();
        public void OpenFilePanelAsync(string title, string openDirectory, string extentionLabel, string[] extentions, bool multiselect, Action<string[]> callback) => throw new NotSupportedException();
        public void OpenFolderPanelAsync(string title, string openDirectory, bool multiselect, Action<string[]> callback) => throw new NotSupportedException();
        public IUIMenuPage CreateMenuPageLocalized(VisualElement parent, string titleKey) => throw new NotSupportedException();
        public IUISearchField CreateSearchField(VisualElement parent, string tooltip) => throw new NotSupportedException();
        public IUIColorPicker CreateColorPicker(VisualElement parent, IUIColorField colorField, Action<Color> callback) => throw new NotSupportedException();
        public IUIColorField CreateColorField(VisualElement parent, Color color, Action<Color> callback, string label) => throw new NotSupportedException();
        public IUIColorField CreateInspectorColorField(VisualElement parent, Color color, Action<Color> callback, string label) => throw new NotSupportedException();
        public void OpenFolderPathPanel(string title, string directory, Action<string> onPathSelected) => throw new NotSupportedException();
        public Slider CreateInspectorSlider(VisualElement parent, float start, float end, bool showInputField, string unit, SignalConnector signalConnector) => throw new NotSupportedException();
        public IUIVector3Slider CreateInspectorVector3Slider(VisualElement parent, float start, float end, bool showInputField, string unit, SignalConnector[] signalConnectors) => throw new NotSupportedException();
        public Slider CreateSlider(VisualElement parent, string label, float start, float end, bool showInputField, SliderStyles styles, string unit) => throw new NotSupportedException();
        public IUISignalConnector CreateSignalConnector(VisualElement parent, SignalConnector signalConnector) => throw new NotSupportedException();
        public IUISignalConnector CreateInspectorSignalConnector(VisualElement parent, SignalConnector signalConnector, string label) => throw new NotSupportedException();
        public IUITagSection CreateTagSection(VisualElement parent, HashSet<string> tags) => throw new NotSupportedException();
        public IUITagSection CreateInspectorTagSection(VisualElement parent, HashSet<string> tags) => throw new NotSupportedException();
        public IUITag CreateTag(VisualElement parent, string tag) => throw new NotSupportedException();
    }

    /// <summary>A window with its header, content and footer elements.</summary>
    public sealed class EditorWindow : IUIWindowElement
    {
        public EditorWindow(VisualElement parent, string name)
        {
            // Header, content and footer exist only as named children; the Content, Header and
            // Footer properties below throw instead of returning them.
            Window = new VisualElement { name = name };
            Window.Add(new VisualElement { name = "header" });
            Window.Add(new VisualElement { name = "content" });
            Window.Add(new VisualElement { name = "footer" });
            parent?.Add(Window);
        }

        public VisualElement Window { get; }
        public VisualElement Content => throw new NotSupportedException();
        public VisualElement Header => throw new NotSupportedException();
        public VisualElement Footer => throw new NotSupportedException();
        public bool IsShowing => throw new NotSupportedException();
        public void Show() => throw new NotSupportedException();
        public void Hide() => throw new NotSupportedException();
        public void ToggleVisibility() => throw new NotSupportedException();
        public void Remove() => throw new NotSupportedException();
    }

    /// <summary>A row of buttons of which one is selected (USS class "selected"); a click selects its entry.</summary>
    public sealed class EditorSelection : IUISelection
    {
        private readonly List<(Action onSelected, Action onUnselected)> m_Entries = new List<(Action, Action)>();
        /// <summary>
        /// -1 means nothing is selected yet, so the first Select calls no onUnselected.
        /// </summary>
        private int m_Selected = -1;

        public EditorSelection(VisualElement root) => Root = root;

        public VisualElement Root { get; }

        public Button Add(string label, Action onSelected, Action onUnselected, bool hasBorder, Action onDoubleClick)
        {
            int index = m_Entries.Count;
            m_Entries.Add((onSelected, onUnselected));
            // index is captured separately for each button, so the nth button added always selects
            // entry n.
            var button = new Button(() => Select(index)) { text = label };
            Root.Add(button);
            return button;
        }

        public void Select(int index)
        {
            // Selecting the entry that is already selected skips onUnselected but still calls its
            // onSelected again.
            if (m_Selected >= 0 && m_Selected != index)
                m_Entries[m_Selected].onUnselected?.Invoke();
            SelectNoNotify(index);
            m_Entries[index].onSelected?.Invoke();
        }

        public void SelectNoNotify(int index)
        {
            // Marks entries by child position, which matches entry indices only while Root's
            // children are exactly the buttons Add put there, in that order.
            for (int i = 0; i < Root.childCount; i++)
                Root[i].EnableInClassList("selected", i == index);
            m_Selected = index;
        }

        public Button Add(string tooltipKey, Texture2D icon, Action onSelected, Action onUnselected, SelectionIconSize iconSize) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
    }

    /// <summary>A settings menu (such as the Importers menu): plugins register their pages when the editor builds it.</summary>
    public sealed class EditorSubMenu : ISubMenu
    {
        public event Action<IUIMenuPage> OnMenuBuild;

        public void Build(IUIMenuPage page) => OnMenuBuild?.Invoke(page);
    }

    /// <summary>A menu page: one button per registered item above the content element that the open item fills.</summary>
    public sealed class EditorMenuPage : IUIMenuPage
    {
        private readonly Dictionary<string, Action<bool, VisualElement>> m_Items = new Dictionary<string, Action<bool, VisualElement>>();
        private readonly VisualElement m_Buttons = new VisualElement();
        private string m_OpenItem;

        public EditorMenuPage(VisualElement root, string title)
        {
            Content = new VisualElement { name = "content" };
            root.Add(new Label(title));
            root.Add(m_Buttons);
            root.Add(Content);
        }

        public VisualElement Content { get; }

        public void RegisterMenuItem(string name, string buttonLabel, string tooltip, Action<bool, VisualElement> onOpenCloseItem)
        {
            // Registering a name again replaces its callback but adds a second button, and both
            // buttons open that name.
            m_Items[name] = onOpenCloseItem;
            m_Buttons.Add(new Button(() => OpenMenuItem(name)) { name = name, text = buttonLabel, tooltip = tooltip });
        }

        public bool OpenMenuItem(string name)
        {
            if (!m_Items.ContainsKey(name))
                return false;
            // The open item is closed with false before the new one opens, even when it is the
            // same item being reopened; both calls receive the same Content element.
            if (m_OpenItem != null)
                m_Items[m_OpenItem]?.Invoke(false, Content);
            m_OpenItem = name;
            m_Items[name]?.Invoke(true, Content);
            return true;
        }

        public void RegisterMenuItemLocalized(string name, string buttonLabelKey, string tooltip, Action<bool, VisualElement> onOpenCloseItem) => throw new NotSupportedException();
        public void DeregisterMenuItem(string name) => throw new NotSupportedException();
    }

    /// <summary>Localization without language files: a key is shown as itself.</summary>
    public sealed class EditorLocalization : ILocalizationSystem
    {
        /// <summary>
        /// Returns the key unchanged and ignores the parameters.
        /// </summary>
        public string Localize(string key, Dictionary<string, string> parameters = null) => key;
        public string Localize(string domain, string key, Dictionary<string, string> parameters = null) => throw new NotSupportedException();
        public void RegisterLocalizationFolder(string domain, string folderPath) => throw new NotSupportedException();
        public void LocalizeAll(VisualElement root, string domain, Dictionary<string, string> parameters = null) => throw new NotSupportedException();
    }

    /// <summary>Each asset type's name key and a plain icon named after the type.</summary>
    public sealed class EditorAssetDataProvider : IUIAssetDataProvider
    {
        /// <summary>
        /// For example, AssetTypes.Model3d gives ASSET_TYPE_MODEL3D.
        /// </summary>
        public string GetNameLocalizationKeyForAssetType(AssetTypes assetType) => "ASSET_TYPE_" + assetType.ToString().ToUpperInvariant();
        /// <summary>
        /// A new 1×1 texture is created on each call.
        /// </summary>
        public Texture2D GetIconByAssetType(AssetTypes assetType) => new Texture2D(1, 1) { name = assetType.ToString() };
    }
}
