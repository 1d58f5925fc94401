/*
 * Wraps the navigation drawer view. The constructor inflates the given menu resource into it, and
 * UpdateTheme paints its background from the current form style.
 */
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;

namespace Alnotor.CompactForms
{
	public class NavigationMenuManager
	{
		public NavigationMenuManager(Activity activity, NavigationView navigationView, int menuId)
		{
			NavigationView = navigationView;
			navigationView.InflateMenu(menuId);
		}

		public NavigationView NavigationView { get; }
		public DrawerLayout Drawer { get; set; }

		public void UpdateTheme()
		{
			// FormStyle.CurrentStyle must be set before this is called.
			NavigationView.SetBackgroundColor(FormStyle.CurrentStyle.BackColor);
		}
	}
}
