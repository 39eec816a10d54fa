/*
 * Base class for plugins. It declares which features a plugin offers through a bit-flag enum and
 * holds the location of its library file. It also gives subclasses access to shared settings and
 * global parameters through a reference provider. SetReferenceProvider must be called before the
 * protected settings and parameter accessors are used, since they dereference the provider.
 * CreateSetupProcess builds a named Process that logs its result when it finishes, and subclasses
 * can list setup dependencies by type.
 */
using Daltavio.Processes;
using System;
using System.IO;
using System.Reflection;
using WorldBuilder.Parameter;
using WorldBuilder.Settings;
using static WorldBuilder.Plugins.PluginBase;

namespace WorldBuilder.Plugins
{
    public abstract class PluginBase
    {
        /// <summary>
        /// Each feature is one bit, so a plugin can combine several: Wizard | Tool = 4 + 8 = 12.
        /// </summary>
        [Flags]
        public enum PluginFeatureFlags : ulong
        {
            None                     = 0,
            Login                    = 1 << 0,
            ValidateLicense          = 1 << 1,
            Wizard                   = 1 << 2,
            Tool                     = 1 << 3,
            Theme                    = 1 << 4,
            AssetsProvider           = 1 << 5,
            Localization             = 1 << 6,
            Publishing               = 1 << 7,
            ProjectTemplateProvider  = 1 << 8,
            LocationTemplateProvider = 1 << 9,
            AssetImporter            = 1 << 10
        }

        /// <summary>
        /// The assembly that defines the concrete plugin type, which may differ from the one
        /// defining PluginBase.
        /// </summary>
        public Assembly Assembly => Assembly.GetAssembly(GetType());
        public string LibraryPath => m_LibraryPath;
        public string LibraryFolder => m_LibraryFolder;
        public Process SetupProcess => m_SetupProcess;
        /// <summary>
        /// Subclasses override this to declare their features; CheckFeature reads it.
        /// </summary>
        public virtual PluginFeatureFlags Features => PluginFeatureFlags.None;
        /// <summary>
        /// Null means no declared dependencies.
        /// </summary>
        public virtual Type[] SetupProcessDependencies => null;

        protected Process m_SetupProcess;

        protected IReferenceProvider ReferenceProvider => m_ReferenceProvider;
        protected ISettingsSystem BuilderSettings => m_ReferenceProvider.BuilderSettings;
        protected IParameterSystem GlobalParameters => m_ReferenceProvider.GlobalParameters;


        private IReferenceProvider m_ReferenceProvider;
        private string m_LibraryPath;
        private string m_LibraryFolder;

        public virtual void CreateSetupProcess()
        {
            m_SetupProcess = new Process("Setup: " + Name());
            // The handler calls Name() when the process finishes, not when it is created.
            m_SetupProcess.onFinished += status =>
            {
                UnityEngine.Debug.Log($"Finished plugin [{Name()}] setup with result: {status}");
            };
        }

        public bool CheckFeature(PluginFeatureFlags flag)
        {
            // True when any bit of flag is set. With Features = 12, CheckFeature(Tool) gives 12 &
            // 8 = 8, which is true, and CheckFeature(Login | Tool) is true as well.
            // CheckFeature(None) is always false.
            return (Features & flag) != 0;
        }

        public virtual string Name()
        {
            // Defaults to the namespace-qualified type name.
            return GetType().ToString();
        }

        public virtual string Description()
        {
            return "invalid plugin has no decription";
        }

        public void SetReferenceProvider(IReferenceProvider referenceProvider)
        {
            m_ReferenceProvider = referenceProvider;
        }

        public void SetLibraryPath(string libraryPath)
        {
            m_LibraryPath = libraryPath;
            // The directory of the library file is cached, so "dir/lib.dll" gives "dir".
            m_LibraryFolder = Path.GetDirectoryName(libraryPath);
        }
    }
}
