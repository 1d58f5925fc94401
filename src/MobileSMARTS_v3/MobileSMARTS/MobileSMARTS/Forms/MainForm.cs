/*
 * Home screen listing one button per document type; picking one puts a new document of that type
 * in the session and shows the action form. On load it consumes the one-shot QuickRun and
 * OpenedDocumentId session values and shows the camera button on devices without a hardware
 * scanner. It also starts one background update check per process and opens a document handed in
 * by another app.
 */
using System.Threading;
using Android.Views;
using Android.Widget;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class MainForm : Form
	{
		const int CheckUpdateItem = 1;
		const int ChangeAppItem = 2;
		const int ExitItem = 3;
		static bool _updateChecked;
		readonly TextView _barcode;

		public MainForm()
		{
			Text = MainApp.CurrentWarehouse == null ? "Mobile SMARTS" : MainApp.CurrentWarehouse.Name;
			AddLabel(MainApp.CurrentUser.Name, FormStyle.CurrentStyle.LargeFont);
			foreach (var type in DocumentStorage.Descriptions)
				AddButton(type.Name, () => Open(new Document { DocumentTypeName = type.Name, DocumentType = type }));
			_barcode = AddLabel("");
		}

		static void Open(Document document)
		{
			FormStack.Session["editedDocument"] = document;
			FormStack.Show(typeof(ActionForm));
		}

		protected internal override void OnLoad()
		{
			var id = FormStack.Session.GetString("OpenedDocumentId");
			var quick = FormStack.Session.GetBoolean("QuickRun");
			// Both values are cleared right after reading, so a later return to this form does not
			// reopen the same document.
			FormStack.Session["QuickRun"] = null;
			FormStack.Session["OpenedDocumentId"] = null;
			var owner = FormStack.OwnerForm;
			if (!owner.IsHardScannerPresent)
			{
				owner.InitGlobalCameraScannerIfNeed();
				if (owner.HasCamera)
					owner.ShowFloatingButton();
			}
			if (!_updateChecked)
			{
				// Set before queuing, so only the first load in a process starts the automatic
				// check.
				_updateChecked = true;
				ThreadPool.QueueUserWorkItem(x => CheckUpdate.Check(true));
			}
			if (quick && id != null)
			{
				var document = DocumentStorage.Load(id, FormStack.Session.GetString("OpenedDocumentTypeName"));
				if (document != null)
					Open(document);
			}
			if (MainApp.IsIntentWithDocument)
			{
				var xml = FormStack.Session.GetString("IntentDocumentString");
				var document = DocumentStorage.Read(xml, null);
				// When the passed-in document cannot be read the flag is reset, so no reply is
				// sent later and only a log entry remains.
				MainApp.IsIntentWithDocument = document != null;
				if (document != null)
					Open(document);
				else
					Log.Write(LR.Get("Тип документа из другого приложения недоступен пользователю: ") + xml);
			}
		}

		protected internal override void OnCreateMenu(IMenu menu)
		{
			menu.Add(0, CheckUpdateItem, 0, LR.Get("Проверить обновления"));
			menu.Add(0, ChangeAppItem, 0, LR.Get("Сменить базу"));
			menu.Add(0, ExitItem, 0, LR.Get("Выход"));
		}

		protected internal override bool OnMenuItemSelected(int itemId)
		{
			if (itemId == CheckUpdateItem)
				ThreadPool.QueueUserWorkItem(x => CheckUpdate.Check(false));
			else if (itemId == ChangeAppItem || itemId == ExitItem)
			{
				// Both items set EndApp; ChangeApp records whether the base-change item was the
				// one chosen.
				FormStack.Session["ChangeApp"] = itemId == ChangeAppItem;
				FormStack.Session["EndApp"] = "true";
				OnBack();
			}
			// Reports the selection as handled only for the three ids this form added.
			return itemId >= CheckUpdateItem && itemId <= ExitItem;
		}

		public override void OnBack()
		{
			FormStack.OwnerForm.RaiseFloatingButtonClickIfScannerActive();
			FormStack.OwnerForm.HideFloatingButton();
			Close();
		}

		protected internal override void OnScan(string barcode)
		{
			_barcode.Text = LR.Get("Штрихкод: ") + barcode;
		}
	}
}
