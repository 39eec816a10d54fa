// Stand-in for the Superla RadianceHDR package (engine-side): decodes a Radiance .hdr file into a float Texture2D.
// Not the package's code; only what World Builder calls. Decoding is done for real through StbImageSharp.
using System;
using StbImageSharp;
using UnityEngine;

namespace Superla.RadianceHDR
{
    public class RadianceHDRTexture
    {
        public Texture2D texture { get; private set; }

        public RadianceHDRTexture(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("No HDR data", nameof(data));
            }
            ImageResultFloat image = ImageResultFloat.FromMemory(data, ColorComponents.RedGreenBlue);
            texture = new Texture2D(1, 1, TextureFormat.RGBAFloat, false);
            texture.LoadFloatRgbTopDown(image.Data, image.Width, image.Height, 3);
        }
    }
}
