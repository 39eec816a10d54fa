// The editor's plugin and template screens in their plainest form (mode "--plugins" of the editor stand-in): load the
// plugins, build the Importers menu and open the example importer's page, switch its experimental support ON, then
// list the project templates of a folder and unpack a template zip.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daltavio.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilderEditor
{
    public static class PluginsMode
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: WorldBuilderEditor --plugins <settings file> [templates folder] [template zip]");
                return 1;
            }
            var referenceProvider = new EditorReferenceProvider(args[1]);
            foreach (var plugin in LoadPlugins(referenceProvider, typeof(PluginsMode).Assembly.Location))
                Console.WriteLine($"Plugin {plugin.Name()}: {plugin.Features}");
            var page = OpenImporterPage(referenceProvider, IfcImporterPlugin.NAME);
            Click(page, "ON_LABEL");
            Console.WriteLine($"Settings file {args[1]}:\n{File.ReadAllText(args[1])}");

            if (args.Length > 2)
            {
                var templates = new GetProjectTemplatePathProcess(args[2]);
                templates.Start();
                FrameLoop.RunUntil(templates.IsFinished, 60f);
                Console.WriteLine($"Templates ({templates.Status}): {string.Join(", ", templates.Paths)}");
            }
            if (args.Length > 3)
            {
                string templatePath = Path.GetDirectoryName(Path.GetFullPath(args[3]));
                ProjectTemplateHelper.UnzipAndDeleteTemplateProjectZip(templatePath, args[3]);
                Console.WriteLine($"Unpacked template: {string.Join(", ", Directory.GetFileSystemEntries(Path.Combine(templatePath, ProjectTemplateHelper.PROJECT_FOLDER_NAME)))}");
            }
            return 0;
        }

        /// <summary>Loads the plugins of a library as the editor does: each plugin class with a parameterless constructor
        /// gets the reference provider and the library path, then its setup process runs.</summary>
        public static List<PluginBase> LoadPlugins(IReferenceProvider referenceProvider, string libraryPath)
        {
            var plugins = new List<PluginBase>();
            foreach (var type in Assembly.LoadFrom(libraryPath).GetTypes())
            {
                if (type.IsAbstract || !typeof(PluginBase).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                    continue;
                var plugin = (PluginBase)Activator.CreateInstance(type);
                plugin.SetReferenceProvider(referenceProvider);
                plugin.SetLibraryPath(libraryPath);
                plugin.CreateSetupProcess();
                plugin.SetupProcess.Start();
                FrameLoop.RunUntil(plugin.SetupProcess.IsFinished, 60f);
                plugins.Add(plugin);
            }
            return plugins;
        }

        /// <summary>Builds the Importers menu page and opens the item of an importer; returns the page content.</summary>
        public static VisualElement OpenImporterPage(EditorReferenceProvider referenceProvider, string importerName)
        {
            var page = (EditorMenuPage)referenceProvider.ElementFactory.CreateMenuPage(new VisualElement(), "Importers");
            referenceProvider.Importers.Build(page);
            page.OpenMenuItem(importerName);
            return page.Content;
        }

        /// <summary>Clicks the button with the given text, as the user does.</summary>
        public static void Click(VisualElement root, string buttonText)
        {
            root.Query<Button>().Where(button => button.text == buttonText).First().SendEvent(new ClickEvent());
        }
    }
}
