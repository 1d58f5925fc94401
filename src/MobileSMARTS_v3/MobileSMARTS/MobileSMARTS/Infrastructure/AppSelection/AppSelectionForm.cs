/*
 * Lists the available apps from the session, minus those Config filters out, as buttons labelled
 * by name or, without one, by id. Choosing one stores it as selectedApp and closes; a missing list
 * shows the no-bases label.
 */
using Alnotor.CompactForms;
using Alnotor.Warehouse;

namespace Alnotor.Warehouse.Compact.Infrastructure.AppSelection
{
	public class AppSelectionForm : Form
	{
		public AppSelectionForm()
		{
			Text = LR.Get("Выбор базы");
			FormStack.Session["selectedApp"] = null;
			var apps = (FormStack.Session["avaibleApps"] as AppInstanceInfoList ?? new AppInstanceInfoList()).FindAll(a => !Config.Config.Instance.IsAppFiltered(a));
			if (apps.Count == 0)
				AddLabel(LR.Get("Нет доступных баз"));
			else
				foreach (var app in apps)
					AddButton(app.Name ?? app.Id, () =>
					{
						FormStack.Session["selectedApp"] = app;
						Close();
					});
		}
	}
}
