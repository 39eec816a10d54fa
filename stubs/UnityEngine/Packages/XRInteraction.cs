// Stand-in for Unity's engine: XR Interaction Toolkit 3.x (interactables, events, teleportation). Not Unity's code; only what World Builder calls.
// No XR device exists here: interactables keep their state, and the StandIn* methods (not Unity's) raise the events the XR engine would raise.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public struct InteractionLayerMask
    {
        public int value;

        public static implicit operator InteractionLayerMask(int mask)
        {
            return new InteractionLayerMask { value = mask };
        }

        public static implicit operator int(InteractionLayerMask mask)
        {
            return mask.value;
        }
    }

    public abstract class BaseInteractionEventArgs
    {
        public IXRInteractor interactorObject { get; set; }
        public IXRInteractable interactableObject { get; set; }
    }

    public class SelectEnterEventArgs : BaseInteractionEventArgs
    {
    }

    public class SelectExitEventArgs : BaseInteractionEventArgs
    {
    }

    public sealed class SelectEnterEvent : UnityEvent<SelectEnterEventArgs>
    {
    }

    public sealed class SelectExitEvent : UnityEvent<SelectExitEventArgs>
    {
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public interface IXRInteractor
    {
        Transform transform { get; }
    }

    public interface IXRSelectInteractor : IXRInteractor
    {
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable
    {
        Transform transform { get; }
    }

    public interface IXRSelectInteractable : IXRInteractable
    {
        bool isSelected { get; }
    }

    public abstract class XRBaseInteractable : MonoBehaviour, IXRSelectInteractable
    {
        readonly List<IXRSelectInteractor> m_InteractorsSelecting = new List<IXRSelectInteractor>();

        public InteractionLayerMask interactionLayers { get; set; } = -1;
        /// <summary>
        /// This list keeps only what is added to it, unlike the toolkit, where an empty list is
        /// filled from the child colliders when the interactable awakes.
        /// </summary>
        public List<Collider> colliders { get; } = new List<Collider>();
        public SelectEnterEvent selectEntered { get; set; } = new SelectEnterEvent();
        public SelectExitEvent selectExited { get; set; } = new SelectExitEvent();
        public bool isSelected => m_InteractorsSelecting.Count > 0;

        // Stand-in (not Unity's): an interactor grabs this interactable, as the XR engine would report it.
        public void StandInSelectEnter(IXRSelectInteractor interactor = null)
        {
            m_InteractorsSelecting.Add(interactor);
            var args = new SelectEnterEventArgs { interactorObject = interactor, interactableObject = this };
            selectEntered?.Invoke(args);
        }

        // Stand-in (not Unity's): the interactor releases this interactable.
        public void StandInSelectExit(IXRSelectInteractor interactor = null)
        {
            m_InteractorsSelecting.Remove(interactor);
            var args = new SelectExitEventArgs { interactorObject = interactor, interactableObject = this };
            selectExited?.Invoke(args);
        }
    }

    /// <summary>
    /// Unlike the toolkit's grab interactable, which requires a Rigidbody and moves the object to
    /// follow its interactor, this class only keeps its attach settings.
    /// </summary>
    public class XRGrabInteractable : XRBaseInteractable
    {
        public bool useDynamicAttach { get; set; }
        public bool matchAttachPosition { get; set; } = true;
        public bool matchAttachRotation { get; set; } = true;
        public bool snapToColliderVolume { get; set; } = true;
        public bool reinitializeDynamicAttachEverySingleGrab { get; set; } = true;
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public class TeleportationProvider : MonoBehaviour
    {
    }

    public abstract class BaseTeleportationInteractable : XRBaseInteractable
    {
        public TeleportationProvider teleportationProvider { get; set; }
        public bool matchDirectionalInput { get; set; }
    }

    /// <summary>
    /// Selecting or releasing this area sends no teleport request to its provider, unlike the
    /// toolkit's area, which queues one on the teleportation provider.
    /// </summary>
    public class TeleportationArea : BaseTeleportationInteractable
    {
    }
}
