/*
 * Acts as a SOAP client for a manager web service: GetService binds it to a URL, and each remote
 * call that fails is logged and then rethrown.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace Alnotor.Warehouse.Compact.Services
{
	[WebServiceBinding(Name = "ManagerServiceSoap", Namespace = "http://alnotor.ru/")]
	public class ManagerService : SoapHttpClientProtocol
	{
		public string AddressPort
		{
			get
			{
				var uri = new Uri(Url);
				return uri.Host + ":" + uri.Port;
			}
		}

		public static ManagerService GetService(string url)
		{
			return new ManagerService { Url = url };
		}

		[SoapDocumentMethod]
		public string GetServerAppInstanceById(string id)
		{
			try
			{
				return (string)Invoke("GetServerAppInstanceById", new object[] { id })[0];
			}
			catch (Exception ex)
			{
				Log.Write(LR.Get("Не удалось получить описание базы с сервера ") + Url, ex);
				throw;
			}
		}
	}
}
