/*
 * Shows a fixed open-failure message, plus the session's appError text when it is non-empty, and a
 * close button.
 */
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class ShowErrorForm : Form
	{
		public ShowErrorForm()
		{
			Text = LR.Get("Ошибка");
			AddLabel(LR.Get("Не удалось открыть базу."));
			var error = FormStack.Session.GetString("appError");
			if (!string.IsNullOrEmpty(error))
				AddLabel(error);
			AddButton(LR.Get("Закрыть"), Close);
		}
	}
}
