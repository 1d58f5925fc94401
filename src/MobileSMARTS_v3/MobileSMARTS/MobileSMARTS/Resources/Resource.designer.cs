namespace Alnotor.Warehouse.Compact
{
	public partial class Resource
	{
		public partial class Animation
		{
			public const int slide_down = 0x7f040000;
			public const int slide_up = 0x7f040001;
		}

		public partial class Dimension
		{
			public const int statusbar_padding = 0x7f060001;
		}

		public partial class Drawable
		{
			public const int button_bg_grey_semitransparent = 0x7f020000;
			public const int button_toggle_bg_shape = 0x7f020001;
			public const int ButtonBg = 0x7f020002;
			public const int ButtonBgPressed = 0x7f020003;
			public const int flat_button_blue_bg = 0x7f020004;
			public const int flat_button_green_bg = 0x7f020005;
			public const int flat_button_grey_bg = 0x7f020006;
			public const int ic_add_white_36dp = 0x7f020007;
			public const int ic_arrow_back_black_24dp = 0x7f020008;
			public const int ic_barcode_scan = 0x7f020009;
			public const int ic_battery_black_24dp = 0x7f02000a;
			public const int ic_camera_black_32dp = 0x7f02000b;
			public const int ic_checklist_black_32dp = 0x7f02000c;
			public const int ic_done_black_24dp = 0x7f02000d;
			public const int ic_error_black_24dp = 0x7f02000e;
			public const int ic_expand_more_black_24dp = 0x7f02000f;
			public const int ic_key_alert_outline_black_24dp = 0x7f020010;
			public const int ic_more_vert_black_24dp = 0x7f020011;
			public const int ic_sd_barcode_white_18dp = 0x7f020012;
			public const int ic_search_black_24dp = 0x7f020013;
			public const int labelbg = 0x7f020014;
			public const int logo_side = 0x7f020015;
			public const int logo_side_big_m = 0x7f020016;
			public const int logo_side_scanner = 0x7f020017;
			public const int nav_logo_big_m = 0x7f020018;
			public const int nav_logo_mono = 0x7f020019;
			public const int nav_logo_new_big_m1 = 0x7f02001a;
			public const int textshape_selected = 0x7f02001b;
		}

		public partial class Id
		{
			public const int content_frame = 0x7f080000;
			public const int drawer_layout = 0x7f080001;
			public const int floating_button = 0x7f080002;
			public const int header_image_view = 0x7f080003;
			public const int search_close_btn = 0x7f080004;
			public const int search_mag_icon = 0x7f080005;
			public const int search_src_text = 0x7f080006;
			public const int toolbar = 0x7f080007;
		}

		public partial class Layout
		{
			public const int floating_button_add = 0x7f030000;
			public const int panel_header = 0x7f030001;
			public const int panel_layout_default = 0x7f030002;
			public const int panel_layout_show_menu = 0x7f030003;
		}

		public partial class Menu
		{
			public const int navigation_menu = 0x7f0a0000;
		}
	}
}
