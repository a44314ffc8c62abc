// The project's content step: writes the .xnb files that MonoGame's ContentManager loads, without
// MonoGame's own content builder. Usage: ContentStep <Content source folder> <output Content folder>
using System;
using System.IO;
using System.Text;

namespace ContentStep
{
    public static class Program
    {
        const string XmlReaderName = "XMLDocContentReader.XMLDocContentReader, XMLDocContentReader";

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
                Write(Path.Combine(output, asset), XmlReaderName, w => w.Write(xml), file);
            }
            return 0;
        }

        /// <summary>Writes one uncompressed DesktopGL .xnb holding a single object read by one type reader.</summary>
        static void Write(string assetPath, string readerName, Action<BinaryWriter> payload, string sourceFile)
        {
            string target = assetPath + ".xnb";
            if (sourceFile != null && File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(sourceFile))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using MemoryStream body = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(body, Encoding.UTF8, true))
            {
                w.Write7BitEncodedInt(1);       // type readers
                w.Write(readerName);
                w.Write(0);                     // reader version
                w.Write7BitEncodedInt(0);       // shared resources
                w.Write7BitEncodedInt(1);       // primary object: reader 1
                payload(w);
            }
            using BinaryWriter file = new BinaryWriter(File.Create(target));
            file.Write(Encoding.ASCII.GetBytes("XNBd"));
            file.Write((byte)5);                // XNA 4.0 format
            file.Write((byte)0);                // no flags: uncompressed
            file.Write((uint)(10 + body.Length));
            file.Write(body.ToArray());
        }
    }
}
