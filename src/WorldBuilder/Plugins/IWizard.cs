/*
 * Wizard plugin contract: name, description, list visibility, and a process built on a root
 * element with optional cancel.
 */
using Daltavio.Processes;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace WorldBuilder.Plugins
{
    public interface IWizard
    {
        string WizardName { get;  }
        string WizardDescription { get;  }
        bool VisibleInWizardList { get;  }

        Process CreateRunProcess(VisualElement root, Action onCancel = null); 
    }
}
