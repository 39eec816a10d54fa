/*
 * Text lookup by key, with an optional domain and placeholder parameters. Folders are registered
 * per domain, and LocalizeAll applies a domain to a whole VisualElement tree.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace WorldBuilder.Core.Localization
{
    public interface ILocalizationSystem
    {
        void RegisterLocalizationFolder(string domain, string folderPath);
        string Localize(string key, Dictionary<string, string> parameters = null);
        string Localize(string domain, string key, Dictionary<string, string> parameters = null);
        void LocalizeAll(VisualElement root, string domain, Dictionary<string, string> parameters = null);
    }
}
