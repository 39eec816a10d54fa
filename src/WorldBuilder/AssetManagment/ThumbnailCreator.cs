/*
 * Holds thumbnails as either a Texture2D or a video file path string, converts them to and from
 * bytes, and builds texture thumbnails from skybox textures, materials and large textures.
 * Thumbnail checks in its constructor that the data matches the type and otherwise marks itself
 * Invalid with null data. GetThumbnailAsByteArray and ThumbnailDeserialized form a save and load
 * pair: PNG bytes for textures, UTF-8 bytes for paths. ThumbnailCreator crops with
 * ExtractSectionOfTexture or scales with ResizeTexture, both reading source pixels through
 * GetPixels, so the source texture must be CPU-readable.
 */
using System;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    /// <summary>
    /// Plain holder pairing a texture with a time stamp and page number; the image import methods
    /// return lists of these.
    /// </summary>
    public class TextureFrame
    {
        public Texture2D Texture;
        public int TimeStampMS;
        public int PageNumber;
    }

    public class Thumbnail
    {
        public enum ThumbnailType
        {
            Invalid,
            Texture,
            VideoFilePath,
        };

        /// <summary>
        /// Largest width or height CreateDownSizedThumbnailFromTexture lets a texture keep, e.g.
        /// 1600x800 becomes 400x200.
        /// </summary>
        public const int MAX_TEXTURE_THUMBNAIL_SIZE = 400;

        public object Data = null;
        public ThumbnailType Type = ThumbnailType.Texture;

        /// <summary>
        /// Data must be non-null unless type is Invalid, since GetType is called on it; the check
        /// is exact type equality, so a subclass of Texture2D is also turned Invalid.
        /// </summary>
        public Thumbnail(ThumbnailType type, object data)
        {
            Type = type;
            Data = data;

            if (type == ThumbnailType.VideoFilePath && data.GetType() != typeof(string))
            {
                Debug.LogWarning($"Couldn't construct Thumbnail properly. Data is not a string, as expected from thumbnail type");
                Type = ThumbnailType.Invalid;
                Data = null;
            }
            else if (type == ThumbnailType.Texture && data.GetType() != typeof(Texture2D) )
            {
                Debug.LogWarning($"Couldn't construct Thumbnail properly. Data is not a Texture2D, as expected from thumbnail type");
                Type = ThumbnailType.Invalid;
                Data = null;
            }
        }

        /// <summary>
        /// Empty or Invalid thumbnails give null; ThumbnailDeserialized reverses the other two
        /// cases.
        /// </summary>
        public byte[] GetThumbnailAsByteArray()
        {
            if (Data == null || Type == ThumbnailType.Invalid)
            {
                return null;
            }
            else if (Type == ThumbnailType.VideoFilePath)
            {
                return System.Text.Encoding.UTF8.GetBytes((string)Data);
            }
            else if (Type == ThumbnailType.Texture)
            {
                return ((Texture2D)Data).EncodeToPNG();
            }

            return null;
        }

        /// <summary>
        /// Returns the texture only for Texture type; Invalid or missing data logs a warning and
        /// gives null, and a video path type gives null silently.
        /// </summary>
        public Texture2D GetTextureThumbnail()
        {
            if (Data == null)
            {
                Debug.LogWarning("No Data to load from ");
                return null;
            }

            if (Type == ThumbnailType.Invalid)
            { 
                Debug.LogWarning("Thumbnail Type is marked as invalid");
                return null;
            }

            if (Type == ThumbnailType.Texture)
            {
                Texture2D thumbnailTexture = Data as Texture2D;
                if (thumbnailTexture == null)
                {
                    // A failed cast downgrades the thumbnail itself, so later calls see it as
                    // Invalid.
                    Type = ThumbnailType.Invalid;
                    return null;
                }
                else
                {
                    return thumbnailTexture;
                }
            }

            return null;
        }

        public string GetVideoFilePath()
        {
            if (Type == ThumbnailType.VideoFilePath)
            {
                // The constructor already checked that VideoFilePath data is a string, so the cast
                // holds.
                return (string)Data;
            }
            else
            {
                Debug.LogWarning($"Thumbnail type is not a video file path");
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a thumbnail from GetThumbnailAsByteArray output; a type outside the three
        /// handled values gives null.
        /// </summary>
        public static Thumbnail ThumbnailDeserialized(ThumbnailType type, byte[] thumbnailSerialized)
        {
            if (type == ThumbnailType.Invalid)
            {
                return new Thumbnail(type, null);
            }
            
            else if (type == ThumbnailType.Texture)
            {
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(thumbnailSerialized);
                return new Thumbnail(type, texture);
            }
            else if (type == ThumbnailType.VideoFilePath)
            {
                string path = System.Text.Encoding.UTF8.GetString(thumbnailSerialized);
                return new Thumbnail(type, path);
            }

            return null;
        }
    }

    public static class ThumbnailCreator
    {
        /// <summary>
        /// Picks one face region from the width-to-height ratio, crops it and wraps it as a Texture
        /// thumbnail, or returns null when cropping fails. Rows count up from the bottom edge, as
        /// in GetPixels, and integer division drops remainders.
        /// </summary>
        public static Thumbnail GenerateThumbnailFromSkyboxTexture(Texture2D texture)
        {
            // Calclulate ratio
            float ratioWidthToHeight = (float)texture.width / (float)texture.height;

            int startIndexWidth = 0;
            int endIndexWidth = 0;
            int startIndexHeight = 0;
            int endIndexHeight = 0;

            // Calcualte where to crop texture
            if (ratioWidthToHeight >= 5.99f) // six view texture
            {
                // Fifth of six equal columns over the full height, e.g. 6144x1024 gives columns
                // 4096 to 5119, a 1024x1024 crop.
                startIndexWidth = (texture.width / 6) * 4;
                endIndexWidth = (texture.width / 6) * 5 - 1;
                startIndexHeight = 0;
                endIndexHeight = texture.height - 1;
            }
            else if (1.3233334f <= ratioWidthToHeight && ratioWidthToHeight < 5.99f) // cross texture
            {
                // Second of four columns and middle of three rows, e.g. 4096x3072 gives columns
                // and rows 1024 to 2047.
                startIndexWidth = texture.width / 4;
                endIndexWidth = (texture.width / 4) * 2 - 1;
                startIndexHeight = texture.height / 3;
                endIndexHeight = (texture.height / 3) * 2 - 1;
            }
            else if (0.74f <= ratioWidthToHeight && ratioWidthToHeight < 1.3233334f) // vertical cross texture
            {
                // Middle of three columns and second of four row bands, e.g. 3072x4096 gives
                // columns and rows 1024 to 2047.
                startIndexWidth = texture.width / 3;
                endIndexWidth = (texture.width / 3) * 2 - 1;
                startIndexHeight = texture.height / 4;
                endIndexHeight = (texture.height / 4) * 2 - 1;
            }
            else if (0.15666667f <= ratioWidthToHeight && ratioWidthToHeight < 0.74f) // horizontal lat long texture
            {
                // Full width and the fifth of six row bands, e.g. 1024x2048 gives rows 1364 to
                // 1704.
                startIndexWidth = 0;
                endIndexWidth = texture.width - 1;
                startIndexHeight = (texture.height / 6) * 4;
                endIndexHeight = (texture.height / 6) * 5 - 1;
            }

            // A ratio below 0.15666667 matches no branch, so all indices stay 0 and a single pixel
            // at the origin is cut out.
            Texture2D croppedTexture = ExtractSectionOfTexture(texture,startIndexHeight,endIndexHeight,startIndexWidth,endIndexWidth);
            if (croppedTexture != null)
            {
                return new Thumbnail(Thumbnail.ThumbnailType.Texture, croppedTexture);
            }

            Debug.LogWarning("Couldn't create thumbnail from sky box texture");
            return null;

        }


        /// <summary>
        /// Fills a 400x400 texture with one color taken from the material; a null material or one
        /// lacking both property sets gives null.
        /// </summary>
        public static Thumbnail CreateSingleColorThumbnailFromMaterial(Material material)
        {
            if (material == null)
            {
                return null;
            }

            Texture2D texture = new Texture2D(400, 400);

            Color[] fillColorArray = new Color[texture.width * texture.height];

            // Checked before _Color, so a material with _Tint, _Exposure and _Color uses the tint.
            if (material.HasProperty("_Tint") && material.HasProperty("_Exposure"))
            {
                Color color = material.GetColor("_Tint");
                float exposure = material.GetFloat("_Exposure");

                for (int i = 0; i < fillColorArray.Length; i++)
                {
                    // Exposure scales the color channels but not alpha, e.g. tint (0.5, 0.5, 0.5,
                    // 1) at exposure 1.3 gives (0.65, 0.65, 0.65, 1); channels above 1 are clamped
                    // by the texture's 8-bit format.
                    fillColorArray[i] = new Color(color.r * exposure, color.g * exposure, color.b * exposure, color.a);
                }
            }
            else if (material.HasProperty("_Color"))
            {
                Color color = material.color;
                for (int i = 0; i < fillColorArray.Length; i++)
                {
                    fillColorArray[i] = color;
                }
            }
            else
            {
                return null;
            }

            texture.SetPixels(fillColorArray);
            // Apply uploads the pixels to the GPU; without it the texture would render without
            // them.
            texture.Apply();

            return new Thumbnail(Thumbnail.ThumbnailType.Texture, texture);
        }

        /// <summary>
        /// Unlike the other builders, a null texture gives an Invalid thumbnail rather than null.
        /// </summary>
        public static Thumbnail CreateDownSizedThumbnailFromTexture(Texture2D texture)
        {
            if (texture == null)
            {
                return new Thumbnail(Thumbnail.ThumbnailType.Invalid ,null);
            }


            // When the texture already fits, ResizeTexture hands back the same object, so the
            // thumbnail then shares the caller's texture rather than a copy.
            Texture2D textureDownSized = ResizeTexture(texture, Thumbnail.MAX_TEXTURE_THUMBNAIL_SIZE);
            
            if (textureDownSized == null)
            {
                return new Thumbnail(Thumbnail.ThumbnailType.Invalid, null);
            }
            else
            {
                return new Thumbnail(Thumbnail.ThumbnailType.Texture, textureDownSized);
            }
        }

        /// <summary>
        /// Copies the inclusive rectangle of rows and columns into a new texture of the same format
        /// without mipmaps; out-of-range or reversed bounds log an error and give null. E.g. rows 0
        /// to 1023 and columns 4096 to 5119 give a 1024x1024 texture.
        /// </summary>
        private static Texture2D ExtractSectionOfTexture(Texture2D sourceTexture, int startRowIndex, int endRowIndex, int startColumnIndex, int endColumnIndex)
        {
            if (startRowIndex < 0 || endRowIndex >= sourceTexture.height || startColumnIndex < 0 || endColumnIndex >= sourceTexture.width)
            {
                Debug.LogError("Indices are out of bounds");
                return null;
            }
            if (startRowIndex > endRowIndex || startColumnIndex > endColumnIndex)
            {
                Debug.LogError("Start indices must be less than or equal to end indices");
                return null;
            }

            int newWidth = endColumnIndex - startColumnIndex + 1;
            int newHeight = endRowIndex - startRowIndex + 1;

            Texture2D extractedSection = new Texture2D(newWidth, newHeight, sourceTexture.format, false);

            // GetPixels takes the column (x) before the row (y), hence the argument order.
            Color[] pixels = sourceTexture.GetPixels(startColumnIndex, startRowIndex, newWidth, newHeight);

            extractedSection.SetPixels(pixels);
            extractedSection.Apply();

            return extractedSection;
        }

        /// <summary>
        /// Resize a texture down to smaller dimensions while keeping aspect ratio
        /// Bilinear filtering will be applied
        /// </summary>
        /// <param name="originalTexture"></param> Original texture to adjust size of
        /// <param name="maxDimension"></param> Biggest allowed value for width or height in the new texture
        public static Texture2D ResizeTexture(Texture2D originalTexture, int maxDimension)
        {
            // Determine the current dimensions of original texture
            int originalWidth = originalTexture.width;
            int originalHeight = originalTexture.height;

            // Determine new size
            float scale = 1.0f;
            // Scale comes from the longer side; square textures use the height branch, which gives
            // the same value. E.g. 1600x900 with max 400 gives scale 0.25.
            if (originalWidth > originalHeight)
            {
                if (originalWidth > maxDimension)
                {
                    scale = (float)maxDimension / originalWidth;
                }
            }
            else
            {
                if (originalHeight > maxDimension)
                {
                    scale = (float)maxDimension / originalHeight;
                }
            }

            // Exactly 1 when neither side exceeds the maximum; no copy is made, so callers may
            // receive their own texture back.
            if (scale == 1f)
            {
                return originalTexture;
            }

            // Rounding keeps the aspect close, e.g. 1600x900 at 0.25 gives 400x225, and 1000x333
            // at 0.4 gives 400x133.
            int newWidth = Mathf.RoundToInt(originalWidth * scale);
            int newHeight = Mathf.RoundToInt(originalHeight * scale);


            // Do Resize
            Texture2D resizedTexture = new Texture2D(newWidth, newHeight, originalTexture.format, false);
            // These settings only affect later sampling of the result; the resize samples the
            // source through GetPixelBilinear.
            resizedTexture.filterMode = FilterMode.Bilinear;
            resizedTexture.wrapMode = TextureWrapMode.Clamp;

            originalTexture.GetPixels();
            // Used only as a correctly sized array of newWidth*newHeight; every element is
            // overwritten below.
            Color[] resizedTexturePixels = resizedTexture.GetPixels(0);

            // Source pixels per destination pixel, the same on both axes because aspect is kept;
            // scale 0.25 gives a step of 4.
            float incX = (1.0f / scale);
            float incY = (1.0f / scale);

            for (int y = 0; y < newHeight; y++)
            {
                for (int x = 0; x < newWidth; x++)
                {
                    float sourceX = x * incX;
                    float sourceY = y * incY;
                    // Source coordinates are normalised to 0..1 for bilinear sampling, e.g. x=100
                    // with step 4 on a 1600-wide source samples u=0.25; the row-major index
                    // matches the order SetPixels expects.
                    resizedTexturePixels[y * newWidth + x] = originalTexture.GetPixelBilinear(sourceX /(float)originalWidth, sourceY /(float)originalHeight);
                }
            }

            // Apply changes
            resizedTexture.SetPixels(resizedTexturePixels);
            // Uploads the sampled pixels so the resized texture can be displayed.
            resizedTexture.Apply();

            return resizedTexture;
        }
    }
}
