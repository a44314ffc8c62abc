/*
 * Reads the rest of the content stream as characters and parses them into an XDocument, turning
 * any load failure into an XmlException.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Content;

namespace XMLDocContentReader
{ public class XMLDocContentReader : ContentTypeReader<XDocument>
	{	protected override XDocument Read(ContentReader input, XDocument existingInstance)
		{	int capacity = (int)(input.BaseStream.Length - input.BaseStream.Position);
			// Capacity is the byte count left in the stream and also caps the builder's size.
			StringBuilder XMLData = new StringBuilder(capacity, capacity);
			XMLData.Append(input.ReadChars(capacity));
			XDocument OurXMLData = null;
			try
			{	XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true };
				// DTDs are parsed, but the null resolver leaves external references unresolved,
				// and whitespace-only nodes are dropped.
				using (XmlReader reader = XmlReader.Create(new StringReader(XMLData.ToString()), settings))
				{ OurXMLData = XDocument.Load(reader); }
			}
			catch(Exception e)
			{ throw new XmlException("Error", e); }
			XMLData = null;
			return OurXMLData;
		}
	}
}
