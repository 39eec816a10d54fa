/*
 * Exposes an object's AudioData component to the node graph. The node has Play, Stop and Set
 * Position flow inputs, a float Position input, an Object input, a Start flow output and an Is
 * Playing bool output. Both constructors pass into MakeIO, which builds the ports in a fixed order
 * and decides which audio asset the node will assign. Flow arriving at an input runs the bound
 * action. Play finds the object through ObjectManager, sets the asset, starts playback and then
 * continues the flow through Run. Is Playing is worked out from the object's AudioSource each time
 * it is read, not stored.
 */
using System;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;

public partial class AudioPlayerNode : NodeBase
{
    #region variables

    public static string NODE_GUID => "44393e6e-9b5e-4919-9537-74de5d79e5a9";
    public static string NODE_CLASS_NAME => "Audio Player";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
    public override string NodeClassName => NODE_CLASS_NAME;

    /// <summary>
    /// Handles to the ports so actions and getters can reach them; m_GameObjectIn is read on every
    /// lookup to find the target object.
    /// </summary>
    private InputBase m_PlayFlowIn;
    private InputBase m_StopFlowIn;
    private InputBase m_SetPositionFlowIn;
    private InputBase m_PositionFloatIn;
    private InputBase m_GameObjectIn;

    private BoolOutput m_IsPlayingOutput;

    /// <summary>
    /// GUID string of the audio asset Play assigns; when it is the empty GUID, Play skips SetAsset
    /// and plays whatever clip the object already has.
    /// </summary>
    private string m_AssetGuidString;

    /// <summary>
    /// While set, Is Playing reports true even when the source is idle, until the source is seen
    /// playing, which clears it.
    /// </summary>
    private bool m_DelayedPlay = false;

    #endregion

    #region Constructors

    /// <summary>
    /// A new node gives every port a fresh GUID and no connection, and starts with the empty asset
    /// GUID so MakeIO tries to adopt the object's asset.
    /// </summary>
    public AudioPlayerNode(NodeTree nodeTree, Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid)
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

    public AudioPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity)
    {
        // The extra data holds the asset GUID string. Without it, INVALID_GUID's text is passed
        // on. Whatever reaches MakeIO must parse as a GUID, because Guid.Parse throws otherwise.
        var extraString = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ? nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : NodeTree.INVALID_GUID.ToString();

        VariableMode = NodeBase.VarMode.getter;

        // Saved indices are fixed: inputs 0 to 4 are Play, Stop, Set Position, Position and
        // Object, and outputs 0 and 1 are Start and Is Playing, matching the order MakeIO adds
        // them.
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
        Guid flowPlayInputId, Guid flowPlayInputRef,
        Guid flowStopInputId, Guid flowStopInputRef,
        Guid flowPosInputId, Guid flowPosInputRef,
        Guid posInputId, Guid posInputRef,
        Guid goInputId, Guid goInputRef,
        Guid flowOutId, Guid flowOutRef,
        Guid isPlayingOutId, Guid isPlayingOutRef,
        string assetGuidString
    )
    {
        // Inputs are appended in the order the load constructor indexes them, so reordering these
        // blocks would attach saved connections to the wrong ports.
        m_PlayFlowIn             = new InputBase(NodeTree, ownerId, flowPlayInputId, "Play", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_PlayFlowIn.OutputReference = flowPlayInputRef;
        m_PlayFlowIn.RunAction   = new Action(Play);
        Inputs.Add(m_PlayFlowIn);

        m_StopFlowIn             = new InputBase(NodeTree, ownerId, flowStopInputId, "Stop", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_StopFlowIn.OutputReference = flowStopInputRef;
        m_StopFlowIn.RunAction   = new Action(Stop);
        Inputs.Add(m_StopFlowIn);

        m_SetPositionFlowIn             = new InputBase(NodeTree, ownerId, flowPosInputId, "Set Position", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        m_SetPositionFlowIn.OutputReference = flowPosInputRef;
        m_SetPositionFlowIn.RunAction   = new Action(SetPosition);
        Inputs.Add(m_SetPositionFlowIn);

        // Position has no RunAction; it only supplies a value.
        m_PositionFloatIn             = new InputBase(NodeTree, ownerId, posInputId, "Position", NodeFactory.VarType.Float, SYMBOL_CIRCLE_FILLED);
        m_PositionFloatIn.OutputReference = posInputRef;
        Inputs.Add(m_PositionFloatIn);

        m_GameObjectIn             = new InputBase(NodeTree, ownerId, goInputId, "Object", NodeFactory.VarType.GameObject, SYMBOL_CIRCLE_FILLED);
        m_GameObjectIn.OutputReference = goInputRef;
        Inputs.Add(m_GameObjectIn);


        var flowOut             = new OutputBase(NodeTree, ownerId, flowOutId, "Start", NodeFactory.VarType.Flow, SYMBOL_FLOW);
        flowOut.InputReference = flowOutRef;
        Outputs.Add(flowOut);

        // The output calls IsPlaying whenever its value is requested.
        m_IsPlayingOutput             = new BoolOutput(NodeTree, ownerId, isPlayingOutId, IsPlaying, false, "Is Playing");
        m_IsPlayingOutput.InputReference = isPlayingOutRef;
        Outputs.Add(m_IsPlayingOutput);

        // An empty asset GUID means none was chosen, so the node adopts the AssetGuid of the
        // AudioData on the object resolved at construction time; with no such component the empty
        // GUID is kept.
        if (Guid.Parse(assetGuidString) == Guid.Empty)
        {
            var audioData = GetAudioData();
            if (audioData != null)
            {
                m_AssetGuidString = audioData.AssetGuid;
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
    /// Reads the live AudioSource on the object; no source or no clip gives false.
    /// </summary>
    private bool IsPlaying()
    {
        var source = GetAudioSource();
        if (source == null || source.clip == null)
        {
            //Else perhaps we just haven't loaded yet
            return false;
        }
        else
        {
            // A clip that is still loading counts as playing, so the output does not drop to false
            // between Play and the start of sound.
            var playing = source.isPlaying ||
                          source.clip.loadState == AudioDataLoadState.Loading;
            // A pending delayed play keeps the answer true; once the source really plays the flag
            // is cleared, so a later stop reports false.
            if (!playing && m_DelayedPlay)
            {
                return true;
            }

            if (playing)
            {
                m_DelayedPlay = false;
            }

            return playing;
        }
    }
    /// <summary>
    /// Flow continues through Run even when the object has no AudioData, so downstream nodes still
    /// run.
    /// </summary>
    private void Play()
    {
        var audioData = GetAudioData();
        if (audioData == null)
        {
            Run();
            return;
        }

        if (Guid.Parse(m_AssetGuidString) != Guid.Empty) // without an asset of its own the node plays the object's clip
            audioData.SetAsset(Guid.Parse(m_AssetGuidString));
        audioData.Play();
        Run();
    }
    /// <summary>
    /// Stop ends playback if the object has AudioData but does not call Run, so no flow leaves the
    /// node from this input.
    /// </summary>
    private void Stop()
    {
        var audioData = GetAudioData();
        audioData?.Stop();
    }

    /// <summary>
    /// Resolves the Object input's id through ObjectManager on every call, so a reconnected input
    /// takes effect at once; gives null when nothing resolves or the object lacks AudioData.
    /// </summary>
    private AudioData GetAudioData()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;
        if (go != null)
        {
            return go.GetComponent<AudioData>();
        }
        return null;
    }

    private AudioSource GetAudioSource()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;
        return go?.GetComponent<AudioSource>();
    }
    #endregion

}
