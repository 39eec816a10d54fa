/*
 * Plugin contract naming the folder that holds its localization files.
 */
namespace WorldBuilder.Plugins
{
    public interface ILocalization
    {
        string LocalizationFolderName { get; }
    }
}
