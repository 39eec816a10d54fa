/*
 * Exercises editor tools through their public entry points: the IfcImporter plugin and its
 * settings page, its import process with a shell script as converter, project template listing and
 * unzipping, validators and their UI binding, tag set comparison, embedded text loading, UIWindow
 * open and close classes, and export folder naming. Processes go through Run, which starts them
 * and advances FrameLoop until they finish or 60 s pass. Plugins are loaded from the assembly that
 * holds PluginsMode. Settings are written to a builderSettings.json in the temp folder, which
 * ReadExperimentalSetting reloads from disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Misc;
using WorldBuilder.Plugins;
using WorldBuilder.Publishing;
using WorldBuilder.Settings;
using WorldBuilder.UI;
using WorldBuilderEditor;
using Xunit;
using static WorldBuilder.Plugins.PluginBase;

namespace WorldBuilder.Tests
{
    /// <summary>Plugins, project templates and the editor utilities, called as the editor (stand-in) calls them.</summary>
    public class EditorToolsTests : EngineTest
    {
        [Fact]
        public void ImporterPluginSetsUpAndItsPageSwitchWritesTheSetting()
        {
            string settingsFile = Path.Combine(m_TempFolder, "builderSettings.json");
            var referenceProvider = new EditorReferenceProvider(settingsFile);
            using (var log = new LogCapture())
            {
                // Exactly one plugin must be found, and its setup result is read from the captured
                // log.
                var plugin = Assert.Single(LoadPlugins(referenceProvider));
                Assert.Contains("Finished plugin [WorldBuilderEditor.IfcImporterPlugin] setup with result: Finished", log.Lines);
                Assert.True(plugin.CheckFeature(PluginFeatureFlags.AssetImporter));
                // Login and AssetsProvider are combined into one mask and checked in a single
                // call.
                Assert.False(plugin.CheckFeature(PluginFeatureFlags.Login | PluginFeatureFlags.AssetsProvider));
            }

            var page = PluginsMode.OpenImporterPage(referenceProvider, IfcImporterPlugin.NAME);
            foreach (string text in new[] { "IfcImporter", "ASSET_TYPE_MODEL3D", "glb", "ifc", "ifczip" })
                Assert.NotNull(FindLabel(page, text));
            // The ifczip label sits in the container that the experimental switch enables; it
            // starts disabled.
            var experimentalContainer = FindLabel(page, "ifczip").parent;
            Assert.False(experimentalContainer.enabledSelf);

            // Elements are clicked by name, and the setting must reach the file at once because
            // ReadExperimentalSetting reloads it from disk.
            PluginsMode.Click(page, "ON_LABEL");
            Assert.True(ReadExperimentalSetting(settingsFile) && experimentalContainer.enabledSelf);
            PluginsMode.Click(page, "OFF_LABEL");
            Assert.False(ReadExperimentalSetting(settingsFile) || experimentalContainer.enabledSelf);
        }

        [Fact]
        public void ImportProcessRunsTheConverterAndWritesItsOutput()
        {
            var referenceProvider = new EditorReferenceProvider(Path.Combine(m_TempFolder, "builderSettings.json"));
            var plugin = (IfcImporterPlugin)Assert.Single(LoadPlugins(referenceProvider));
            string converter = Path.Combine(m_TempFolder, "Converter", "ifc-convert.sh");
            referenceProvider.BuilderSettings.WriteString(IfcImporterPlugin.CONVERTER_PATH_KEY, converter);
            string model = Path.Combine(m_TempFolder, "house.ifc");
            File.WriteAllText(model, "ISO-10303-21;");
            // A converter that is not there ends the import with an error.
            Assert.Equal(Process.ProcessStatus.Error, Run(plugin.CreateImportProcess(model, Path.Combine(m_TempFolder, "Output"))).Status);

            Directory.CreateDirectory(Path.GetDirectoryName(converter));
            // The script prints its first argument and copies the input to the output, so the
            // output file holds the model text.
            File.WriteAllText(converter, "#!/bin/sh\necho \"converted $1\"\ncp \"$1\" \"$2\"\n");
            // The script must be executable for the process to start it.
            File.SetUnixFileMode(converter, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var process = (IfcImporterPlugin.ConvertProcess)Run(plugin.CreateImportProcess(model, Path.Combine(m_TempFolder, "Output")));

            Assert.Equal(Process.ProcessStatus.Finished, process.Status);
            // The output is named after the model with a .glb extension, inside the given output
            // folder.
            Assert.Equal(Path.Combine(m_TempFolder, "Output", "house.glb"), process.OutputFile);
            Assert.Equal("ISO-10303-21;", File.ReadAllText(process.OutputFile));
            // The converter's standard output is written to process_output.txt beside the
            // converter.
            Assert.Equal($"converted {model}\n", File.ReadAllText(Path.Combine(m_TempFolder, "Converter", "process_output.txt")));

            // A converter that prints much while it works is read as it runs.
            File.WriteAllText(converter, "#!/bin/sh\nseq 100000\ncp \"$1\" \"$2\"\n");
            Assert.Equal(Process.ProcessStatus.Finished, Run(plugin.CreateImportProcess(model, Path.Combine(m_TempFolder, "Output"))).Status);
            // The last lines of seq show that all 100000 lines were kept.
            Assert.EndsWith("\n99999\n100000\n", File.ReadAllText(Path.Combine(m_TempFolder, "Converter", "process_output.txt")));
        }

        [Fact]
        public void TemplatesAreListedAndTemplateZipsUnpackIntoTheirProjectFolder()
        {
            string basic = Directory.CreateDirectory(Path.Combine(m_TempFolder, "Templates", "Basic")).FullName;
            string gallery = Directory.CreateDirectory(Path.Combine(m_TempFolder, "Templates", "Gallery")).FullName;

            // The listing returns each template subfolder; a folder that does not exist ends the
            // process with Error.
            Assert.Equal(new[] { basic, gallery }, Run(new GetProjectTemplatePathProcess(Path.Combine(m_TempFolder, "Templates"))).Paths.OrderBy(path => path));
            Assert.Equal(Process.ProcessStatus.Error, Run(new GetProjectTemplatePathProcess(Path.Combine(m_TempFolder, "Missing"))).Status);

            // Basic.zip holds its files at the root and Gallery.zip under Project/; both must end
            // up under the template's Project folder, and each zip is deleted afterwards.
            string bareZip = Zip(Path.Combine(basic, "Basic.zip"), "projectSettings.json", "Assets/readme.txt");
            string wrappedZip = Zip(Path.Combine(gallery, "Gallery.zip"), "Project/projectSettings.json", "Project/Assets/readme.txt");
            ProjectTemplateHelper.UnzipAndDeleteTemplateProjectZip(basic, bareZip);
            ProjectTemplateHelper.UnzipAndDeleteTemplateProjectZip(gallery, wrappedZip);
            foreach (string template in new[] { basic, gallery })
            {
                Assert.True(File.Exists(Path.Combine(template, "Project", "projectSettings.json")));
                Assert.True(File.Exists(Path.Combine(template, "Project", "Assets", "readme.txt")));
            }
            Assert.False(File.Exists(bareZip) || File.Exists(wrappedZip));
        }

        [Fact]
        public void ValidatorRules()
        {
            Assert.True(Validator.IsValidEmail("ada.lovelace@example.org") && Validator.IsValidEmail("ada@example.info"));
            // A domain without a dot, a space instead of the at sign, and an empty string are all
            // rejected.
            Assert.False(Validator.IsValidEmail("ada@example") || Validator.IsValidEmail("ada example.org") || Validator.IsValidEmail(""));
            Assert.True(Validator.IsNotNullAndEmpty("x") && Validator.IsPassword("secret"));
            Assert.False(Validator.IsNotNullAndEmpty(null) || Validator.IsNotNullAndEmpty("") || Validator.IsPassword(""));
            // CONSOLE passes while CON and com1 fail, as reserved device names; a slash, a leading
            // or trailing space, or 256 characters also fail.
            Assert.True(Validator.IsValidFolderName("My Project") && Validator.IsValidFolderName("CONSOLE"));
            foreach (string folderName in new[] { "a/b", " leading", "trailing ", "CON", "com1", new string('a', 256) })
                Assert.False(Validator.IsValidFolderName(folderName), folderName);
        }

        [Fact]
        public void ValidatorBinderMarksInvalidFieldsAsTheirValueChanges()
        {
            var textField = new TextField();
            var toggle = new Toggle();
            ValidatorBinder.BindValidationToTextField(textField, Validator.IsValidFolderName);
            ValidatorBinder.BindValidationToToggle(toggle);

            // Validation runs on each value change: the toggle is marked invalid after it goes
            // back to false and cleared when it is true again.
            textField.value = "a/b";
            toggle.value = true;
            toggle.value = false;
            Assert.True(textField.ClassListContains("text-field-invalid") && toggle.ClassListContains("toggle-invalid"));
            textField.value = "Hall";
            toggle.value = true;
            Assert.False(textField.ClassListContains("text-field-invalid") || toggle.ClassListContains("toggle-invalid"));
        }

        [Fact]
        public void TagsAreComparedAsSets()
        {
            var tags = new HashSet<string> { "wood", "red" };
            Assert.True(TagsUtility.IsEqual(tags, new HashSet<string> { "red", "wood" }));
            Assert.False(TagsUtility.IsEqual(tags, new HashSet<string> { "red" }) || TagsUtility.IsEqual(tags, new HashSet<string> { "red", "oak" }));
            // IsContainedIn checks that the second set lies within the first.
            Assert.True(TagsUtility.IsContainedIn(tags, new HashSet<string> { "red" }));
            Assert.False(TagsUtility.IsContainedIn(tags, new HashSet<string> { "red", "oak" }));
            Assert.True(TagsUtility.HasOverlap(tags, new HashSet<string> { "oak", "wood" }));
            Assert.False(TagsUtility.HasOverlap(tags, new HashSet<string> { "oak" }));
        }

        [Fact]
        public void EmbeddedTextIsReadFromItsAssembly()
        {
            Assert.Equal("Hello from an embedded resource.",
                DllFileLoader.LoadTextFile(typeof(EditorToolsTests).Assembly, "WorldBuilder.Tests.Resources.EmbeddedText.txt"));
        }

        [Fact]
        public void WindowOpensAndClosesThroughItsTransitionClass()
        {
            var parent = new VisualElement();
            // The window starts with the transition class given to the base constructor and is
            // closed.
            var window = new InspectorWindow(new EditorReferenceProvider(Path.Combine(m_TempFolder, "builderSettings.json")), parent);

            Assert.Same(parent, window.Window.parent);
            Assert.Equal(new[] { "header", "content", "footer" }, new[] { window.Header, window.Content, window.Footer }.Select(element => element.name));
            Assert.True(window.Window.ClassListContains("right-side-transition") && !window.IsOpen);
            // Open removes the right-side class, and Close adds bottom-side-transition rather than
            // restoring the opening class.
            window.Open();
            Assert.True(!window.Window.ClassListContains("right-side-transition") && window.IsOpen);
            window.Close();
            Assert.True(window.Window.ClassListContains("bottom-side-transition") && !window.IsOpen);
        }

        [Fact]
        public void ExportFolderIsNamedByDateAndNameAndReadBackFromItsPath()
        {
            var project = new EditorProject(Path.Combine(m_TempFolder, "Museum"));

            var export = new Export(project, "Main Hall");

            Assert.True(Directory.Exists(export.ExportPath));
            // The folder name is the timestamp as yyyy-MM-dd HH-mm-ss, then a space and the export
            // name, under the project's exports path.
            Assert.Equal(Path.Combine(project.ExportsPath, export.ExportTimeStamp.ToString("yyyy-MM-dd HH-mm-ss") + " Main Hall"), export.ExportPath);
            var readBack = new Export(export.ExportPath);
            // Reading back from the path recovers the export name and the project folder name.
            Assert.Equal(("Main Hall", "Museum"), (readBack.Name, readBack.ProjectName));
            // Compared to the second with the "s" format, since the folder name holds no fractions
            // of a second.
            Assert.Equal(export.ExportTimeStamp.ToString("s"), readBack.ExportTimeStamp.ToString("s"));
        }

        /// <summary>A window of the editor, as a caller subclasses UIWindow.</summary>
        private sealed class InspectorWindow : UIWindow
        {
            /// <summary>
            /// Passes the opening transition class, the window style and the title to UIWindow.
            /// </summary>
            public InspectorWindow(IReferenceProvider referenceProvider, VisualElement parent)
                : base(referenceProvider, parent, "right-side-transition", WindowStyles.Default, "Inspector")
            {
            }
        }

        private static List<PluginBase> LoadPlugins(IReferenceProvider referenceProvider)
        {
            // Plugins are searched in the assembly file that holds PluginsMode.
            return PluginsMode.LoadPlugins(referenceProvider, typeof(PluginsMode).Assembly.Location);
        }

        private static Label FindLabel(VisualElement root, string text)
        {
            // Matches on the label's text, not on its element name.
            return root.Query<Label>().Where(label => label.text == text).First();
        }

        /// <summary>The importer's experimental switch as the settings file holds it.</summary>
        private static bool ReadExperimentalSetting(string settingsFile)
        {
            var settings = new SettingsSystem();
            settings.Load(settingsFile);
            // Defaults to false when the key is missing from the file.
            return settings.ReadBool("IfcImporter_USE_EXPERIMENTAL", false);
        }

        private static T Run<T>(T process) where T : Process
        {
            process.Start();
            // Waits for up to 60 s of frame time and then returns the process whatever its status,
            // so callers check Status themselves.
            FrameLoop.RunUntil(process.IsFinished, 60f);
            return process;
        }

        private static string Zip(string zipPath, params string[] entryNames)
        {
            // Each entry's content is its own name.
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                foreach (string entryName in entryNames)
                    using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
                        writer.Write(entryName);
            return zipPath;
        }
    }
}
