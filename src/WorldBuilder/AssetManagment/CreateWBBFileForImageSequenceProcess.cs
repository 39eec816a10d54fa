/*
 * Coroutine process that writes one asset bundle file at m_DestinationPath from image data. With
 * exactly one input path, a PDF or presentation file is first converted into temporary images by
 * the asset importer, while a single image is used as it is. With several paths, every path must
 * be an image. Any failure sets m_Status to Error and ends the coroutine before a file is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class CreateWBBFileForImageSequenceProcess : Process
    {
        private IReferenceProvider m_ReferenceProvider;
        private List<string> m_AssetFilePaths;
        private string m_DestinationPath;

        public CreateWBBFileForImageSequenceProcess(IReferenceProvider referenceProvider, List<string> assetFilePaths, string destinationPath) : base("CreateWBBFileForImageSequence", null)
        {
            m_ReferenceProvider = referenceProvider;
            m_AssetFilePaths = assetFilePaths;
            m_DestinationPath = destinationPath;

        }

        protected override IEnumerator ProcessFunc()
        {
            List<string> imagePaths = null;
            ChangeProgress(0f);

            if (m_AssetFilePaths.Count == 1)
            {
                string extension = Path.GetExtension(m_AssetFilePaths[0]).ToLower();
                IAssetImporter assetImporter = m_ReferenceProvider.AssetImporter;
                
                if (extension == ".pdf")
                {
                    yield return assetImporter.CreateTempPDFImages(m_AssetFilePaths[0], result =>
                    {
                        imagePaths = result;
                    });
                    // The PDF callback only stores the result and shows no popup, so a failed PDF
                    // conversion shows up here only as the Error status.
                    if (imagePaths == null || imagePaths.Count == 0)
                    {
                        m_Status = ProcessStatus.Error;
                        yield break;
                    }
                }
                else if (extension == ".ppt" || extension == ".pptx")
                {
                    yield return assetImporter.CreateTempPowerPointImages(m_AssetFilePaths[0],
                        (result, processOutput) =>
                        {
                            imagePaths = result;
                            // Only reports the problem to the user; the null-or-empty check after
                            // the yield is what sets the Error status.
                            HandleProcessOutput(imagePaths, processOutput, Path.GetFileName(m_AssetFilePaths[0]));
                        });

                    if (imagePaths == null || imagePaths.Count == 0)
                    {
                        m_Status = ProcessStatus.Error;
                        yield break;
                    }
                }
                else if (AssetTypeUtilities.GetAssetTypeByFileEnding(extension) == AssetTypes.Image)
                {
                    imagePaths = m_AssetFilePaths;
                }
                else
                {
                    Debug.LogError($" File Ending {extension} not supported. ");
                    m_Status = ProcessStatus.Error;
                    yield break;
                }
                
                // Progress moves 0, 0.33, 0.66 across conversion, writing and cleanup on the
                // single-file path, with a yielded frame between steps.
                ChangeProgress(0.33f);
                yield return null;
                AssetFileHelper.Create(m_DestinationPath,imagePaths.ToArray());
                ChangeProgress(0.66f);
                yield return null;
                // A reference comparison: only lists produced by conversion are different objects,
                // so temporary images are deleted and the user's original image is never deleted.
                if (imagePaths != m_AssetFilePaths)
                {
                    foreach (string path in imagePaths) File.Delete(path);
                }
            }
            else
            {
                foreach (string assetFilePath in m_AssetFilePaths)
                {
                    string extension = Path.GetExtension(assetFilePath).ToLower();
                    // A single non-image path aborts the whole import before any file is written.
                    if (AssetTypeUtilities.GetAssetTypeByFileEnding(extension) != AssetTypes.Image)
                    {
                        Debug.LogError("All Files selected for import must be image files. One has the wrong file ending " + extension);
                        m_Status = ProcessStatus.Error;
                        yield break;
                    }
                    imagePaths = m_AssetFilePaths;
                }
                
                ChangeProgress(0.5f);
                yield return null;
                AssetFileHelper.Create(m_DestinationPath,imagePaths.ToArray());
            }
        }

        /// <summary>
        /// Shows popups only; it does not change m_Status.
        /// </summary>
        private void HandleProcessOutput(List<string> imagePaths, string processOutput, string fileName)
        {
            if (imagePaths == null)
            {
                m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file: {fileName}");
                return;
            }
            if (imagePaths.Count == 0 && !string.IsNullOrEmpty(processOutput))
            {
                if (processOutput.Contains("80040154"))
                {
                    m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file {fileName}, because Power Point is not installed on your device");
                    return;
                }
                m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file {fileName}");
            }
        }
    }
}
