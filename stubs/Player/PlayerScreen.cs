// Stand-in for the renderer of the Unity player: what the user would see, printed one plain line per thing and read off
// the engine's objects: the sky and the sun, then each location object with what its renderers, lights, audio and video
// sources, texts and XR controls hold.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.XR.Content.Interaction;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Core.Components;
using Object = UnityEngine.Object;

namespace Player
{
    public static class PlayerScreen
    {
        private const string NUMBER = "0.##";

        public static void Print()
        {
            var sky = RenderSettings.skybox;
            Console.WriteLine(sky == null ? "Sky: none" : $"Sky: {sky.shader.name} {Size(sky.GetTexture("_Tex") ?? sky.mainTexture)}");
            var sun = Object.FindAnyObjectByType<SunComponent>()?.GetComponent<Light>();
            if (sun != null)
                Console.WriteLine($"Sun: intensity {Number(sun.intensity)}, colour {Colour(sun.color)}, rotation {Vector(sun.transform.eulerAngles)}");
            foreach (var located in ObjectManager.Instance?.Objects ?? new List<ObjectIdentifierData>())
                Console.WriteLine(Describe(located));
        }

        private static string Describe(ObjectIdentifierData located)
        {
            // An object is hidden when it or a parent is inactive or when its VisibilityData says
            // so; without VisibilityData it counts as shown.
            bool shown = located.gameObject.activeInHierarchy && (located.GetComponent<VisibilityData>()?.IsVisible ?? true);
            var facts = new List<string>();
            // Only the first matching case runs, so video and text screens are caught before the
            // general ScreenData case, and the mesh case applies only to objects with no
            // ScreenData.
            switch (located.GetComponent<ScreenData>())
            {
                case VideoScreenData _:
                    var video = located.GetComponent<VideoPlayer>();
                    facts.Add($"video {(video.source == VideoSource.Url ? video.url : video.clip?.name)} {(video.isPlaying ? "playing" : "stopped")}");
                    break;
                case TextObjectData _:
                    facts.Add($"text \"{located.GetComponentInChildren<TMP_Text>()?.text}\"");
                    break;
                case ScreenData screen:
                    facts.Add($"image {Size(located.GetComponent<MeshRenderer>()?.sharedMaterial?.mainTexture)}");
                    if (screen is ImageCollectionScreenData collection)
                        facts.Add(Page(collection));
                    break;
                case null when located.GetComponent<VisualObjectData>() != null:
                    var meshes = OwnParts<MeshFilter>(located).Where(filter => filter.sharedMesh != null).ToList();
                    if (meshes.Count > 0)
                        facts.Add($"mesh {meshes.Sum(filter => filter.sharedMesh.vertexCount)} vertices");
                    var material = OwnParts<Renderer>(located).FirstOrDefault(renderer => renderer.sharedMaterial != null)?.sharedMaterial;
                    if (material != null)
                        facts.Add($"colour {Colour(material.color)}");
                    break;
            }
            var audio = located.GetComponent<AudioData>() != null ? located.GetComponent<AudioSource>() : null;
            if (audio != null)
                facts.Add(audio.clip == null ? "audio none" : $"audio {Number(audio.clip.length)} s {(audio.isPlaying ? "playing" : "stopped")}");
            var light = located.GetComponent<LightData>() != null ? located.GetComponentInChildren<Light>() : null;
            if (light != null)
                facts.Add($"light intensity {Number(light.intensity)}");
            var bottom = located.GetComponent<ButtonData>() != null
                ? located.GetComponentsInChildren<SpriteRenderer>(true).FirstOrDefault(renderer => renderer.name == "BottomRenderer") : null;
            if (bottom?.sprite != null)
                facts.Add($"button colour {Colour(bottom.sprite.texture.GetPixel(0, 0) * bottom.color)}");
            var slider = located.GetComponent<XRSlider>();
            if (slider != null)
                facts.Add($"slider {Number(slider.value)}");
            var knob = located.GetComponent<XRKnob>();
            if (knob != null)
                facts.Add($"knob {Number(knob.value)}");
            return $"{located.Name} at {Vector(located.transform.position)} {(shown ? "shown" : "hidden")}" + (facts.Count > 0 ? ": " + string.Join(", ", facts) : "");
        }

        /// <summary>The components of the object and of its parts that are no location objects of their own.</summary>
        private static IEnumerable<T> OwnParts<T>(ObjectIdentifierData located) where T : Component
        {
            // A part is kept only when the nearest location object above it is this one, so the
            // meshes of a nested location object are counted on its own line and not twice.
            return located.GetComponentsInChildren<T>(true).Where(part => part.GetComponentInParent<ObjectIdentifierData>(true) == located);
        }

        private static string Page(ImageCollectionScreenData collection)
        {
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            int index = (int)typeof(ImageCollectionScreenData).GetField("m_Index", flags).GetValue(collection);
            var frames = (List<TextureFrame>)typeof(ImageCollectionScreenData).GetField("m_TextureFrames", flags).GetValue(collection);
            // m_Index counts from zero, so an index of 1 with three frames prints "page 2 of 3".
            return $"page {index + 1} of {frames?.Count ?? 0}";
        }

        private static string Size(Texture texture) => texture == null ? "none" : $"{texture.width}x{texture.height}";

        private static string Number(float value) => value.ToString(NUMBER, CultureInfo.InvariantCulture);

        private static string Vector(Vector3 value) => value.ToString(NUMBER, CultureInfo.InvariantCulture);

        private static string Colour(Color value) => value.ToString(NUMBER, CultureInfo.InvariantCulture);
    }
}
