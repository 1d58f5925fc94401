/*
 * Turns text containing HTML-style anchor tags into a row of text views. Each link becomes a
 * clickable view that raises TextBlock.OnUrlDirection with its href. Every link created is added
 * to a shared list, which an up touch event clears, and HasMakruper reports whether that list is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Alnotor.CompactForms
{
	public class TextBlock : TextView
	{
		public TextBlock(Context context) : base(context)
		{
		}

		public static event Action<string, string> OnUrlDirection;

		internal static void RaiseUrlDirection(string direction)
		{
			OnUrlDirection?.Invoke(direction, "url");
		}
	}

	public static class TextMarkup
	{
		/// <summary>
		/// Group 1 captures the double-quoted href and group 2 the lazy link text, ignoring case.
		/// For example, &lt;A HREF="x"&gt;Go&lt;/a&gt; gives "x" and "Go".
		/// </summary>
		static readonly Regex Link = new Regex("<a\\s+href\\s*=\\s*\"([^\"]*)\"\\s*>(.*?)</a>", RegexOptions.IgnoreCase);
		static readonly List<TextBlock> Links = new List<TextBlock>();

		public static string CssStyleFolderDB { get; set; }

		public static bool HasMakruper
		{
			get
			{
				lock (Links)
					return Links.Count > 0;
			}
		}

		public static bool HasLinks(string text)
		{
			return text != null && Link.IsMatch(text);
		}

		/// <summary>
		/// text must not be null, since Regex.Matches throws on null. HasLinks accepts null.
		/// </summary>
		public static View Create(Context context, string text)
		{
			var layout = new LinearLayout(context);
			var position = 0;
			// The text before each match becomes a trimmed plain block, even when it is empty, and
			// position then moves past the match. For "a <a href="u">b</a> c" this adds "a", then
			// the link "b", then "c".
			foreach (Match match in Link.Matches(text))
			{
				layout.AddView(new TextBlock(context) { Text = text.Substring(position, match.Index - position).Trim(), TextSize = FormStyle.CurrentStyle.NormalFont.Size });
				var href = match.Groups[1].Value;
				// Link blocks keep the default text size, unlike the plain blocks, and store the
				// href in ContentDescription.
				var link = new TextBlock(context) { Text = match.Groups[2].Value, ContentDescription = href };
				link.Click += (s, e) => TextBlock.RaiseUrlDirection(href);
				layout.AddView(link);
				lock (Links)
					Links.Add(link);
				position = match.Index + match.Length;
			}
			layout.AddView(new TextBlock(context) { Text = text.Substring(position).Trim(), TextSize = FormStyle.CurrentStyle.NormalFont.Size });
			return layout;
		}

		public static void OnGlobalTouchEvent(MotionEvent ev)
		{
			if (ev.Action == MotionEventActions.Up)
				lock (Links)
					Links.Clear();
		}
	}
}
