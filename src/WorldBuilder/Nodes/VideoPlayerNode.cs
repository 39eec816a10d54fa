/*
 * Controls the VideoScreenData component on an object taken from the object input. Of the three
 * flow inputs, Play loads a source and plays it, then continues the flow. Stop stops playback, and
 * Set Time seeks to the time input. Neither of those two continues the flow. The source is a
 * VideoSourceData holding an asset GUID string and a URL, read from JSON extra data with
 * Newtonsoft. Play uses one or the other depending on the screen's type. The "Is Playing" output
 * is worked out from the object's VideoPlayer each time it is read.
 */
using System;
using System.Collections.Generic;
using Worldbuilder.Nodes.FileIO;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using UnityEngine.Video;
using Newtonsoft.Json;

namespace WorldBuilder.Nodes
{
    /// <summary>
    /// Node to control Video players
    /// </summary>
    public class VideoPlayerNode : NodeBase
    {
        #region static

        /// <summary>
        /// MakeIO reads these by index: 0 Play, 1 Stop, 2 Set Time, 3 time, 4 object. Outputs are 0
        /// flow and 1 Is Playing.
        /// </summary>
        private static List<NodeFactory.VarType> m_InputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Float,
            NodeFactory.VarType.GameObject
        };
        private static List<NodeFactory.VarType> m_OutputTypes = new List<NodeFactory.VarType>()
        {
            NodeFactory.VarType.Flow,
            NodeFactory.VarType.Bool
        };

        public static string NODE_GUID { get => "6dc4525b-0661-461c-9246-dc4a99ee8274"; }
        public static string NODE_CLASS_NAME { get => "Video Player"; }

        public override Guid NodeClassGuid { get { return Guid.Parse(NODE_GUID); } }
        public override string NodeClassName { get => NODE_CLASS_NAME; }

        public static List<NodeFactory.VarType> InputTypes { get => m_InputTypes; }
        public static List<NodeFactory.VarType> OutputTypes { get => m_OutputTypes; }
        #endregion

        /// <summary>
        /// New nodes keep this empty instance. Loaded nodes replace it with the deserialized data.
        /// </summary>
        VideoSourceData m_VideoSourceData = new VideoSourceData();

        IO.InputBase m_PlayFlowIn;
        IO.InputBase m_StopFlowIn;
        IO.InputBase m_SetTimeFlowIn;
        IO.InputBase m_TimeFloatIn;
        IO.InputBase m_GameObjectIn;

        IO.BoolOutput m_IsPlayingOutput;

        private bool m_DelayedPlay;

        List<Asset> m_Assets;

        public VideoPlayerNode(NodeTree nodeTree, System.Guid nodeInstanceGuid) : base(nodeTree, nodeInstanceGuid, null, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            VariableMode = VarMode.getter;
        }

        public VideoPlayerNode(NodeTree nodeTree, NodeFile nodeFile, NodeFileEntry nodeFileEntry) : base(nodeTree, nodeFileEntry.Identity, nodeFileEntry, m_InputTypes, m_OutputTypes, VarMode.notAVariable)
        {
            var dataJson = nodeFile.StringList[nodeFileEntry.ExtraDataStringId];
            // The JSON field names must match AssetGuidString and VideoUrl.
            m_VideoSourceData = JsonConvert.DeserializeObject<VideoSourceData>(dataJson);

            VariableMode = VarMode.getter;
        }

        protected override void MakeIO(NodeFileEntry nodeFileEntry)
        {
            m_PlayFlowIn = Inputs[0];
            m_PlayFlowIn.DisplayName = "Play";
            m_PlayFlowIn.RunAction = () => {
                Play();
            };

            m_StopFlowIn = Inputs[1];
            m_StopFlowIn.DisplayName = "Stop";
            m_StopFlowIn.RunAction = () =>
            {
                Stop();
            };

            m_SetTimeFlowIn = Inputs[2];
            m_SetTimeFlowIn.DisplayName = "Set Time";
            m_SetTimeFlowIn.RunAction = () => {
                ChangeTime();
            };

            m_TimeFloatIn = Inputs[3];
            m_TimeFloatIn.DisplayName = "time";

            m_GameObjectIn = Inputs[4];
            m_GameObjectIn.DisplayName = "object";

            Outputs[0].DisplayName = "Run";
            m_IsPlayingOutput = Outputs[1] as IO.BoolOutput;
            m_IsPlayingOutput.DisplayName = "Is Playing";
            // The output calls IsPlaying each time it is read, so it shows the player's current
            // state.
            m_IsPlayingOutput.SetGetValueFunc(IsPlaying);
        }

        bool IsPlaying()
        {
            VideoPlayer videoPlayer = GetVideoPlayer();
            // An object with no player, or with neither a clip nor a URL, counts as not playing.
            if (videoPlayer == null || (videoPlayer.clip == null && String.IsNullOrEmpty(videoPlayer.url)))
            {
                return false;
            }
            bool playing = videoPlayer.isPlaying;
            // While m_DelayedPlay is set and the player has not started yet, this reports true.
            // Once the player is playing, the flag is cleared.
            if (!playing && m_DelayedPlay)
            {
                return true;
            }
            else if (playing)
            {
                m_DelayedPlay = false;
            }
            return playing;
        }

        private void Play()
        {
            VideoScreenData videoScreenData = GetVideoData();
            if (videoScreenData == null)
            {
                // With no screen found, the flow still continues, so downstream nodes run even
                // though nothing played.
                Run();
                return;
            }

            if (videoScreenData.VideoScreenType == VideoScreenData.VideoScreenTypes.Asset)
            {
                // A null or malformed GUID string becomes Guid.Empty, which is passed to SetAsset.
                if (!Guid.TryParse(m_VideoSourceData.AssetGuidString, out Guid clipGuid))
                {
                    clipGuid = Guid.Empty;
                }
                videoScreenData.SetAsset(clipGuid);
            }
            else if (videoScreenData.VideoScreenType == VideoScreenData.VideoScreenTypes.Url)
            {
                videoScreenData.ChangeVideoUrl(m_VideoSourceData.VideoUrl);
            }

            // For any other screen type the source is left as it is and only Play is called.
            videoScreenData.Play();
            Run();
        }

        private void Stop()
        {
            VideoScreenData videoScreenData = GetVideoData();
            videoScreenData?.Stop();
        }

        private void ChangeTime()
        {
            VideoScreenData videoScreenData = GetVideoData();
            // When the screen is null, the null-conditional call also skips evaluating its
            // argument, so the time input is not read.
            videoScreenData?.ChangeTime(m_TimeFloatIn.GetFloat());
        }

        VideoScreenData GetVideoData()
        {
            if (m_GameObjectIn == null)
            {
                return null;
            }

            GameObject gameObject = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;

            if (gameObject != null)
            {
                return gameObject.GetComponent<VideoScreenData>();
            }
            else
            {
                return null;
            }
        }

        VideoPlayer GetVideoPlayer()
        {
            GameObject gameObject = ObjectManager.Instance.GetObjectIdentifierData(m_GameObjectIn.GetGameObjectId())?.gameObject;

            if(gameObject == null)
            {
                return null;
            }

            return gameObject.GetComponent<VideoPlayer>();
        }

        public class VideoSourceData
        {
            public string AssetGuidString;
            public string VideoUrl;
        }
    }
}
