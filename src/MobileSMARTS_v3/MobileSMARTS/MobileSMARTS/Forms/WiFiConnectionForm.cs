/*
 * Shows the network name and encryption fields from a scanned Wi-Fi barcode kept in the session.
 */
using System.Text.RegularExpressions;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class WiFiConnectionForm : Form
	{
		public WiFiConnectionForm()
		{
			Text = LR.Get("Подключение к Wi-Fi");
			var barcode = FormStack.Session.GetString("BarcodeData") ?? "";
			AddLabel(LR.Get("Сеть: ") + Field(barcode, "S"));
			AddLabel(LR.Get("Шифрование: ") + Field(barcode, "T"));
			AddButton(LR.Get("Закрыть"), Close);
		}

		static string Field(string barcode, string name)
		{
			// Takes the text after ";S:" or ":S:" up to the next unescaped semicolon, e.g.
			// "WIFI:S:Home;T:WPA;" gives "Home". A missing field gives an empty string.
			return Regex.Match(barcode, "[:;]" + name + ":((?:\\\\.|[^;])*)").Groups[1].Value;
		}
	}
}
