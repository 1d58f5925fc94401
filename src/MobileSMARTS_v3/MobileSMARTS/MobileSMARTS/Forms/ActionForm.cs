using Android.Views;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class ActionForm : Form
	{
		readonly Operation _operation;
		readonly Document _document;
		int _next;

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
			RemoveAllViews();
			while (_next < _operation.Actions.Count)
			{
				var action = _operation.Actions[_next++];
				if (action.Interactive)
				{
					Visibility = ViewStates.Visible;
					AddView(TextMarkup.Create(Context, action.Message));
					AddButton(LR.Get("Далее"), () =>
					{
						action.Run();
						RunActions();
					});
					return;
				}
				action.Run();
			}
			if (_document == null)
				Finish();
			else
				AddLabel(string.Format(LR.Get("Документ «{0}» открыт"), _operation.Name));
		}

		void Finish()
		{
			ActionSession.ActiveSession = null;
			Close();
		}

		public override void OnBack()
		{
			IsAborted = true;
			Finish();
		}
	}
}
