/*
 * Holds the loaded application configuration: users, warehouses, groups of document types and
 * named operations. It is deserialized from Configuration.xml into one static AppConfiguration.
 * The start, login and exit handlers are looked up by operation name on each read. Actions write
 * values into FormStack.Session, and MD5 turns strings into lowercase hex hashes. Load replaces
 * the whole configuration, and Clear resets it to empty lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse
{
	public class Warehouse
	{
		[XmlAttribute]
		public string Id { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}

	public class User
	{
		[XmlAttribute]
		public string Id { get; set; }

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string Password { get; set; } = "";

		[XmlAttribute]
		public string Group { get; set; }

		/// <summary>
		/// Each id is a repeated WarehouseId element directly under User, with no wrapping list
		/// element.
		/// </summary>
		[XmlElement("WarehouseId")]
		public List<string> WarehouseIds { get; set; } = new List<string>();

		/// <summary>
		/// index must be within WarehouseIds; the result is null when no warehouse has that id.
		/// </summary>
		public Warehouse GetWarehouse(int index)
		{
			return Environment.Warehouses.FindById(WarehouseIds[index]);
		}
	}

	public class Action
	{
		[XmlAttribute]
		public bool Interactive { get; set; }

		[XmlAttribute]
		public string Message { get; set; }

		[XmlAttribute]
		public string Session { get; set; }

		[XmlAttribute]
		public string Value { get; set; }

		public void Run(string value)
		{
			// "currentUser" stores the User with the value's id, or null if none matches. Any
			// other non-empty key stores a bool when the value parses as one, and otherwise the
			// raw string. For example, "True" stores true and "yes" stores "yes". An empty Session
			// does nothing.
			bool flag;
			if (Session == "currentUser")
				FormStack.Session[Session] = Environment.Users.FindById(value);
			else if (!string.IsNullOrEmpty(Session))
				FormStack.Session[Session] = bool.TryParse(value, out flag) ? (object)flag : value;
		}
	}

	public class Operation
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlElement("Action")]
		public List<Action> Actions { get; set; } = new List<Action>();

		/// <summary>
		/// A runtime-only link that is not read from or written to the XML.
		/// </summary>
		[XmlIgnore]
		public object ParentActivity { get; set; }
	}

	public class DocumentType : Operation
	{
		[XmlAttribute]
		public bool Demo { get; set; }

		[XmlAttribute]
		public bool Virtual { get; set; }
	}

	public class Group
	{
		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string OnStartHandlerName { get; set; }

		[XmlElement("DocumentType")]
		public List<DocumentType> DocumentTypes { get; set; } = new List<DocumentType>();

		public List<DocumentType> GetDocumentTypes(bool hideDemo)
		{
			// With hideDemo false, all types are returned; with true, only the non-demo ones. The
			// result is always a new list.
			return DocumentTypes.Where(t => !hideDemo || !t.Demo).ToList();
		}
	}

	public class UserList : List<User>
	{
		public User FindById(string id)
		{
			return Find(u => u.Id == id);
		}
	}

	public class WarehouseList : List<Warehouse>
	{
		public Warehouse FindById(string id)
		{
			return Find(w => w.Id == id);
		}
	}

	public class OperationList : List<Operation>
	{
		public Operation FindByName(string name)
		{
			// A null name, as when a handler attribute is missing, matches an operation that has
			// no Name, if one exists.
			return Find(o => o.Name == name);
		}
	}

	/// <summary>
	/// The root element name matches the Configuration.xml file.
	/// </summary>
	[XmlRoot("Configuration")]
	public class AppConfiguration
	{
		[XmlAttribute]
		public string OnStartHandler { get; set; }

		[XmlAttribute]
		public string OnLoginHandler { get; set; }

		[XmlAttribute]
		public string OnExitHandler { get; set; }

		public UserList Users { get; set; } = new UserList();
		public WarehouseList Warehouses { get; set; } = new WarehouseList();
		public List<Group> Groups { get; set; } = new List<Group>();
		public OperationList Operations { get; set; } = new OperationList();
	}

	public static class Environment
	{
		public const string ConfigurationFileName = "Configuration.xml";

		static AppConfiguration _configuration = new AppConfiguration();

		public static UserList Users
		{
			get { return _configuration.Users; }
		}

		public static WarehouseList Warehouses
		{
			get { return _configuration.Warehouses; }
		}

		public static List<Group> Groups
		{
			get { return _configuration.Groups; }
		}

		public static OperationList Operations
		{
			get { return _configuration.Operations; }
		}

		public static Operation OnStartHandler
		{
			get { return Operations.FindByName(_configuration.OnStartHandler); }
		}

		public static Operation OnLoginHandler
		{
			get { return Operations.FindByName(_configuration.OnLoginHandler); }
		}

		public static Operation OnExitHandler
		{
			get { return Operations.FindByName(_configuration.OnExitHandler); }
		}

		public static void Load(string configurationPath)
		{
			// A missing file or bad XML throws before the assignment, so the previous
			// configuration stays in place.
			using (var stream = File.OpenRead(Path.Combine(configurationPath, ConfigurationFileName)))
				_configuration = (AppConfiguration)new XmlSerializer(typeof(AppConfiguration)).Deserialize(stream);
		}

		public static void Clear()
		{
			_configuration = new AppConfiguration();
		}
	}

	public static class MD5
	{
		public static string GetHash(string text)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
		}

		public static bool IsMD5FromEmptyString(string hash)
		{
			// Compares, ignoring case, with the hash of the empty string computed here, so
			// uppercase hex also matches.
			return string.Equals(hash, GetHash(""), System.StringComparison.OrdinalIgnoreCase);
		}
	}
}
