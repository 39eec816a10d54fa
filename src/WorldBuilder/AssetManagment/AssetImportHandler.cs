/*
 * Turns source files into the package file for one asset, choosing a route by asset type. Videos
 * go through a web-request download process and image sequences through a dedicated process, and
 * both finish asynchronously; other types are zipped at once. On success the optional
 * onAssetImportedEvent receives the given id. errorHandler receives a message only when a process
 * ends in a status other than Finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.AssetManagment.Processes;
using WorldBuilder.Core;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public static class AssetImportHandler
    {
        public static void ImportAsset(IReferenceProvider referenceProvider, AssetTypes assetType, string assetFilePath, List<string> importPaths, Guid id, Action<Guid> onAssetImportedEvent = null, Action<string> errorHandler = null)
        {
            // A null or empty list returns without calling either callback.
            if (importPaths == null || importPaths.Count == 0)
            {
                return;
            }

            if(assetType == AssetTypes.Video)
            {
                if (importPaths.Count == 1)
                {
                    DownloadVideoWebRequestProcess videoLoadProcess = new DownloadVideoWebRequestProcess("LoadVideo", importPaths[0]);

                    // Runs when the download ends, and ResultData is read only when the status is
                    // Finished.
                    videoLoadProcess.onFinished += (status) =>
                    {
                        if (status == Daltavio.Processes.Process.ProcessStatus.Finished)
                        {
                            byte[] data = videoLoadProcess.ResultData;
                            // The entry keeps the source's file name, e.g. "clip.mp4".
                            AssetFileHelper.CreateWithBinary(assetFilePath, data, Path.GetFileName(importPaths[0]));
                            onAssetImportedEvent?.Invoke(id);
                        }
                        else
                        {
                            errorHandler?.Invoke("Failed to save local copy of video");
                        }
                    };
                    videoLoadProcess.Start();
                    return;
                }
                else
                {
                    // Several video paths are only logged, and neither callback is invoked.
                    Debug.LogError("Importing of many video assets at once not supported");
                    return;
                }
            }
            else if(assetType == AssetTypes.ImageSequence)
            {
                // Unlike the other types, all paths are passed on, since one sequence is made of
                // many images.
                var process = new CreateWBBFileForImageSequenceProcess(referenceProvider, importPaths, assetFilePath);

                process.onFinished += (status) =>
                {
                    if (status == Daltavio.Processes.Process.ProcessStatus.Finished)
                    {
                        onAssetImportedEvent?.Invoke(id);
                    }
                    else
                    {
                        errorHandler?.Invoke("Failed to load image sequence");
                    }
                };

                process.Start();
            }
            else
            {
                if (importPaths.Count == 1)
                {
                    // This write is synchronous, so the callback fires before ImportAsset returns.
                    AssetFileHelper.Create(assetFilePath, importPaths[0], Path.GetFileName(importPaths[0]));
                    onAssetImportedEvent?.Invoke(id);
                    return;
                }
                else
                {
                    Debug.LogError("Importing of many assets at once not supported");
                    return;
                }
            }
        }
    }
}
