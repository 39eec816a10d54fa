/*
 * Coroutine process that turns a list of files into a flat list of image paths in Result. Image
 * files pass through unchanged, PDF and presentation files are handed to the asset importer, which
 * produces temporary images that HandleResult appends, and other extensions are skipped without
 * notice. Files are handled one after another in input order, so Result keeps that order.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class CreateTempFilesForImageSequenceProcess : Process
    {
        public List<string> Result => m_Result;

        private IReferenceProvider m_ReferenceProvider;
        private List<string> m_FilePaths;
        private List<string> m_Result = new List<string>();

        public CreateTempFilesForImageSequenceProcess(IReferenceProvider referenceProvider, List<string> filePaths) : base("CreateTempFilesForImageSequence", null)
        {
            m_ReferenceProvider = referenceProvider;
            m_FilePaths = filePaths;

        }

        protected override IEnumerator ProcessFunc()
        {
            IAssetImporter assetImporter = m_ReferenceProvider.AssetImporter;
            
            foreach (var file in m_FilePaths)
            {
                // Lowercased so that ".PDF" or ".JPG" still match the cases below.
                string extension = Path.GetExtension(file).ToLower();
                string fileName= Path.GetFileName(file);
                switch (extension)
                {
                    case ".jpg":
                    case ".jpeg":
                    case ".png":
                    case ".webp":
                        m_Result.Add(file);
                        break;
                    case ".pdf":
                        yield return assetImporter.CreateTempPDFImages(file, result => { HandleResult(fileName, result); });
                        break;
                    case ".ppt":
                    case ".pptx":
                        yield return assetImporter.CreateTempPowerPointImages(file,
                            (result, processOutput) => { HandleResult(fileName, result, processOutput); });
                        break;
                }
            }
        }

        /// <summary>
        /// A null list means conversion failed outright and shows an error popup. An empty list
        /// with process output also shows a popup, with a specific message when the output contains
        /// the given code. An empty list without output adds nothing and shows nothing. In every
        /// failure case nothing is added to m_Result.
        /// </summary>
        private void HandleResult(string fileName, List<string> filePaths, string processOutput = null)
        {
            if (filePaths == null)
            {
                m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file: {fileName}");
                return;
            }
            
            if (filePaths.Count == 0 && !string.IsNullOrEmpty(processOutput))
            {
                if (processOutput.Contains("80040154"))
                {
                    m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file: {fileName}, because you probably don't have Power Point installed on your device");
                    return;
                }
                m_ReferenceProvider.PopupSystem.ShowErrorPopup($"Failed to generate image sequence for file: {fileName}");
                return;
            }
            
            m_Result.AddRange(filePaths);
        }
    }
}
