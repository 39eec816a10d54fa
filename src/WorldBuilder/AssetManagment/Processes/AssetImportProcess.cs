/*
 * Base for import processes that read a source file and may run an external converter program that
 * writes into an output folder. Subclasses call TryLoadFile to pull the whole file into m_File and
 * RunCLConversion to launch the converter. RunCLConversion returns as soon as the converter
 * starts; subclasses then poll IsCLConversionRunning, which turns false only once the Exited
 * handler has saved the captured output or the start has failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using WorldBuilder.Core.Processes;
using Daltavio.Processes;
using UnityEngine;

namespace WorldBuilder.AssetManagment.Processes
{
    public abstract class AssetImportProcess : Daltavio.Processes.Process
    {
        protected string m_FilePath = "";
        protected string m_OutputPath = "";
        protected byte[] m_File = null;
        /// <summary>
        /// Set before the converter starts and cleared either by the Exited handler or by the catch
        /// block; it is the only completion signal.
        /// </summary>
        private bool m_IsCLConversionRunning = false;

        protected bool IsCLConversionRunning()
        {
            return m_IsCLConversionRunning;
        }
        public AssetImportProcess(string filePath, string outputPath) : base()
        {
            m_FilePath = filePath;
            m_OutputPath = outputPath;
        }

        /// <summary>
        /// Returns false when the file is missing or the read throws (the exception is logged); on
        /// true, m_File holds the entire file.
        /// </summary>
        protected bool TryLoadFile()
        {
            if (!File.Exists(m_FilePath))
            {
                return false;
            }

            try
            {
                m_File = File.ReadAllBytes(m_FilePath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Launches appPath with args, with no window and with standard output and error
        /// redirected, after creating the output folder if it is absent.
        /// </summary>
        protected void RunCLConversion(string appPath, string args)
        {
			try
			{
				if (!Directory.Exists(m_OutputPath))
				{
					Directory.CreateDirectory(m_OutputPath);
				}

				var startInfo = new ProcessStartInfo(appPath, args);
				startInfo.UseShellExecute = false;
				startInfo.RedirectStandardOutput = true;
				startInfo.RedirectStandardError = true;
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;

				var conversionProcess = new System.Diagnostics.Process();
				conversionProcess.StartInfo = startInfo;

                var directory = Path.GetDirectoryName(appPath);
                // The log sits next to the converter executable and is overwritten on each run.
                var outputFilePath = Path.Combine(directory, "process_output.txt");
                System.Threading.Tasks.Task<string> outputReading = null;
                System.Threading.Tasks.Task<string> errorReading = null;
                // Blocks on both read tasks, which finish once the converter closes its pipes,
                // then writes output followed by error text to the log, disposes the process and
                // clears the running flag.
                conversionProcess.Exited += (obj, event_args) =>
                {
                    var output = outputReading.Result;
                    File.WriteAllText(outputFilePath, output);
                    File.AppendAllText(outputFilePath, errorReading.Result);
                    conversionProcess.Dispose();
                    UnityEngine.Debug.Log(output);
                    m_IsCLConversionRunning = false;
                };

                // Raised before Start, so a poller can never see false between launch and exit; if
                // Start throws, the catch block resets it.
                m_IsCLConversionRunning = true;
				conversionProcess.Start();
                // Both pipes are read while the converter runs, so that it never waits on a full pipe; its exit is watched once they are.
                outputReading = conversionProcess.StandardOutput.ReadToEndAsync();
                errorReading = conversionProcess.StandardError.ReadToEndAsync();
                // Raising events only after both read tasks are assigned ensures the Exited
                // handler never finds outputReading or errorReading still null.
                conversionProcess.EnableRaisingEvents = true;
			}
			catch (Exception e)
			{
				// Clearing the flag here keeps polling callers from waiting forever when the
				// launch fails.
				UnityEngine.Debug.LogError("An error occurred while converting file: " + e.Message + "\nPath: " + m_FilePath);
				m_IsCLConversionRunning = false;
			}
		}

		/// <summary>
		/// Application.dataPath plus "/../" gives the folder above the data folder, ending in a
		/// separator so a relative name can be appended directly.
		/// </summary>
		protected string GetApplicationPath()
		{
			return Application.dataPath + "/../";
		}
    }
}
