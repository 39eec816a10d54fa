// Stand-in for the editor's StreamingAssets folder: the build copies StreamingAssets/ (the outside programs the library
// starts, e.g. PowerPointConverter/PowerPointConverter.exe) beside the program; Install copies them to
// Application.streamingAssetsPath, where the library looks for them.
using System;
using System.IO;
using UnityEngine;

namespace WorldBuilderEditor
{
    public static class StreamingAssets
    {
        public static void Install()
        {
            string source = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            if (!Directory.Exists(source))
                return;
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Application.streamingAssetsPath, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(target, File.GetUnixFileMode(file) | UnixFileMode.UserExecute);
            }
        }
    }
}
