/*
 * Checks that XML packed by the content step loads back as an XDocument through a ContentManager,
 * and that malformed XML fails only when loaded. Each test builds its own temporary folders, so
 * the tests share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace BELLERO.Tests
{
    public class XmlContentTests
    {
        /// <summary>
        /// Writes the XML under docs/ in a fresh temporary source folder, runs the content step
        /// into a fresh output root, and opens a ContentManager there with an empty service
        /// container. A nonzero exit code fails the test.
        /// </summary>
        static ContentManager BuildAndOpen(string name, string xml, out string root)
        {
            string source = Path.Combine(Path.GetTempPath(), "bellero-src-" + Guid.NewGuid().ToString("N"));
            root = Path.Combine(Path.GetTempPath(), "bellero-out-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(source, "docs"));
            File.WriteAllText(Path.Combine(source, "docs", name + ".xml"), xml);
            Assert.Equal(0, ContentStep.Program.Main(new[] { source, root }));
            return new ContentManager(new GameServiceContainer(), root);
        }

        [Fact]
        public void ContentStepDocumentLoadsThroughTheReader()
        {
            ContentManager content = BuildAndOpen("launcher", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Launcher lang=\"fr\"><Item id=\"é1\" value=\"2.5\"/><Item id=\"b\"/></Launcher>", out _);
            XDocument doc = content.Load<XDocument>("docs/launcher");
            Assert.Equal("Launcher", doc.Root.Name.LocalName);
            Assert.Equal("fr", doc.Root.Attribute("lang").Value);
            // Element order and the non-ASCII id é1 survive the round trip.
            Assert.Equal(new[] { "é1", "b" }, doc.Root.Elements("Item").Select(e => e.Attribute("id").Value));
            Assert.Equal("2.5", doc.Root.Element("Item").Attribute("value").Value);
        }

        [Fact]
        public void MalformedDocumentComesBackAsXmlException()
        {
            ContentManager content = BuildAndOpen("broken", "<Launcher><Item></Launcher>", out _);
            // The content step copies the bytes without parsing them, so the error first appears
            // when the reader parses the document.
            Assert.Throws<XmlException>(() => content.Load<XDocument>("docs/broken"));
        }
    }
}
