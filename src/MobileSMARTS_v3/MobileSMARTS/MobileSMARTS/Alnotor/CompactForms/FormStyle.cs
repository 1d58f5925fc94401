/*
 * Holds the visual settings that forms read when building views: fonts, colors and resource ids,
 * shared through CurrentStyle. It also holds global key options. The constructor assigns nothing,
 * so each property keeps its default until it is set.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;

namespace Alnotor.CompactForms
{
	public class Font
	{
		public Font(string name, float size, TypefaceStyle style)
		{
			Name = name;
			Size = size;
			Style = style;
		}

		public string Name { get; }
		public float Size { get; }
		public TypefaceStyle Style { get; }
	}

	public class FormStyle
	{
		public FormStyle(Resources resources)
		{
		}

		/// <summary>
		/// Form.AddLabel, AddButton, AddEdit and TextMarkup read fonts from here, so this must be
		/// set before any of them run.
		/// </summary>
		public static FormStyle CurrentStyle { get; set; }

		public Color BackColor { get; set; }
		public Color ForeColor { get; set; }
		public Font DefaultListFont { get; set; }
		public Font DefaultNormalFont { get; set; }
		public Font DefaultBiggerFont { get; set; }
		public Font DefaultLargeFont { get; set; }
		public Font ListFont { get; set; }
		public Font NormalFont { get; set; }
		public Font BiggerFont { get; set; }
		public Font LargeFont { get; set; }
		public int ButtonBackgroundResId { get; set; }
		public int FlatButtonGreenBackgroundResId { get; set; }
		public int FlatButtonBlueBackgroundResId { get; set; }
		public int FlatButtonGreyBackgroundResId { get; set; }
		public int SlideDownAnimationResId { get; set; }
		public int SlideUpAnimationResId { get; set; }
		public int CheckBoxButtonResId { get; set; }
		public int ListItemSelected { get; set; }
		public int ToggleButton { get; set; }
		public int CollapseExpandResId { get; set; }
	}

	public static class FormOptions
	{
		public static bool Kiosk { get; set; }
		/// <summary>
		/// MainActivity.DispatchKeyEvent compares key codes against EnterKey and EscapeKey to
		/// decide between accept and back.
		/// </summary>
		public static Keycode EnterKey { get; set; } = Keycode.Enter;
		public static Keycode EscapeKey { get; set; } = Keycode.Escape;
	}
}
