/*
 * Plays an audio asset on one object and writes text to another object when flow enters the single
 * Play input, then passes the flow on. It reports playback through an is playing bool output. Its
 * settings come from a small JSON record read from the node file's extra data string: asset id,
 * audio object id, text object id and text. The base constructor builds the ports from the static
 * type lists, and MakeIO only names them and binds the action and getter. PlayAudio starts audio
 * at most once per instance, while the text is written on every Play.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Nodes;
using WorldBuilder.Nodes.IO;
using Worldbuilder.Nodes.FileIO;


public class AudioTextPlayerNode : NodeBase
{
    #region variables

    public static string NODE_GUID => "743bd275-6dcb-471e-9540-b132c2c6c6e3";
    public static string NODE_CLASS_NAME => "Audio Text Player";

    public override Guid NodeClassGuid => Guid.Parse(NODE_GUID);
    public override string NodeClassName => NODE_CLASS_NAME;

    /// <summary>
    /// Saved settings record; changing these JsonProperty key names stops existing saved strings
    /// from filling the fields.
    /// </summary>
    [Serializable]
    private class AudioTextData
    {
        [JsonProperty("AudioAssetId")]
        public string AudioAssetId;
        [JsonProperty("AudioSourceId")]
        public string AudioSourceId;
        [JsonProperty("TextDisplayId")]
        public string TextDisplayId;
        [JsonProperty("Text")]
        public string Text;
    }

    private BoolOutput m_BoolOutput;
    /// <summary>
    /// These lists are shared by all instances, and the base builds one port per entry in list
    /// order. Input 0 is Flow; outputs 0 and 1 are Flow and Bool.
    /// </summary>
    private static List<NodeFactory.VarType> m_InputTypes;
    private static List<NodeFactory.VarType> m_OutputTypes;

    public static List<NodeFactory.VarType> InputTypes
    {
        get { return m_InputTypes; }
    }

    public static List<NodeFactory.VarType> OutputTypes
    {
        get { return m_OutputTypes; }
    }

    /// <summary>
    /// Set by the first Play that finds AudioData; later Plays skip the audio but still set the
    /// text and continue the flow.
    /// </summary>
    private bool m_WasPlayed = false;
    private bool m_DelayedPlay = false;

    private AudioTextData m_Data;

    #endregion

    /// <summary>
    /// Runs before the first instance is created, so the lists are filled before either constructor
    /// hands them to the base.
    /// </summary>
    static AudioTextPlayerNode()
    {
        m_InputTypes = new List<NodeFactory.VarType> {
            NodeFactory.VarType.Flow
        };
        m_OutputTypes = new List<NodeFactory.VarType> {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Bool,
        };
    }

    /// <summary>
    /// A new node starts with an empty record, so every id and the text are null until set.
    /// </summary>
    public AudioTextPlayerNode(NodeTree nodeTree, Guid nodeInstanceGuid) :
        base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
    {
        m_Data = new AudioTextData();
    }

    public AudioTextPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) :
        base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, AudioTextPlayerNode.m_InputTypes, m_OutputTypes, NodeBase.VarMode.notAVariable)
    {
        // When present, the extra data string is the JSON form of AudioTextData.
        string extraData = nodeFileEntry.ExtraDataStringId != NodeTree.INVALID_GUID ?
            nodeFile.StringList[nodeFileEntry.ExtraDataStringId] : null;
        
        //Empty string or null can both happen if this is the first time the file has ever been saved.
        if (string.IsNullOrEmpty(extraData))
        {
            m_Data = new AudioTextData();
        }
        else
        {
            // Keys missing from the JSON leave their fields null.
            m_Data = JsonConvert.DeserializeObject<AudioTextData>(extraData);
        }
    }

    /// <summary>
    /// Ports already exist in list order here, so Outputs[1] is the Bool port; the as cast gives
    /// null if that port is not a BoolOutput.
    /// </summary>
    protected override void MakeIO(NodeFileEntry nodeFileEntry)
    {
        var inPlay = Inputs[0];
        inPlay.DisplayName = "Play";
        inPlay.RunAction = Play;

        m_BoolOutput = Outputs[1] as BoolOutput;
        m_BoolOutput.DisplayName = "is playing";
        m_BoolOutput.SetGetValueFunc(() => IsPlaying());
    }

    /// <summary>
    /// Audio first, then text, then Run, so downstream nodes start after both have been applied.
    /// </summary>
    private void Play()
    {
        PlayAudio();
        SetText();
        Run();
    }

    private void PlayAudio()
    {
        var audioData = GetAudioData();

        // Returning while the audio object is missing leaves m_WasPlayed false, so a later Play
        // can still start audio once the object resolves.
        if (audioData == null || m_WasPlayed)
        {
            return;
        }
        // Set before the id is parsed, so an AudioAssetId that does not parse still uses up the
        // single play.
        m_WasPlayed = true;
        if(Guid.TryParse(m_Data.AudioAssetId, out Guid assetId))
        {
            audioData.SetAsset(assetId);
            audioData.Play();
        }
            
    }

    /// <summary>
    /// The audio target comes from the stored AudioSourceId, not from a port.
    /// </summary>
    private AudioData GetAudioData()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.AudioSourceId)?.gameObject;
        return go?.GetComponent<AudioData>();
    }

    private AudioSource GetAudioSource()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.AudioSourceId)?.gameObject;
        return go?.GetComponent<AudioSource>();
    }

    /// <summary>
    /// This will only fire if the asset was not loaded prior to the call to set the asset.
    /// In this case we need to play after it gets loaded.
    /// </summary>
    /// <param name="asset"></param>
    private void OnAssetLoadedPlay(Asset asset)
    {
        var audioData = GetAudioData();
        audioData?.SetAsset(asset.MetaData.Id);
        var audioSource = GetAudioSource();
        if (audioSource != null)
            audioSource.loop = false;
        audioData?.Play();
        // Removing itself from OnAssetLoaded makes this run once per subscription; before playback
        // the source is set not to loop.
        asset.OnAssetLoaded -= OnAssetLoadedPlay;
    }

    private void OnAssetLoaded(Asset asset)
    {
        // Assigns the loaded asset without starting playback, then detaches the same way.
        GetAudioData()?.SetAsset(asset.MetaData.Id);
        asset.OnAssetLoaded -= OnAssetLoaded;
    }

    private void SetText()
    {
        var textData = GetTextData();
        if (textData == null)
        {
            return;
        }

        // The type pattern fails on null, so a record without text leaves the display unchanged,
        // while an empty string is still written.
        if (m_Data.Text is string text)
        {
            textData.SetText(text);
        }
    }

    private TextObjectData GetTextData()
    {
        var go = ObjectManager.Instance.GetObjectIdentifierData(m_Data.TextDisplayId)?.gameObject;
        if (go != null)
        {
            return go.GetComponent<TextObjectData>();
        }
        return null;
    }

    /// <summary>
    /// Same rules as the audio player: a loading clip counts as playing, and a pending delayed play
    /// keeps the result true until real playback clears it.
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
            var playing = source.isPlaying ||
                          source.clip.loadState == AudioDataLoadState.Loading;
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
}
