/*
 * Plugin contract for one asset type: it names its accepted file endings and a separate
 * experimental set behind a flag, and creates an AssetImportProcess for a source file and output
 * folder.
 */
using WorldBuilder.AssetManagment;
using WorldBuilder.AssetManagment.Processes;

namespace WorldBuilder.Plugins
{
    public interface IAssetImporter
    {
        AssetTypes SupportedAssetType { get; }
        string[] SupportedFileEndings { get; }
        bool UseExperimental { get; }
        string[] ExperimentalFileEndings { get; }

        AssetImportProcess CreateImportProcess(string filePath, string outputPath);
    }
}
