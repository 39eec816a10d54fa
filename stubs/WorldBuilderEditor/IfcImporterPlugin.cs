// An example importer plugin, as a plugin library holds one: IFC building models become glTF models (the internal
// Model3d format) through a command-line converter, whose path the user has set in the builder settings.
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using WorldBuilder.AssetManagment.Processes;
using WorldBuilder.UI;

namespace WorldBuilderEditor
{
    public class IfcImporterPlugin : AssetImporterPluginBase
    {
        public const string NAME = "IfcImporter";
        public const string CONVERTER_PATH_KEY = NAME + "_CONVERTER_PATH";

        protected override string ImporterName => NAME;
        public override AssetTypes SupportedAssetType => AssetTypes.Model3d;
        public override string[] SupportedFileEndings => new[] { "ifc" };
        public override string[] ExperimentalFileEndings => new[] { "ifczip" };

        public override string Description() => "Imports IFC models as glTF models through a command-line converter.";

        public override AssetImportProcess CreateImportProcess(string filePath, string outputPath) =>
            new ConvertProcess(filePath, outputPath, BuilderSettings.ReadString(CONVERTER_PATH_KEY));

        protected override void BuildSettingsPage(VisualElement root) =>
            ReferenceProvider.ElementFactory.CreateLabel(root, BuilderSettings.ReadString(CONVERTER_PATH_KEY), LabelStyles.Default);

        /// <summary>Runs "converter input.ifc output/input.glb"; ends with an error when no model was written.</summary>
        public class ConvertProcess : AssetImportProcess
        {
            private readonly string m_ConverterPath;

            public ConvertProcess(string filePath, string outputPath, string converterPath) : base(filePath, outputPath)
            {
                m_ConverterPath = converterPath;
            }

            public string OutputFile => Path.Combine(m_OutputPath, Path.GetFileNameWithoutExtension(m_FilePath) + ".glb");

            protected override IEnumerator ProcessFunc()
            {
                RunCLConversion(m_ConverterPath, $"\"{m_FilePath}\" \"{OutputFile}\"");
                yield return new WaitUntil(() => !IsCLConversionRunning());
                if (!File.Exists(OutputFile))
                    m_Status = ProcessStatus.Error;
            }
        }
    }
}
