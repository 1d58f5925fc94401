/*
 * Runs the actions of an operation in order, pausing at each interactive one to show its message
 * and wait for a Next press or a scan. The edited session item is either a document, whose type
 * supplies the operation, or the operation itself. _next keeps the position across pauses, so
 * RunActions resumes after the answered action instead of starting over.
 */
using Android.Views;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class ActionForm : Form
	{
		readonly Operation _operation;
		readonly Document _document;
		int _next;
		Action _waiting;

		public ActionForm()
		{
			var edited = FormStack.Session["editedDocument"];
			_document = edited as Document;
			_operation = _document != null ? _document.DocumentType : (Operation)edited;
			Text = _operation.Name;
			ActionSession.ActiveSession = new ActionSession { Workspace = this, Document = _document };
		}

		public bool IsAborted { get; private set; }

		protected internal override void OnLoad()
		{
			RunActions();
		}

		void RunActions()
		{
			// Clears the previous prompt and its accept button before running further, so a stale
			// Next cannot answer twice.
			RemoveAllViews();
			AcceptButton = null;
			_waiting = null;
			while (_next < _operation.Actions.Count)
			{
				var action = _operation.Actions[_next++];
				if (action.Interactive)
				{
					Visibility = ViewStates.Visible;
					_waiting = action;
					AddView(TextMarkup.Create(Context, action.Message));
					AcceptButton = AddButton(LR.Get("Далее"), () => Answer(action.Value));
					return;
				}
				action.Run(action.Value);
			}
			// Without a document the form closes once the actions run out. With one it stays open
			// and shows that the document is open.
			if (_document == null)
				Finish();
			else
				AddLabel(string.Format(LR.Get("Документ «{0}» открыт"), _operation.Name));
		}

		void Answer(string value)
		{
			_waiting.Run(value);
			RunActions();
		}

		protected internal override void OnScan(string barcode)
		{
			// Scans are ignored unless an interactive action is waiting; the scanned text becomes
			// that action's answer.
			if (_waiting != null)
				Answer(barcode);
		}

		void Finish()
		{
			ActionSession.ActiveSession = null;
			Close();
			// Finish also runs on Back, so an aborted document is still sent back to the calling
			// app.
			if (_document != null && MainApp.IsIntentWithDocument)
				MainApp.ReplyToIntent(_document);
		}

		public override void OnBack()
		{
			IsAborted = true;
			Finish();
		}
	}
}
