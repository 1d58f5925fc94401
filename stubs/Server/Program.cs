// Stand-in for the Mobile SMARTS server and its update site: serves a folder on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace MobileSMARTS.Server
{
	/// <summary>
	/// Handles requests one at a time: a POST's SOAP id element names id.xml in the folder,
	/// returned escaped in a GetServerAppInstanceById reply or as a 500 fault if missing; other
	/// methods get the file at the URL path, honouring one bytes= Range.
	/// </summary>
	static class Program
	{
		const string Head = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>";
		const string Tail = "</soap:Body></soap:Envelope>";

		static void Main(string[] args)
		{
			var folder = args[1];
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
			listener.Start();
			Console.WriteLine("listening");
			Console.Out.Flush();
			while (true)
			{
				var c = listener.GetContext();
				try
				{
					if (c.Request.HttpMethod == "POST")
						Soap(c, folder);
					else
						Get(c, folder);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
				}
				c.Response.Close();
			}
		}

		static void Soap(HttpListenerContext c, string folder)
		{
			var doc = new XmlDocument();
			doc.Load(c.Request.InputStream);
			var id = doc.SelectSingleNode("//*[local-name()='id']").InnerText;
			var file = Path.Combine(folder, id + ".xml");
			string body;
			if (File.Exists(file))
			{
				body = "<GetServerAppInstanceByIdResponse xmlns=\"http://alnotor.ru/\"><GetServerAppInstanceByIdResult>"
					+ SecurityElement.Escape(File.ReadAllText(file))
					+ "</GetServerAppInstanceByIdResult></GetServerAppInstanceByIdResponse>";
			}
			else
			{
				c.Response.StatusCode = 500;
				body = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>"
					+ SecurityElement.Escape("База с идентификатором " + id + " не найдена")
					+ "</faultstring><detail /></soap:Fault>";
			}
			var bytes = Encoding.UTF8.GetBytes(Head + body + Tail);
			c.Response.ContentType = "text/xml; charset=utf-8";
			c.Response.ContentLength64 = bytes.Length;
			c.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static void Get(HttpListenerContext c, string folder)
		{
			var file = Path.Combine(folder, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
			if (!File.Exists(file))
			{
				c.Response.StatusCode = 404;
				return;
			}
			var data = File.ReadAllBytes(file);
			long from = 0, to = data.Length - 1;
			var range = c.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				var parts = range.Substring(6).Split('-');
				from = long.Parse(parts[0]);
				if (parts[1].Length > 0)
					to = Math.Min(to, long.Parse(parts[1]));
				c.Response.StatusCode = 206;
				c.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + data.Length);
			}
			c.Response.ContentLength64 = to - from + 1;
			c.Response.OutputStream.Write(data, (int)from, (int)(to - from + 1));
		}
	}
}
