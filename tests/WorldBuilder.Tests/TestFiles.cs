/*
 * Makes small files of several formats in a given folder for the tests and returns each file's
 * path. The PNG and JPG images come from a Texture2D filled with one colour and encoded by Unity.
 * The glTF, HDR, WAV, PDF and PowerPoint files are assembled by hand, byte by byte or as text,
 * following the layouts of those formats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace WorldBuilder.Tests
{
    /// <summary>Small asset files made for the tests.</summary>
    public static class TestFiles
    {
        public static string Png(string folder, string name, int width, int height, Color color)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, Texture(width, height, color).EncodeToPNG());
            return path;
        }

        /// <summary>A binary glTF of one triangle.</summary>
        public static string Glb(string folder, string name)
        {
            // The binary chunk holds three vertex positions as nine floats (36 bytes), then the
            // indices 0, 1, 2 as ushorts (6 bytes), plus a fourth index as padding. That makes 44
            // bytes, which matches the buffer's byteLength and keeps the chunk a multiple of 4.
            var binary = new List<byte>();
            foreach (float value in new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 })
                binary.AddRange(System.BitConverter.GetBytes(value));
            foreach (ushort index in new ushort[] { 0, 1, 2, 0 })
                binary.AddRange(System.BitConverter.GetBytes(index));
            // The JSON refers into the binary chunk: buffer view 0 is the 36 bytes of positions,
            // and view 1 is the 6 bytes of three indices.
            string json = "{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[0]}],\"nodes\":[{\"mesh\":0,\"name\":\"Triangle\"}]," +
                "\"meshes\":[{\"primitives\":[{\"attributes\":{\"POSITION\":0},\"indices\":1}]}],\"buffers\":[{\"byteLength\":44}]," +
                "\"bufferViews\":[{\"buffer\":0,\"byteOffset\":0,\"byteLength\":36},{\"buffer\":0,\"byteOffset\":36,\"byteLength\":6}]," +
                "\"accessors\":[{\"bufferView\":0,\"componentType\":5126,\"count\":3,\"type\":\"VEC3\",\"min\":[0,0,0],\"max\":[1,1,0]}," +
                "{\"bufferView\":1,\"componentType\":5123,\"count\":3,\"type\":\"SCALAR\"}]}";
            var jsonBytes = new List<byte>(Encoding.ASCII.GetBytes(json));
            // glTF chunks are 4-byte aligned, so the JSON is padded with spaces.
            while (jsonBytes.Count % 4 != 0)
                jsonBytes.Add((byte)' ');
            var glb = new List<byte>();
            // The header is a magic number, version 2, and the total length. That length is 12
            // header bytes, plus an 8-byte header per chunk, plus both chunk bodies; with the JSON
            // padded to N bytes it is N + 72.
            glb.AddRange(System.BitConverter.GetBytes(0x46546C67));
            glb.AddRange(System.BitConverter.GetBytes(2));
            glb.AddRange(System.BitConverter.GetBytes(12 + 8 + jsonBytes.Count + 8 + binary.Count));
            // Each chunk is its length, then its type number, then its bytes.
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

        public static string Jpg(string folder, string name, int width, int height, Color color)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, Texture(width, height, color).EncodeToJPG());
            return path;
        }

        public static Texture2D Texture(int width, int height, Color color)
        {
            // Fills all width times height pixels with the one colour through SetPixels.
            var texture = new Texture2D(width, height);
            var pixels = new Color[width * height];
            Array.Fill(pixels, color);
            texture.SetPixels(pixels);
            return texture;
        }

        /// <summary>A Radiance .hdr image of one colour (flat RGBE pixels).</summary>
        public static string Hdr(string folder, string name, int width, int height, Color color)
        {
            // RGBE format: the largest channel picks a shared exponent, so that channel maps into
            // 128..255 of the 8-bit mantissa. Example: colour (0.5, 0.25, 0) has max 0.5, and
            // floor(log2 0.5) + 1 = 0, so the scale is 256. The pixel bytes are 128, 64, 0 and
            // exponent byte 128.
            float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            int exponent = max > 0f ? (int)Math.Floor(Math.Log(max, 2)) + 1 : -128;
            float scale = 256f / (float)Math.Pow(2, exponent);
            // The Radiance header, a blank line, then the resolution line: height rows from the
            // top, each of width pixels.
            var data = new List<byte>(Encoding.ASCII.GetBytes($"#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y {height} +X {width}\n"));
            // The pixels are flat and uncompressed, four bytes each, with the exponent stored
            // offset by 128.
            for (int i = 0; i < width * height; i++)
                data.AddRange(new[] { (byte)(color.r * scale), (byte)(color.g * scale), (byte)(color.b * scale), (byte)(exponent + 128) });
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data.ToArray());
            return path;
        }

        /// <summary>A 16-bit mono PCM .wav of a short tone.</summary>
        public static string Wav(string folder, string name, int sampleCount = 800, int sampleRate = 8000)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the writer is disposed and flushed.
            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is the 36 bytes from WAVE through the data chunk header, plus 2
                // bytes per 16-bit sample.
                writer.Write(36 + sampleCount * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                // The fmt chunk holds 16 bytes: PCM format 1, one channel, the sample rate, a byte
                // rate of 2 bytes per sample, block align 2 and 16 bits per sample.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(sampleCount * 2);
                for (int i = 0; i < sampleCount; i++)
                    writer.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / sampleRate)));
            }
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        /// <summary>A PDF with one page of 200 x 100 points per colour, each page filled with its colour.</summary>
        public static string Pdf(string folder, string name, params Color[] pageColors)
        {
            // Object 1 is the catalog and object 2 the page tree, a placeholder filled in once all
            // the page references are known.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
            var kids = new StringBuilder();
            foreach (var color in pageColors)
            {
                // Each colour adds a page and its content stream. Object numbers are list
                // positions plus one, so with one colour the page is object 3 and its content is
                // object 4.
                int page = objects.Count + 1;
                kids.Append($"{page} 0 R ");
                // The content sets the fill colour and fills the 200 x 100 rectangle; invariant
                // formatting keeps a decimal point in the numbers.
                string content = FormattableString.Invariant($"{color.r} {color.g} {color.b} rg 0 0 200 100 re f");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents {page + 1} 0 R >>");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }
            objects[1] = $"<< /Type /Pages /Kids [{kids.ToString().Trim()}] /Count {pageColors.Length} >>";

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // Records each object's offset for the cross-reference table; since all the text
                // is ASCII, character counts equal byte offsets.
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the head of the free list; every entry has the same width, with a
            // 10-digit offset.
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            // startxref gives the offset of the xref table, which was recorded before the table
            // was written.
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
            return path;
        }

        /// <summary>A minimal PowerPoint file (Office Open XML zip) with the given number of empty slides.</summary>
        public static string Pptx(string folder, string name, int slideCount)
        {
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            const string pml = "http://schemas.openxmlformats.org/presentationml/2006/main";
            var types = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/ppt/presentation.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml\"/>");
            var slideIds = new StringBuilder();
            var slideRels = new StringBuilder();
            // Each slide needs a content type override, an id in the slide list and a relationship
            // from the presentation; the slide ids run from 256 up.
            for (int i = 1; i <= slideCount; i++)
            {
                types.Append($"<Override PartName=\"/ppt/slides/slide{i}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.presentationml.slide+xml\"/>");
                slideIds.Append($"<p:sldId id=\"{255 + i}\" r:id=\"rId{i}\"/>");
                slideRels.Append($"<Relationship Id=\"rId{i}\" Type=\"{rel}/slide\" Target=\"slides/slide{i}.xml\"/>");
            }
            types.Append("</Types>");

            string path = Path.Combine(folder, name);
            // The parts are written as zip entries, the content types first.
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Entry(archive, "[Content_Types].xml", types.ToString());
                Entry(archive, "_rels/.rels", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"<Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"ppt/presentation.xml\"/></Relationships>");
                Entry(archive, "ppt/presentation.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><p:presentation xmlns:p=\"{pml}\" xmlns:r=\"{rel}\">" +
                    $"<p:sldIdLst>{slideIds}</p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"5143500\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
                Entry(archive, "ppt/_rels/presentation.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"{slideRels}</Relationships>");
                for (int i = 1; i <= slideCount; i++)
                    Entry(archive, $"ppt/slides/slide{i}.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><p:sld xmlns:p=\"{pml}\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" +
                        "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld></p:sld>");
            }
            return path;
        }

        private static void Entry(ZipArchive archive, string name, string text)
        {
            // Writes the text as one entry; disposing the writer closes the entry stream.
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                writer.Write(text);
        }
    }
}
