/*
 * Reads a binary glTF from a stream, loads it with glTFast in a coroutine, and passes the
 * GltfImport, or null on failure, to a callback.
 */
namespace WorldBuilder.AssetManagment.AssetLoader
{
    using GLTFast;
    using System;
    using System.Collections;
    using System.IO;
    using System.Threading.Tasks;
    using UnityEngine;

    public static class Model3DLoader
    {
        public static IEnumerator LoadAsset(Stream stream, string path, Action<object> onLoaded)
        {
            GltfImport gltf = new GltfImport();
            byte[] data = null;
            using (var reader = new BinaryReader(stream))
            {
                // Needs a stream with a known Length; disposing the reader also closes the stream.
                data = reader.ReadBytes((int)stream.Length);
            }
            Task<bool> loadTask = gltf.LoadGltfBinary(data);

            yield return new WaitUntil(() => { return loadTask.IsCompleted; });

            // Null when the task faulted, was cancelled or returned false.
            onLoaded?.Invoke(loadTask.Status == TaskStatus.RanToCompletion && loadTask.Result ? gltf : null);
        }
    }

}
