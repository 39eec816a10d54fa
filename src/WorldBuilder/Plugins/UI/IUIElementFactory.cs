using System;
using System.Collections.Generic;

using Daltavio.Processes;

using UnityEngine;
using UnityEngine.UIElements;

using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Settings;
using WorldBuilder.Signals;
using WorldBuilder.UI;

using Object = UnityEngine.Object;

namespace WorldBuilder.Plugins.UI
{
    /// <summary>
    /// Creates the app's UI Toolkit elements. Each "...Localized" method pairs with a plain one and
    /// takes a localization key where the plain one takes display text. "Inspector" variants build
    /// fields for the inspector. Their value callbacks take two values of the field's type, for
    /// example Action&lt;float, float&gt;. Style defaults differ by enum: ButtonStyles.Default is
    /// 0, but DropdownStyles.Default and TextFieldStyles.Default are bit value 1.
    /// </summary>
    public interface IUIElementFactory
    {

        /// <summary>
        /// Spacing helpers. The Horizontal variant takes a width and the Vertical one a height.
        /// Both sizes are optional and default to 0f.
        /// </summary>
        VisualElement CreateSpaceHorizontal(VisualElement parent, float width = 0f);
        VisualElement CreateSpaceVertical(VisualElement parent, float height = 0f);
        /// <summary>
        /// Separators take only the parent. Unlike the spacers, they have no size parameter.
        /// </summary>
        VisualElement CreateSeperatorHorizontal(VisualElement parent);
        VisualElement CreateSeperatorVertical(VisualElement parent);


        /// <summary>
        /// Add a new window to the UI.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="isAnimated"></param>
        /// <param name="onCloseAction"></param>
        /// <param name="helpButton"></param>
        /// <returns></returns>
        IUIWindowElement CreateWindow(VisualElement parent, WindowStyles styles = WindowStyles.Default, string name = "", bool isAnimated = true, Action onCloseAction = null, Button helpButton = null);


        /// <summary>
        /// Add a new window to the UI for asset location selection.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="onOpen"></param>
        /// <param name="onClose"></param>
        /// <returns></returns>
        IUIWindowElement CreateLocationViewWindow(string name = "", Action onOpen = null, Action onClose = null, Button helpButton = null);


        /// <summary>
        /// Add a new container VisualElement for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        VisualElement CreateContainer(VisualElement parent, ContainerStyles styles = ContainerStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new UI scroll view.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="style"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        ScrollView CreateScrollView(VisualElement parent, ScrollViewMode scrollViewMode, ScrollViewStyles style = ScrollViewStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new label for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="text"></param>
        /// <param name="style"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        Label CreateLabel(VisualElement parent, string text, LabelStyles styles = LabelStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a UI label with a text from the localization system.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Label CreateLabelLocalized(VisualElement parent, string labelKey, LabelStyles styles = LabelStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new icon element.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="icon"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        VisualElement CreateIcon(VisualElement parent, Texture2D icon, int width, int height, IconStyles styles = IconStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a UI info box with a given text and an icon.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="text"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        VisualElement CreateInfoBox(VisualElement parent, string text, InfoBoxStyles styles = InfoBoxStyles.Default, Texture2D icon = null, string name = "");


        /// <summary>
        /// Create a UI info box with a localized text and an icon.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="textKey"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        VisualElement CreateInfoBoxLocalized(VisualElement parent, string textKey, InfoBoxStyles styles = InfoBoxStyles.Default, Texture2D icon = null, string name = "");


        /// <summary>
        /// Create a new button for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        Button CreateButton(VisualElement parent, string labelText, ButtonStyles styles = ButtonStyles.Default, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null, string subCaption = "");


        /// <summary>
        /// Create a new button for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Button CreateButtonLocalized(VisualElement parent, string labelKey, ButtonStyles styles = ButtonStyles.Default, string name = "", string tooltip = "", Texture2D iconTexture = null, Sprite iconSprite = null, string subCaption = "");


        /// <summary>
        /// Create a new help button.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="url"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        Button CreateHelpButton(VisualElement parent, string url, HelpButtonStyles style = HelpButtonStyles.Default, string name = "", bool useAsSuburl = true);


        /// <summary>
        /// Create a new toggle button for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="startValue"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Toggle CreateToggle(VisualElement parent, string labelText, bool startValue, ToggleStyles styles = ToggleStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new localized toggle button for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="startValue"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Toggle CreateToggleLocalized(VisualElement parent, string labelKey, bool startValue, ToggleStyles styles = ToggleStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new text field for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="textFieldStyles"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        TextField CreateTextField(VisualElement parent, string labelText, TextFieldStyles styles = TextFieldStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new localized text field for the given VisualElement.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        TextField CreateTextFieldLocalized(VisualElement parent, string labelKey, TextFieldStyles styles = TextFieldStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// The parameter order here differs from CreateTextField. Name and tooltip come before
        /// styles, so positional arguments copied from CreateTextField won't line up. Use named
        /// arguments for styles.
        /// </summary>
        IntegerField CreateIntegerField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Default);

        /// <summary>
        /// Same order as CreateIntegerField: name, tooltip, then styles last.
        /// </summary>
        IntegerField CreateIntegerFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Default);


        /// <summary>
        /// The float field keeps the integer field's order, with styles after name and tooltip, not
        /// after the label as in CreateTextField.
        /// </summary>
        FloatField CreateFloatField(VisualElement parent, string labelText, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Default);

        /// <summary>
        /// Same parameter order as CreateFloatField. Only the label is a localization key instead
        /// of text.
        /// </summary>
        FloatField CreateFloatFieldLocalized(VisualElement parent, string labelKey, string name = "", string tooltip = "", TextFieldStyles styles = TextFieldStyles.Default);


        /// <summary>
        /// Create a text field inside the inspector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        TextField CreateInspectorTextField(VisualElement parent, string labelText, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "");


        /// <summary>
        /// Clreate a text field inside the inspector with a localized label.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        TextField CreateInspectorFieldLocalized(VisualElement parent, string labelKey, string startValue, Action<string, string> valueChanged = null, string name = "", string tooltip = "");


        /// <summary>
        /// Create a field inside the inspector, that lets the user enter a float number.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        FloatField CreateInspectorFloatField(VisualElement parent, string labelText, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null);


        /// <summary>
        /// Create a field inside the inspector with a localized label, that lets the user enter a float number.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        FloatField CreateInspectorFloatFieldLocalized(VisualElement parent, string labelKey, float startValue, Action<float, float> valueChanged = null, string unit = "", string name = "", string tooltip = "", SignalConnector signalConnector = null);


        /// <summary>
        /// Create a field inside the inspector that lets the user enter an int number.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        IntegerField CreateInspectorIntegerField(VisualElement parent, string labelText, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "");


        /// <summary>
        /// Create a field inside the inspector with a localized label that lets the user enter an int number.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        IntegerField CreateInspectorIntegerFieldLocalized(VisualElement parent, string labelKey, int startValue, Action<int, int> valueChanged = null, string unit = "", string name = "", string tooltip = "");


        /// <summary>
        /// Create a field inside the inspector, that lets the user enter a Vector3.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Vector3Field CreateInspectorVector3Field(VisualElement parent, string labelText, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "");


        /// <summary>
        /// Create a field inside the inspector with a localized label, that lets the user enter a Vector3.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="startValue"></param>
        /// <param name="valueChanged"></param>
        /// <param name="unit"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        Vector3Field CreateInspectorVector3FieldLocalized(VisualElement parent, string labelKey, Vector3 startValue, Action<Vector3, Vector3> valueChanged = null, string unit = "", string name = "", string tooltip = "");


        /// <summary>
        /// Create a new dropdown field.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="entries"></param>
        /// <param name="startIndex"></param>
        /// <param name="style"></param>
        /// <param name="labelStyles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        DropdownField CreateDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, DropdownStyles styles = DropdownStyles.Default, LabelStyles labelStyles = LabelStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a drop down field with a localized label.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelKey"></param>
        /// <param name="entries"></param>
        /// <param name="startIndex"></param>
        /// <param name="style"></param>
        /// <param name="labelStyles"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        DropdownField CreateDropdownFieldLocalized(VisualElement parent, string labelKey, List<string> entries, int startIndex, DropdownStyles styles = DropdownStyles.Default, LabelStyles labelStyles = LabelStyles.Default, string name = "", string tooltip = "");


        /// <summary>
        /// Create a dropdown field inside the inspector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labelText"></param>
        /// <param name="entries"></param>
        /// <param name="index"></param>
        /// <param name="name"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        DropdownField CreateInspectorDropdownField(VisualElement parent, string labelText, List<string> entries, int startIndex, string name = "", string tooltip = "");


        /// <summary>
        /// Create a new dropdown field.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="selectedCallback"></param>
        /// <param name="styles"></param>
        /// <param name="isDropup"></param>
        /// <returns></returns>
        IUIDropdownField CreateDropdownField(VisualElement parent, Action selectedCallback = null, DropdownStyles styles = DropdownStyles.Default, bool isDropup = false, UIDocument document = null);


        /// <summary>
        /// Create a new asset selection dropdown field.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="assetType"></param>
        /// <param name="label"></param>
        /// <param name="selectedAssetId"></param>
        /// <param name="onSelectedCallback"></param>
        /// <param name="createNoneEntry"></param>
        /// <param name="noneEntryLabel"></param>
        /// <param name="labelStyles"></param>
        /// <returns></returns>
        IUIAssetSelectionDropdownField CreateAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId = default, Action<Asset> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "", LabelStyles labelStyles = LabelStyles.LabelFancy);


        /// <summary>
        /// Create an asset selection dropdown field inside the inspector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="assetType"></param>
        /// <param name="label"></param>
        /// <param name="selectedAssetId"></param>
        /// <param name="onSelectedCallback"></param>
        /// <param name="createNoneEntry"></param>
        /// <param name="noneEntryLabel"></param>
        /// <returns></returns>
        IUIAssetSelectionDropdownField CreateInspectorAssetSelectionDropdownField(VisualElement parent, AssetTypes assetType, string label, Guid selectedAssetId = default, Action<Asset> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "");

        /// <summary>
        /// Mirrors CreateInspectorAssetSelectionDropdownField, but filters by a Type instead of an
        /// AssetTypes value. Its callback receives ObjectIdentifierData instead of an Asset.
        /// filterDataType and includeExposedChildren are both optional.
        /// </summary>
        IUIObjectSelectionDropdownField CreateInspectorObjectSelectionDropdownField(VisualElement parent, string label, Guid selectedObjectId = default, Type filterDataType = null, Action<ObjectIdentifierData> onSelectedCallback = null, bool createNoneEntry = false, string noneEntryLabel = "", bool includeExposedChildren = false);


        /// <summary>
        /// Create a context menu.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        IUIContextMenu CreateContextMenu(VisualElement root);


        /// <summary>
        /// Create a table.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="labels"></param>
        /// <param name="widths"></param>
        /// <param name="style"></param>
        /// <param name="labelStyle"></param>
        /// <param name="entryStyle"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        IUITable CreateTable(VisualElement parent, string[] labels, int[] widths, TableStyles style = TableStyles.Default, TableLabelStyles labelStyle = TableLabelStyles.Default, TableEntryStyles entryStyle = TableEntryStyles.Default, string name = "", IUITable.Selectability selectability = IUITable.Selectability.None);


        /// <summary>
        /// Create a new IUITableDragAndDropManipulator.
        /// </summary>
        /// <param name="visualTarget"></param>
        /// <param name="parent"></param>
        /// <param name="allTables"></param>
        /// <param name="draggedFromTable"></param>
        /// <param name="addFileToTableFunc"></param>
        /// <returns></returns>
        Worldbuilder.UI.IUITableDragAndDropManipulator CreateTableDragAndDropManipulator<T>(IReferenceProvider referenceProvider, VisualElement visualTarget, VisualElement parent, List<IUITable> allTables, IUITable draggedFromTable, Func<T, IUITable, VisualElement> addFileToTableFunc) where T : class;



        /// <summary>
        /// Create a new selection with tabs to select specific options.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        IUISelection CreateSelection(VisualElement parent, ScrollViewMode scrollViewMode = ScrollViewMode.Vertical, ScrollViewStyles scrollViewStyle = ScrollViewStyles.Default, string name = "");


        /// <summary>
        /// Create a new tab selection to select specific options.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="isMultiSelection"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        IUISelection CreateTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "");


        /// <summary>
        /// Create an inspector tab selection to select specific options und update components inside the inspector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="isMultiSelection"></param>
        /// <param name="name"></param>
        /// <param name="signalConnector"></param>
        /// <returns></returns>
        IUISelection CreateInspectorTabSelection(VisualElement parent, bool isMultiSelection = false, string name = "", SignalConnector signalConnector = null);


        /// <summary>
        /// Create a new selection entry.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="texture"></param>
        /// <param name="isSelected"></param>
        /// <param name="styles"></param>
        /// <param name="name"></param>
        /// <param name="selectedLabelText"></param>
        /// <param name="selectionGroup"></param>
        /// <param name="selfDeselectionEnabled"></param>
        /// <param name="subCaption"></param>
        /// <returns></returns>
        IUISelectionEntry CreateSelectionEntry(VisualElement parent, Texture2D texture, bool isSelected, ButtonStyles styles = ButtonStyles.Default, string name = "", string selectedLabelText = "", IUISelectionGroup selectionGroup = null, bool selfDeselectionEnabled = true, string subCaption = "");


        /// <summary>
        /// Create a new UI selection entry group.
        /// </summary>
        /// <returns></returns>
        IUISelectionGroup CreateSelectionGroup(bool isSelectionRequired = true);


        //------------------------------
        // Set parameters
        //------------------------------
        VisualElement CreateSetApplicationPathGUI(VisualElement parent, string label, string buttonLabel, ISettingsSystem settingsSystem, string parameterKey, TextFieldStyles textFieldStyles = TextFieldStyles.Default, string name = "");
        /// <summary>
        /// The text field holding the chosen path comes back through the out parameter, and the
        /// container is the return value. Callers that need the path must keep that TextField.
        /// </summary>
        VisualElement CreateSetPathGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, out TextField textField, TextFieldStyles textFieldStyle = TextFieldStyles.Default, string name = "", string buttonLabel = "...");
        /// <summary>
        /// Unlike CreateSetPathGUI, the result is an IUIPathsElement that exposes Paths as a list,
        /// so several paths can be held. multiplePaths defaults to true.
        /// </summary>
        IUIPathsElement CreateSetPathsGUI(VisualElement parent, string label, string extentionLabel, string[] extentions, bool multiplePaths = true, TextFieldStyles textFieldStyle = TextFieldStyles.Default, string name = "", string buttonLabel = "...");
        /// <summary>
        /// Folder variant: no extension label or extension list. It still returns an
        /// IUIPathsElement.
        /// </summary>
        IUIPathsElement CreateSetFolderPathGUI(VisualElement parent, string label, TextFieldStyles textFieldStyle = TextFieldStyles.Default, string name = "", string buttonLabel = "...");

        /// <summary>
        /// The return type is void, so the chosen paths are only available inside the callback.
        /// Code that needs them must run there, not right after the call. The result is a string[]
        /// even when multiselect is false.
        /// </summary>
        void OpenFilePanelAsync(string title, string openDirectory, string extentionLabel, string[] extentions, bool multiselect, Action<string[]> callback);
        /// <summary>
        /// Same callback rule as OpenFilePanelAsync: selected folders arrive only as a string[] in
        /// the callback.
        /// </summary>
        void OpenFolderPanelAsync(string title, string openDirectory, bool multiselect, Action<string[]> callback);

        /// <summary>
        /// Create a menu page.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        IUIMenuPage CreateMenuPage(VisualElement parent, string title);


        /// <summary>
        /// Create a menu page with a localized title.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="titleKey"></param>
        /// <returns></returns>
        IUIMenuPage CreateMenuPageLocalized(VisualElement parent, string titleKey);


        /// <summary>
        /// Create a UI element that allows for search functionality.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="tooltip"></param>
        /// <returns></returns>
        IUISearchField CreateSearchField(VisualElement parent, string tooltip = "");


        /// <summary>
        /// Create a UI Color Picker.
        /// </summary>
        /// <param name="colorField"></param>
        /// <returns></returns>
        IUIColorPicker CreateColorPicker(VisualElement parent, IUIColorField colorField = null, Action<Color> callback = null);


        /// <summary>
        /// Create a UI Color Field.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="color"></param>
        /// <param name="callback"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        IUIColorField CreateColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "");


        /// <summary>
        /// Create a UI Color Field.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="color"></param>
        /// <param name="callback"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        IUIColorField CreateInspectorColorField(VisualElement parent, Color color, Action<Color> callback = null, string label = "");


        /// <summary>
        /// Open a folder selection panel.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="directory"></param>
        /// <param name="onPathSelected"></param>
        /// <returns></returns>
        void OpenFolderPathPanel(string title, string directory, Action<string> onPathSelected);


        /// <summary>
        /// Create a new Slider and link it to a TextField.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="label"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="showInputField"></param>
        /// <param name="styles"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        Slider CreateInspectorSlider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector signalConnector = null);


        /// <summary>
        /// Unlike CreateInspectorSlider, which takes a single SignalConnector, this takes an array
        /// of them. The result exposes one Slider per axis.
        /// </summary>
        IUIVector3Slider CreateInspectorVector3Slider(VisualElement parent, float start, float end, bool showInputField = false, string unit = "", SignalConnector[] signalConnectors = null);


        /// <summary>
        /// Create a new Slider and link it to a TextField.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="label"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="showInputField"></param>
        /// <param name="styles"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        Slider CreateSlider(VisualElement parent, string label, float start, float end, bool showInputField, SliderStyles styles = SliderStyles.Default, string unit = "");


        /// <summary>
        /// Create a new UI signal connector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="signalConnector"></param>
        /// <returns></returns>
        IUISignalConnector CreateSignalConnector(VisualElement parent, SignalConnector signalConnector);


        /// <summary>
        /// Create a new UI signal connector with a label and connection button.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="signalConnector"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        IUISignalConnector CreateInspectorSignalConnector(VisualElement parent, SignalConnector signalConnector, string label);


        /// <summary>
        /// Create a new UI section for editing object tags.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="tags"></param>
        /// <returns></returns>
        IUITagSection CreateTagSection(VisualElement parent, HashSet<string> tags);


        /// <summary>
        /// Create a new UI section for editing object tags inside the inspector.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="tags"></param>
        /// <returns></returns>
        IUITagSection CreateInspectorTagSection(VisualElement parent, HashSet<string> tags);


        /// <summary>
        /// Create a new UI tag entry.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="tag"></param>
        /// <returns></returns>
        IUITag CreateTag(VisualElement parent, string tag);
    }
}
