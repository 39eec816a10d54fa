using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace WorldBuilder.Tests
{
    /// <summary>Small asset files made for the tests.</summary>
    public static class TestFiles
    {
        public static string Png(string folder, string name, int width, int height, Color color)
        {
            var texture = new Texture2D(width, height);
            var pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = color;
            texture.SetPixels(pixels);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, texture.EncodeToPNG());
            return path;
        }

        /// <summary>A binary glTF of one triangle.</summary>
        public static string Glb(string folder, string name)
        {
            var binary = new List<byte>();
            foreach (float value in new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 })
                binary.AddRange(System.BitConverter.GetBytes(value));
            foreach (ushort index in new ushort[] { 0, 1, 2, 0 })
                binary.AddRange(System.BitConverter.GetBytes(index));
            string json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"mesh\":0,\"name\":\"Triangle\"}]," +
                "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0},\"indices\":1}]}],\"buffers\":[{\"byteLength\":44}]," +
                "\"bufferViews\":[{\"buffer\":0,\"byteOffset\":0,\"byteLength\":36},{\"buffer\":0,\"byteOffset\":36,\"byteLength\":6}]," +
                "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}," +
                "{\"bufferView\":1,\"componentType\":5123,\"count\":3,\"type\":\"SCALAR\"}]}";
            var jsonBytes = new List<byte>(Encoding.ASCII.GetBytes(json));
            while (jsonBytes.Count % 4 != 0)
                jsonBytes.Add((byte)' ');
            var glb = new List<byte>();
            glb.AddRange(System.BitConverter.GetBytes(0x46546C67));
            glb.AddRange(System.BitConverter.GetBytes(2));
            glb.AddRange(System.BitConverter.GetBytes(12 + 8 + jsonBytes.Count + 8 + binary.Count));
            glb.AddRange(System.BitConverter.GetBytes(jsonBytes.Count));
            glb.AddRange(System.BitConverter.GetBytes(0x4E4F534A));
            glb.AddRange(jsonBytes);
            glb.AddRange(System.BitConverter.GetBytes(binary.Count));
            glb.AddRange(System.BitConverter.GetBytes(0x004E4942));
            glb.AddRange(binary);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, glb.ToArray());
            return path;
        }
    }
}
