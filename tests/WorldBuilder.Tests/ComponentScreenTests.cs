/*
 * Builds small saved locations with visibility, light, audio, video, image, image-collection and
 * text components, restores them, and checks the restored Unity components and how they react when
 * the location's signals change. Each test follows the same order: create a SavedLocation in the
 * temp folder, add assets and signals, place objects and set up their data components, wire
 * connectors to signal ids, then call Restore and look objects up by name. Signal changes go
 * through SavedLocation.Restored(signal).ChangeValue, and FrameLoop.Step or Run advances time
 * where playback or auto play depends on frames. Several tests also place an object with no asset
 * chosen, so that restoring and signalling it runs through the same paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Components;
using WorldBuilder.Signals;
using Xunit;

namespace WorldBuilder.Tests
{
    /// <summary>Visibility, light, audio, video, image and text components restored from a saved location and driven by its signals.</summary>
    public class ComponentScreenTests : EngineTest
    {
        [Fact]
        public void VisibilityAndLightFollowTheirSignals()
        {
            var location = new SavedLocation(m_TempFolder);
            var shown = location.AddSignal(new BoolSignal("Lamp shown", true));
            var range = location.AddSignal(new IntSignal("Lamp range", true));
            var intensity = location.AddSignal(new FloatSignal("Lamp intensity", true));
            var lampObject = location.Place("Lamp");
            var light = lampObject.AddComponent<LightData>();
            light.ChangeColor(Color.red);
            light.ChangeRange(4f);
            light.ChangeLightType(LightType.Spot);
            light.ChangeOuterSpotAngle(40f);
            light.ChangeIsShadowEnabled(false);
            // Connectors store signal ids, so the range and intensity bindings are saved with the
            // light and are what the restored light listens to.
            light.RangeSignalConnector.AddIncoming(range.Id);
            light.IntensitySignalConnector.AddIncoming(intensity.Id);
            var visibility = lampObject.AddComponent<VisibilityData>();
            visibility.IsVisibleSignalConnector.AddIncoming(shown.Id);
            var hidden = location.Place("Hidden");
            // No connector here, so only the saved visibility decides activeSelf after restore.
            hidden.AddComponent<VisibilityData>().ChangeVisibility(false);

            var restored = location.Restore();

            Assert.False(restored["Hidden"].activeSelf);
            var lamp = restored["Lamp"];
            Assert.True(lamp.activeSelf);
            var unityLight = lamp.GetComponentInChildren<Light>();
            // ChangeOuterSpotAngle shows up as Light.spotAngle and ChangeIsShadowEnabled(false) as
            // LightShadows.None; intensity reads 1 before its signal has been changed.
            Assert.Equal(new object[] { Color.red, 4f, LightType.Spot, 40f, LightShadows.None, 1f },
                new object[] { unityLight.color, unityLight.range, unityLight.type, unityLight.spotAngle, unityLight.shadows, unityLight.intensity });
            // The int signal value 7 reaches the light as the float range 7f.
            SavedLocation.Restored(range).ChangeValue(7);
            SavedLocation.Restored(intensity).ChangeValue(0.25f);
            Assert.Equal(new[] { 7f, 0.25f }, new[] { unityLight.range, unityLight.intensity });
            // Turning the bool signal off deactivates the GameObject and also updates
            // VisibilityData.IsVisible; turning it back on reactivates it.
            SavedLocation.Restored(shown).ChangeValue(false);
            Assert.False(lamp.activeSelf);
            Assert.False(lamp.GetComponent<VisibilityData>().IsVisible);
            SavedLocation.Restored(shown).ChangeValue(true);
            Assert.True(lamp.activeSelf);
        }

        [Fact]
        public void AudioPlaysStopsAndReportsOnItsSignals()
        {
            var location = new SavedLocation(m_TempFolder);
            // The later frame runs depend on the 0.5 s length: 0.3 s in, the clip still plays, and
            // 0.6 s in, it has ended.
            var beep = location.AddAsset(AssetTypes.Audio, TestFiles.Wav(m_TempFolder, "beep.wav", 4000, 8000)); // 0.5 s
            var play = location.AddSignal(new BoolSignal("Play", true));
            var stop = location.AddSignal(new BoolSignal("Stop", true));
            var volume = location.AddSignal(new FloatSignal("Volume", true));
            var isPlaying = location.AddSignal(new BoolSignal("Is playing", true));
            var audio = location.Place("Speaker").AddComponent<AudioData>();
            audio.SetAsset(beep);
            audio.ChangeVolume(0.5f);
            // Turning off 3D audio shows up as AudioSource.spatialBlend 0 after restore.
            audio.ChangeIs3DAudio(false);
            audio.PlaySignalConnector.AddIncoming(play.Id);
            audio.StopSignalConnector.AddIncoming(stop.Id);
            audio.VolumeSignalConnector.AddIncoming(volume.Id);
            audio.IsPlayingSignalConnector.AddOutgoing(isPlaying.Id);
            // This object has no clip but shares the volume signal, so a volume change must still
            // reach its AudioSource.
            var silent = location.Place("Silent").AddComponent<AudioData>(); // no clip chosen yet
            silent.VolumeSignalConnector.AddIncoming(volume.Id);

            var restored = location.Restore();

            var source = restored["Speaker"].GetComponent<AudioSource>();
            Assert.Equal(new[] { 0.5f, 0.5f, 0f }, new[] { source.clip.length, source.volume, source.spatialBlend });
            Assert.False(source.isPlaying);
            var reported = new List<bool>();
            // Subscribed after Restore, so the list holds only changes caused by the steps below.
            SavedLocation.Restored(isPlaying).OnValueChanged += (_, value) => reported.Add(value);
            int stops = 0;
            restored["Speaker"].GetComponent<AudioData>().RegisterOnStoppedCallback(() => stops++);

            // Volume is applied as soon as the signal changes, with no frame step.
            SavedLocation.Restored(volume).ChangeValue(0.2f);
            Assert.Equal(new[] { 0.2f, 0.2f }, new[] { source.volume, restored["Silent"].GetComponent<AudioSource>().volume });
            SavedLocation.Restored(play).ChangeValue(true);
            // Play only shows in isPlaying after a frame step.
            FrameLoop.Step();
            Assert.True(source.isPlaying);
            // Stopping through the signal fires the stopped callback once.
            SavedLocation.Restored(stop).ChangeValue(true);
            FrameLoop.Step();
            Assert.False(source.isPlaying);
            Assert.Equal(1, stops);
            SavedLocation.Restored(play).ChangeValue(true);
            FrameLoop.Run(0.3f);
            Assert.True(source.isPlaying);
            // At 0.6 s in total the 0.5 s clip has ended on its own, which fires the stopped
            // callback a second time.
            FrameLoop.Run(0.3f); // past the clip's end
            Assert.False(source.isPlaying);
            Assert.Equal(2, stops);
            // The outgoing signal reports each start and end in order: play, stop signal, play,
            // clip end.
            Assert.Equal(new[] { true, false, true, false }, reported);
        }

        [Fact]
        public void VideoScreenPlaysItsAssetAndTakesAUrlOnSignals()
        {
            var location = new SavedLocation(m_TempFolder);
            string clipFile = Path.Combine(m_TempFolder, "clip.mp4");
            // The file's bytes are never checked; the assertions look only at the player's url and
            // at its playing state and time.
            File.WriteAllBytes(clipFile, new byte[] { 1, 2, 3 });
            var clip = location.AddAsset(AssetTypes.Video, clipFile);
            var play = location.AddSignal(new BoolSignal("Play", true));
            var pause = location.AddSignal(new BoolSignal("Pause", true));
            var stop = location.AddSignal(new BoolSignal("Stop", true));
            var isPlaying = location.AddSignal(new BoolSignal("Is playing", true));
            var url = location.AddSignal(new StringSignal("Url", true));
            var playStop = location.AddSignal(new BoolSignal("Play/stop", true));
            var film = location.Place("Film").AddComponent<VideoScreenData>();
            // With an asset source, the restored player's url is a path to an existing file named
            // clip.mp4, which need not be the path given here.
            film.ChangeVideoSource(VideoScreenData.VideoScreenTypes.Asset);
            film.SetAsset(clip);
            // The asserted height 1.8 equals 3.2 × 9 / 16.
            film.ChangeWidth(3.2f);
            film.ChangeHasShadow(false);
            film.PlaySignalConnector.AddIncoming(play.Id);
            film.PauseSignalConnector.AddIncoming(pause.Id);
            film.StopSignalConnector.AddIncoming(stop.Id);
            film.IsPlayingSignalConnector.AddOutgoing(isPlaying.Id);
            // This screen gets no asset; its url comes only from the string signal.
            var web = location.Place("Web").AddComponent<VideoScreenData>();
            web.SetUrlSignalConnector.AddIncoming(url.Id);
            web.PlayStopSignalConnector.AddIncoming(playStop.Id);

            var restored = location.Restore();

            var screen = restored["Film"].GetComponent<VideoScreenData>();
            var player = restored["Film"].GetComponent<VideoPlayer>();
            Assert.Equal("clip.mp4", Path.GetFileName(player.url));
            Assert.True(File.Exists(player.url));
            Assert.Equal(1.8f, screen.Height, 4);
            Assert.Equal(ShadowCastingMode.Off, restored["Film"].GetComponent<MeshRenderer>().shadowCastingMode);
            var reported = new List<bool>();
            SavedLocation.Restored(isPlaying).OnValueChanged += (_, value) => reported.Add(value);

            SavedLocation.Restored(play).ChangeValue(true);
            // After 1 s of frames the player is playing; pausing leaves its time between 0.9 and
            // 1.1, and stop resets time to 0 with no frame step.
            FrameLoop.Run(1f);
            Assert.True(player.isPlaying);
            SavedLocation.Restored(pause).ChangeValue(true);
            FrameLoop.Step();
            Assert.False(player.isPlaying);
            Assert.InRange(player.time, 0.9, 1.1);
            SavedLocation.Restored(stop).ChangeValue(true);
            Assert.Equal(0.0, player.time);
            SavedLocation.Restored(play).ChangeValue(true);
            // Runs VideoPlayer.StandInLength plus 0.5 s of frames so that playback passes the end
            // of the clip.
            FrameLoop.Run((float)VideoPlayer.StandInLength + 0.5f); // to the clip's end
            Assert.False(player.isPlaying);
            Assert.Equal(new[] { true, false, true, false }, reported);

            var webPlayer = restored["Web"].GetComponent<VideoPlayer>();
            // The url signal sets the player's url at once.
            SavedLocation.Restored(url).ChangeValue("https://example.org/talk.mp4");
            Assert.Equal("https://example.org/talk.mp4", webPlayer.url);
            SavedLocation.Restored(playStop).ChangeValue(true);
            FrameLoop.Step();
            Assert.True(webPlayer.isPlaying);
            // Play/stop true needs a frame step to show as playing, while false stops at once.
            SavedLocation.Restored(playStop).ChangeValue(false);
            Assert.False(webPlayer.isPlaying);
            // Any log written while the path without a scheme is handled goes into LogCapture, and
            // the player keeps its previous url.
            using (new LogCapture())
                SavedLocation.Restored(url).ChangeValue("videos/talk.mp4"); // no URL: the screen keeps its video
            Assert.Equal("https://example.org/talk.mp4", webPlayer.url);
        }

        [Fact]
        public void ImageScreenShowsItsImageAndImageCollectionStepsOnSignals()
        {
            var location = new SavedLocation(m_TempFolder);
            // A 4×2 picture; the screen's asserted size of 1.6 × 0.8 keeps the same 2:1 ratio.
            var picture = location.AddAsset(AssetTypes.Image, TestFiles.Png(m_TempFolder, "picture.png", 4, 2, Color.red));
            var frames = location.AddAsset(AssetTypes.ImageSequence, TestFiles.Png(m_TempFolder, "a.png", 2, 2, Color.white),
                TestFiles.Png(m_TempFolder, "b.png", 2, 2, Color.black), TestFiles.Png(m_TempFolder, "c.png", 2, 2, Color.gray));
            var next = location.AddSignal(new BoolSignal("Next", true));
            var previous = location.AddSignal(new BoolSignal("Previous", true));
            var autoPlay = location.AddSignal(new BoolSignal("Auto play", true));
            var image = location.Place("Picture").AddComponent<ImageScreenData>();
            image.SetImage(picture);
            image.ChangeHasShadow(false);
            var slides = location.Place("Slides").AddComponent<ImageCollectionScreenData>();
            slides.SetAsset(frames);
            // With auto play off, next and previous stop at the ends of the sequence instead of
            // wrapping.
            slides.SetAutoPlay(false);
            slides.ChangeDisplayInterval(0.5f);
            slides.NextImageSignalConnector.AddIncoming(next.Id);
            slides.PreviousImageSignalConnector.AddIncoming(previous.Id);
            slides.AutoPlaySignalConnector.AddIncoming(autoPlay.Id);
            // The image-less screen shares the next signal, so each next below also reaches a
            // screen with no images.
            location.Place("Empty").AddComponent<ImageCollectionScreenData>().NextImageSignalConnector.AddIncoming(next.Id); // no images chosen yet

            var restored = location.Restore();
            // One frame step after restore comes before any texture is checked.
            FrameLoop.Step();

            var pictureRenderer = restored["Picture"].GetComponent<MeshRenderer>();
            Assert.Equal(new[] { 4, 2 }, new[] { pictureRenderer.material.mainTexture.width, pictureRenderer.material.mainTexture.height });
            Assert.Equal(ShadowCastingMode.Off, pictureRenderer.shadowCastingMode);
            var screen = restored["Picture"].GetComponent<ImageScreenData>();
            Assert.Equal(new[] { 1.6f, 0.8f }, new[] { screen.Width, screen.Height });
            var slidesRenderer = restored["Slides"].GetComponent<MeshRenderer>();
            // The shown texture's name is the frame's file name.
            string Shown() => slidesRenderer.material.mainTexture.name;
            Assert.Equal("a.png", Shown());
            var shown = new List<string>();
            foreach (var signal in new[] { next, next, next, previous })
            {
                SavedLocation.Restored(signal).ChangeValue(true);
                shown.Add(Shown());
            }
            // Next from c stays on c, and previous then goes back to b.
            Assert.Equal(new[] { "b.png", "c.png", "c.png", "b.png" }, shown); // no wrap without auto play
            SavedLocation.Restored(autoPlay).ChangeValue(true);
            // With a 0.5 s interval, 0.6 s of auto play moves b to c, and another 0.5 s wraps c
            // back to a.
            FrameLoop.Run(0.6f);
            Assert.Equal("c.png", Shown());
            FrameLoop.Run(0.5f);
            Assert.Equal("a.png", Shown()); // looping while playing
            SavedLocation.Restored(autoPlay).ChangeValue(false);
            // Once auto play is off, 1.2 s of frames leave the picture unchanged.
            FrameLoop.Run(1.2f);
            Assert.Equal("a.png", Shown());
        }

        [Fact]
        public void TextObjectShowsItsAssetTextAndAStringSignal()
        {
            var location = new SavedLocation(m_TempFolder);
            string textFile = Path.Combine(m_TempFolder, "greetings.txt");
            // Each line is key;text, so the asset maps hello to Hello world and bye to Goodbye.
            File.WriteAllText(textFile, "hello;Hello world\nbye;Goodbye");
            var greetings = location.AddAsset(AssetTypes.Text, textFile);
            var caption = location.AddSignal(new StringSignal("Caption", true));
            var sign = location.Place("Sign").AddComponent<TextObjectData>();
            sign.SetAsset(greetings);
            sign.SetUseAsset(true);
            // Selects the entry by its key, so the sign shows Goodbye.
            sign.SetAssetText("bye");
            sign.ChangeTextColor(Color.yellow);
            sign.ChangeFontSize(2f);
            sign.ChangeTextFontStyleBold(true);
            sign.ChangeAligmentHorizontal(HorizontalAlignmentOptions.Center);
            sign.SetTextSignalConnector.AddIncoming(caption.Id);
            var label = location.Place("Label").AddComponent<TextObjectData>();
            label.SetText("Welcome");
            // With UseAsset on but no text asset chosen, the label shows its own text, Welcome.
            label.SetUseAsset(true); // no text asset chosen yet
            label.SetTextSignalConnector.AddIncoming(caption.Id);

            var restored = location.Restore();

            var signText = restored["Sign"].GetComponentInChildren<TextMeshPro>();
            var labelText = restored["Label"].GetComponentInChildren<TextMeshPro>();
            Assert.Equal("Goodbye", signText.text);
            Assert.Equal("Hello world", restored["Sign"].GetComponent<TextObjectData>().TextData.GetText("hello"));
            Assert.Equal(new object[] { Color.yellow, 2f, FontStyles.Bold, HorizontalAlignmentOptions.Center },
                new object[] { signText.color, signText.fontSize, signText.fontStyle, signText.horizontalAlignment });
            Assert.Equal("Welcome", labelText.text);
            // The string signal replaces both the asset text and the plain text, and also updates
            // TextObjectData.Text.
            SavedLocation.Restored(caption).ChangeValue("Door open");
            Assert.Equal(new[] { "Door open", "Door open" }, new[] { signText.text, labelText.text });
            Assert.Equal("Door open", restored["Sign"].GetComponent<TextObjectData>().Text);
        }
    }
}
