/*
 * Drives an ImageCollectionScreenData component on a connected object from the node graph. Play
 * sets its asset and turns auto-play on, the Stop input turns auto-play off, and two more flow
 * inputs step to the next or previous image. Both constructors pass identities to MakeIO, which
 * adds five inputs and two outputs in the order the loader indexes them and decides the image
 * asset GUID. Every action looks the component up again through ObjectManager from the Object
 * input. Is Playing simply reports the component's AutoPlay flag.
 */
using System;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

public class ImageSequenceNode : NodeBase
{
    #region variables

    public static string NODE_GUID => "5ba1ce14-9339-4499-bcbd-008464af44c3";
    public static string NODE_CLASS_NAME => "Image Sequence";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
    public override string NodeClassName => NODE_CLASS_NAME;

    /// <summary>
    /// After construction only m_GameObjectIn is read; the other fields keep handles to their
    /// ports.
    /// </summary>
    private InputBase m_PlayFlowIn;
    private InputBase m_StopFlowIn;
    private InputBase m_NextImageFlowIn;
    private InputBase m_PreviousImageFlowIn;
    private InputBase m_GameObjectIn;

    private BoolOutput m_IsPlayingOutput;

    /// <summary>
    /// Image asset GUID string; the empty GUID makes Play skip SetAsset.
    /// </summary>
    private string m_AssetGuidString;

    #endregion

    #region Constructors

    /// <summary>
    /// A new node gets fresh port GUIDs and no connections. It also gets the empty asset GUID,
    /// which lets MakeIO adopt the object's asset.
    /// </summary>
    public ImageSequenceNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
    {
        VariableMode = NodeBase.VarMode.getter;

        MakeIO(nodeInstanceGuid,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.NewGuid(), NodeTree.INVALID_GUID,
            Guid.Empty.ToString());
    }

    public ImageSequenceNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
        // A missing extra string becomes INVALID_GUID's text so MakeIO has something to parse; a
        // stored value that is not a GUID makes Guid.Parse throw.
        var extraString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID.ToString();

        VariableMode = NodeBase.VarMode.getter;

        // Index mapping: inputs 0 to 4 are Play, Stop, Next Image, Previous Image and Object;
        // outputs 0 and 1 are the flow output and Is Playing.
        MakeIO(
            nodeFileEntry.Identity,
            nodeFileEntry.Inputs[0].Identity, nodeFileEntry.Inputs[0].ConnectionGuid,
            nodeFileEntry.Inputs[1].Identity, nodeFileEntry.Inputs[1].ConnectionGuid,
            nodeFileEntry.Inputs[2].Identity, nodeFileEntry.Inputs[2].ConnectionGuid,
            nodeFileEntry.Inputs[3].Identity, nodeFileEntry.Inputs[3].ConnectionGuid,
            nodeFileEntry.Inputs[4].Identity, nodeFileEntry.Inputs[4].ConnectionGuid,
            nodeFileEntry.Outputs[0].Identity, nodeFileEntry.Outputs[0].ConnectionGuid,
            nodeFileEntry.Outputs[1].Identity, nodeFileEntry.Outputs[1].ConnectionGuid,
            extraString
        );

        GroupGuid = nodeFileEntry.GroupGuid;
    }

    #endregion

    #region Construction

    private void MakeIO(
        Guid ownerId,
        Guid playFlowInputId, Guid playFlowInputRef,
        Guid stopFlowInputId, Guid stopFlowInputRef,
        Guid nextImageFlowInputId, Guid nextImageFlowInputRef,
        Guid previousImageFlowInputId, Guid previousImageFlowInputRef,
        Guid goInputId, Guid goInputRef,
        Guid flowOutId, Guid flowOutRef,
        Guid isPlayingOutId, Guid isPlayingOutRef,
        string assetGuidString
    )
    {
        // Port order here must match the indices the load constructor reads, or saved connections
        // land on the wrong ports.
        m_PlayFlowIn             = new InputBase(NodeTree, ownerId, playFlowInputId, "Play", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PlayFlowIn.OutputReference = playFlowInputRef;
        m_PlayFlowIn.RunAction   = new Action(Play);
        Inputs.Add(m_PlayFlowIn);

        m_StopFlowIn             = new InputBase(NodeTree, ownerId, stopFlowInputId, "Stop", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_StopFlowIn.OutputReference = stopFlowInputRef;
        // The Stop input pauses: it clears auto-play and does not reset the sequence.
        m_StopFlowIn.RunAction   = new Action(Pause);
        Inputs.Add(m_StopFlowIn);

        m_NextImageFlowIn             = new InputBase(NodeTree, ownerId, nextImageFlowInputId, "Next Image", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_NextImageFlowIn.OutputReference = nextImageFlowInputRef;
        m_NextImageFlowIn.RunAction   = new Action(NextImage);
        Inputs.Add(m_NextImageFlowIn);

        m_PreviousImageFlowIn             = new InputBase(NodeTree, ownerId, previousImageFlowInputId, "Previous Image", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PreviousImageFlowIn.OutputReference = previousImageFlowInputRef;
        m_PreviousImageFlowIn.RunAction   = new Action(PreviousImage);
        Inputs.Add(m_PreviousImageFlowIn);


        m_GameObjectIn             = new InputBase(NodeTree, ownerId, goInputId, "Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_GameObjectIn.OutputReference = goInputRef;
        Inputs.Add(m_GameObjectIn);


        // Flow output with an empty display name; Play continues through it via Run.
        var flowOut             = new OutputBase(NodeTree, ownerId, flowOutId, "", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        flowOut.InputReference = flowOutRef;
        Outputs.Add(flowOut);

        // Calls IsPlaying whenever its value is requested.
        m_IsPlayingOutput             = new BoolOutput(NodeTree, ownerId, isPlayingOutId, IsPlaying, false, "Is Playing");
        m_IsPlayingOutput.InputReference = isPlayingOutRef;
        Outputs.Add(m_IsPlayingOutput);

        // With no asset set, the node takes the GUID from the component on the object resolved now
        // and stores it as a string; if nothing resolves, it keeps the empty GUID.
        if (Guid.Parse(assetGuidString) == Guid.Empty)
        {
            var imageData = GetImageCollectionScreenData();
            if (imageData != null)
            {
                m_AssetGuidString = imageData.AssetGuid.ToString();
            }
            else
            {
                m_AssetGuidString = assetGuidString;
            }
        }
        else
        {
            m_AssetGuidString = assetGuidString;
        }
    }

    

    /// <summary>
    /// Flow continues through Run even when no screen component is found.
    /// </summary>
    private void Play()
    {
        var screenData = GetImageCollectionScreenData();
        if (screenData == null)
        {
            Run();
            return;
        }

        if (Guid.Parse(m_AssetGuidString) != Guid.Empty) // without an asset of its own the node plays the object's images
            screenData.SetAsset(Guid.Parse(m_AssetGuidString));
        // Auto-play is turned on whether or not an asset was assigned just before.
        screenData.SetAutoPlay(true);
        Run();
    }
    /// <summary>
    /// Pause, NextImage and PreviousImage do nothing without the component and never call Run, so
    /// flow ends at this node for those inputs.
    /// </summary>
    private void Pause()
    {
        var screenData = GetImageCollectionScreenData();
        screenData?.SetAutoPlay(false);
    }

    private void NextImage()
    {
        GetImageCollectionScreenData()?.NextImage();
    }

    private void PreviousImage()
    {
        GetImageCollectionScreenData()?.PreviousImage();
    }

    /// <summary>
    /// Mirrors AutoPlay only; false when no component resolves.
    /// </summary>
    private bool IsPlaying()
    {
        var screenData = GetImageCollectionScreenData();
        if(screenData == null)
        {
            return false;
        }
        
        return screenData.AutoPlay;
    }

    /// <summary>
    /// Resolves the Object input's id through ObjectManager on every call; gives null when there is
    /// no object or no component.
    /// </summary>
    private ImageCollectionScreenData GetImageCollectionScreenData()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;
        if (go != null)
        {
            return go.GetComponent<ImageCollectionScreenData>();
        }
        return null;
    }

    #endregion

}
