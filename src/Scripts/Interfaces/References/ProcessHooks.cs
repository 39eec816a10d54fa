/*
 * Two holders of lists of functions that each return a Process, one list per stage of loading and
 * of saving a location. Every list starts empty, so hooks can be added without creating it first.
 */
using System;
using System.Collections.Generic;
using Daltavio.Processes;

namespace Scripts.Interfaces.References
{
    public class LoadProcessHooks
    {
        public List<Func<Process>> PreLoadProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadLocationDataProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadLocationProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadAssetExportListProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostLoadProcessHooks = new List<Func<Process>>();
    }

    public class SaveProcessHooks
    {
        public List<Func<Process>> PreSaveProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostSaveLocationDataProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostSaveLocationProcessHooks = new List<Func<Process>>();
        public List<Func<Process>> PostSaveProcessHooks = new List<Func<Process>>();
    }
}
