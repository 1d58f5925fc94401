/*
 * Keeps an XML settings file in memory as a root element with one child element per section and
 * one attribute per key. The indexer creates a missing section on first access. Section reads and
 * writes go through its attributes under a lock on the owning document. Nothing reaches disk until
 * SaveDocument is called, and it creates the folder first.
 */
using System.IO;
using System.Xml.Linq;

namespace Alnotor.Warehouse.Compact
{
	public class ClientConfiguration
	{
		public class Section
		{
			readonly XElement _element;

			internal Section(XElement element)
			{
				_element = element;
			}

			public string this[string key]
			{
				get
				{
					lock (_element.Document)
						return (string)_element.Attribute(key);
				}
				set
				{
					lock (_element.Document)
						_element.SetAttributeValue(key, value);
				}
			}

			public bool GetBoolean(string key)
			{
				bool value;
				// Missing or unparsable values read as false. For example, "yes" gives false,
				// while "True" or "true" gives true.
				return bool.TryParse(this[key], out value) && value;
			}
		}

		readonly XDocument _document;

		ClientConfiguration(string fileName)
		{
			FileName = fileName;
			_document = File.Exists(fileName) ? XDocument.Load(fileName) : new XDocument(new XElement("configuration"));
		}

		public string FileName { get; }

		public Section this[string name]
		{
			get
			{
				lock (_document)
				{
					var element = _document.Root.Element(name);
					if (element == null)
						_document.Root.Add(element = new XElement(name));
					return new Section(element);
				}
			}
		}

		public Section AppSettings
		{
			get { return this["appSettings"]; }
		}

		public static ClientConfiguration Load(string fileName)
		{
			return new ClientConfiguration(fileName);
		}

		public void SaveDocument()
		{
			lock (_document)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(FileName));
				_document.Save(FileName);
			}
		}
	}
}
