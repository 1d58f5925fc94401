/*
 * Offers one button per warehouse of the current user, skipping ids that resolve to no warehouse.
 * Picking a button sets the current warehouse and closes the form.
 */
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class WarehouseSelectionForm : Form
	{
		public WarehouseSelectionForm()
		{
			Text = LR.Get("Выбор склада");
			var user = MainApp.CurrentUser;
			for (var i = 0; i < user.WarehouseIds.Count; i++)
			{
				var warehouse = user.GetWarehouse(i);
				if (warehouse != null)
					AddButton(warehouse.Name, () =>
					{
						MainApp.CurrentWarehouse = warehouse;
						Close();
					});
			}
		}
	}
}
