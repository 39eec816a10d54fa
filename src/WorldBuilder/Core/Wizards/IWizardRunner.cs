/*
 * Runs wizards by name list, by single name, or by instance, each with a cancel callback.
 */
using System;
using WorldBuilder.Core.Processes;
using WorldBuilder.Plugins;

namespace WorldBuilder.Core.Wizards
{
    public interface IWizardRunner
    {
        void RunWizards(string[] names, Action onCancel);
        void RunWizardByName(string name, Action onCancel);
        void RunWizard(IWizard wizard, Action onCancel);
    }
}
