// The project's content step: writes the .xnb files that MonoGame's ContentManager loads, without
// MonoGame's own content builder. Usage: ContentStep <Content source folder> <output Content folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StbTrueTypeSharp;

namespace ContentStep
{
    public static class Program
    {
        const string XmlReaderName = "XMLDocContentReader.XMLDocContentReader, XMLDocContentReader";
        const string TextureReader = "Microsoft.Xna.Framework.Content.Texture2DReader";
        const string SoundReader = "Microsoft.Xna.Framework.Content.SoundEffectReader";
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
        const int FontPixels = 12;
        const int FontTextureWidth = 512;
        // Reader 1 reads the font; the font's parts name readers 2 (texture), 3 (rectangles), 5 (chars), 7 (vectors).
        static readonly string[] FontReaders =
        {
            "Microsoft.Xna.Framework.Content.SpriteFontReader",
            TextureReader,
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Rectangle]]",
            "Microsoft.Xna.Framework.Content.RectangleReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[System.Char]]",
            "Microsoft.Xna.Framework.Content.CharReader",
            "Microsoft.Xna.Framework.Content.ListReader`1[[Microsoft.Xna.Framework.Vector3]]",
            "Microsoft.Xna.Framework.Content.Vector3Reader",
        };

        public static int Main(string[] args)
        {
            string source = Path.GetFullPath(args[0]);
            string output = Path.GetFullPath(args[1]);

            foreach (string file in Directory.GetFiles(source, "*.xml", SearchOption.AllDirectories))
            {
                string asset = Path.ChangeExtension(Path.GetRelativePath(source, file), null);
                byte[] xml = File.ReadAllBytes(file);
                // The reader takes every byte left in the stream as the document: a BOM would break it.
                if (xml.Length >= 3 && xml[0] == 0xEF && xml[1] == 0xBB && xml[2] == 0xBF)
                    xml = xml[3..];
                Write(Path.Combine(output, asset), new[] { XmlReaderName }, w => w.Write(xml), file);
            }

            // textures.txt: "asset width height" -> a placeholder of one flat opaque colour taken from the name.
            string textures = Path.Combine(source, "textures.txt");
            foreach (string line in Lines(textures))
            {
                string[] fields = line.Split(' ');
                string asset = string.Join(" ", fields[..^2]);
                int width = int.Parse(fields[^2]), height = int.Parse(fields[^1]);
                uint hash = 2166136261;
                foreach (char c in asset)
                    hash = (hash ^ c) * 16777619;
                Write(Path.Combine(output, asset), new[] { TextureReader }, w =>
                {
                    byte[] rgba = new byte[width * height * 4];
                    for (int i = 0; i < rgba.Length; i += 4)
                    {
                        rgba[i] = (byte)(64 + hash % 192);
                        rgba[i + 1] = (byte)(64 + (hash >> 8) % 192);
                        rgba[i + 2] = (byte)(64 + (hash >> 16) % 192);
                        rgba[i + 3] = 255;
                    }
                    WriteTexture(w, width, height, rgba);
                }, textures);
            }

            // sounds.txt: one content name a line -> a tenth of a second of silence.
            string sounds = Path.Combine(source, "sounds.txt");
            foreach (string asset in Lines(sounds))
                Write(Path.Combine(output, asset), new[] { SoundReader }, w =>
                {
                    w.Write(18);                                        // WAVEFORMATEX: PCM, mono, 22050 Hz, 16 bit
                    w.Write((short)1);
                    w.Write((short)1);
                    w.Write(22050);
                    w.Write(44100);
                    w.Write((short)2);
                    w.Write((short)16);
                    w.Write((short)0);
                    w.Write(4410);
                    w.Write(new byte[4410]);
                    w.Write(0);                                         // loop start, loop length (samples)
                    w.Write(2205);
                    w.Write(100);                                       // duration in ms
                }, sounds);

            Write(Path.Combine(output, "bellero/fonts/default"), FontReaders, WriteFont, FontFile);
            return 0;
        }

        /// <summary>The lines of a list file, without blank lines and '#' comments; none if the file is missing.</summary>
        static IEnumerable<string> Lines(string file)
        {
            return File.Exists(file) ? File.ReadLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && l[0] != '#') : Enumerable.Empty<string>();
        }

        /// <summary>Texture2DReader's data: Color format, size, one mip level of RGBA bytes.</summary>
        static void WriteTexture(BinaryWriter w, int width, int height, byte[] rgba)
        {
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }

        /// <summary>SpriteFontReader's data: DejaVu Sans baked by stb_truetype, white glyphs with alpha coverage.</summary>
        static unsafe void WriteFont(BinaryWriter w)
        {
            StbTrueType.stbtt_fontinfo font = StbTrueType.CreateFont(File.ReadAllBytes(FontFile), 0);
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, FontPixels);
            int ascent, descent, gap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &gap);
            int baseline = (int)Math.Round(ascent * scale);
            int lineSpacing = (int)Math.Round((ascent - descent + gap) * scale);
            // Printable ASCII and Latin-1, and the French letters and marks Latin-1 lacks; in ascending order.
            char[] chars = Enumerable.Range(32, 95).Concat(Enumerable.Range(160, 96)).Select(c => (char)c).Concat("Œœ’…").ToArray();

            int[,] glyph = new int[chars.Length, 7];                    // x0, y0, width, height, atlas x, atlas y, advance
            int x = 0, y = 0, rowHeight = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                int x0, y0, x1, y1, advance, bearing;
                StbTrueType.stbtt_GetCodepointBitmapBox(font, chars[i], scale, scale, &x0, &y0, &x1, &y1);
                StbTrueType.stbtt_GetCodepointHMetrics(font, chars[i], &advance, &bearing);
                if (x + x1 - x0 > FontTextureWidth)
                {
                    x = 0;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                int[] g = { x0, y0, x1 - x0, y1 - y0, x, y, (int)Math.Round(advance * scale) };
                for (int k = 0; k < 7; k++)
                    glyph[i, k] = g[k];
                x += x1 - x0 + 1;
                rowHeight = Math.Max(rowHeight, y1 - y0);
            }
            int height = y + rowHeight;
            byte[] coverage = new byte[FontTextureWidth * height];
            fixed (byte* pixels = coverage)
                for (int i = 0; i < chars.Length; i++)
                    if (glyph[i, 2] > 0 && glyph[i, 3] > 0)
                        StbTrueType.stbtt_MakeCodepointBitmap(font, pixels + glyph[i, 5] * FontTextureWidth + glyph[i, 4], glyph[i, 2], glyph[i, 3], FontTextureWidth, scale, scale, chars[i]);
            byte[] rgba = new byte[coverage.Length * 4];
            for (int i = 0; i < coverage.Length; i++)
            {
                rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = 255;
                rgba[i * 4 + 3] = coverage[i];
            }

            w.Write7BitEncodedInt(2);
            WriteTexture(w, FontTextureWidth, height, rgba);
            w.Write7BitEncodedInt(3);                                   // glyph bounds in the texture
            w.Write(chars.Length);
            for (int i = 0; i < chars.Length; i++)
                foreach (int v in new[] { glyph[i, 4], glyph[i, 5], glyph[i, 2], glyph[i, 3] })
                    w.Write(v);
            w.Write7BitEncodedInt(3);                                   // cropping: offset from the line's top
            w.Write(chars.Length);
            for (int i = 0; i < chars.Length; i++)
                foreach (int v in new[] { 0, baseline + glyph[i, 1], glyph[i, 2], lineSpacing })
                    w.Write(v);
            w.Write7BitEncodedInt(5);
            w.Write(chars.Length);
            foreach (char c in chars)
                w.Write(c);
            w.Write(lineSpacing);
            w.Write(0f);                                                // spacing
            w.Write7BitEncodedInt(7);                                   // left bearing, width, right bearing
            w.Write(chars.Length);
            for (int i = 0; i < chars.Length; i++)
            {
                w.Write((float)glyph[i, 0]);
                w.Write((float)glyph[i, 2]);
                w.Write((float)(glyph[i, 6] - glyph[i, 0] - glyph[i, 2]));
            }
            w.Write(true);                                              // default character
            w.Write('?');
        }

        /// <summary>Writes one uncompressed DesktopGL .xnb whose primary object is read by the first of its type readers;
        /// skipped while it is newer than both its source and this program.</summary>
        static void Write(string assetPath, string[] readerNames, Action<BinaryWriter> payload, string sourceFile)
        {
            string target = assetPath + ".xnb";
            if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(sourceFile)
                && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(typeof(Program).Assembly.Location))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write7BitEncodedInt(readerNames.Length);              // type readers
                foreach (string name in readerNames)
                {
                    w.Write(name);
                    w.Write(0);                                         // reader version
                }
                w.Write7BitEncodedInt(0);                               // shared resources
                w.Write7BitEncodedInt(1);                               // primary object: reader 1
                payload(w);
            }
            using BinaryWriter file = new BinaryWriter(File.Create(target));
            file.Write(Encoding.ASCII.GetBytes("XNBd"));
            file.Write((byte)5);                                        // XNA 4.0 format
            file.Write((byte)0);                                        // no flags: uncompressed
            file.Write((uint)(10 + body.Length));
            file.Write(body.ToArray());
        }
    }
}
