/*
 * Provides desktop-style message boxes, a shared wait dialog, a progress dialog and toasts on top
 * of Android AlertDialog, with all UI work run through FormStack. Every public Show overload
 * funnels into the private Show. It maps the button set to results, builds the dialog on the UI
 * thread and reports the chosen result to a callback. Without a callback and off the UI thread it
 * blocks until the user answers and returns that result; in every other case it returns
 * DialogResult.None at once.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Widget;

namespace Alnotor.CompactForms
{
	public enum MessageBoxButtons
	{
		OK,
		OKCancel,
		YesNo,
		YesNoCancel,
	}

	public enum DialogResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No,
	}

	public static class MessageBox
	{
		public static DialogResult Show(string text)
		{
			return Show(null, text, "", MessageBoxButtons.OK, null, null);
		}

		public static DialogResult Show(string text, string caption)
		{
			return Show(null, text, caption, MessageBoxButtons.OK, null, null);
		}

		public static DialogResult Show(Context owner, string text, string caption)
		{
			return Show(owner, text, caption, MessageBoxButtons.OK, null, null);
		}

		public static void Show(string text, string caption, MessageBoxButtons buttons, string[] buttonTexts, Action<DialogResult> callback)
		{
			Show(null, text, caption, buttons, buttonTexts, callback);
		}

		public static void Show(Context owner, string text, string caption, MessageBoxButtons buttons, Action<bool> callback)
		{
			// Yes and OK give true; No, Cancel and a dismissal give false.
			Show(owner, text, caption, buttons, null, r => callback(r == DialogResult.Yes || r == DialogResult.OK));
		}

		static DialogResult Show(Context owner, string text, string caption, MessageBoxButtons buttons, string[] buttonTexts, Action<DialogResult> callback)
		{
			// Results follow the dialog slot order positive, negative, neutral; for example
			// YesNoCancel gives Yes, No, Cancel. Any value not matched earlier falls into that
			// three-button case.
			var results = buttons == MessageBoxButtons.OK ? new[] { DialogResult.OK }
				: buttons == MessageBoxButtons.OKCancel ? new[] { DialogResult.OK, DialogResult.Cancel }
				: buttons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No }
				: new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
			// Custom texts are read by index against results, so they need at least one entry per
			// button.
			var texts = buttonTexts ?? Array.ConvertAll(results, r => r == DialogResult.OK ? "OK" : r == DialogResult.Yes ? LR.Get("Да") : r == DialogResult.No ? LR.Get("Нет") : LR.Get("Отмена"));
			// It blocks only off the UI thread, because waiting on the UI thread would keep the
			// dialog from ever being shown or answered.
			var wait = callback == null && !FormStack.IsUiThread ? new ManualResetEvent(false) : null;
			var result = DialogResult.None;
			Action<DialogResult> done = r =>
			{
				result = r;
				if (callback != null)
					callback(r);
				if (wait != null)
					wait.Set();
			};
			FormStack.Invoke(() =>
			{
				var builder = new AlertDialog.Builder(owner ?? FormStack.OwnerForm).SetTitle(caption);
				if (TextMarkup.HasLinks(text))
					builder.SetView(TextMarkup.Create(owner ?? FormStack.OwnerForm, text));
				else
					builder.SetMessage(text);
				builder.SetPositiveButton(texts[0], (s, e) => done(results[0]));
				if (results.Length > 1)
					builder.SetNegativeButton(texts[1], (s, e) => done(results[1]));
				if (results.Length > 2)
					builder.SetNeutralButton(texts[2], (s, e) => done(results[2]));
				var dialog = builder.Create();
				// Back or an outside touch resolves to the last result in every case: OK for a
				// single OK button, No for YesNo and Cancel for YesNoCancel.
				dialog.CancelEvent += (s, e) => done(results.Length == 2 ? results[1] : results[results.Length - 1]);
				dialog.Show();
			});
			if (wait != null)
			{
				wait.WaitOne();
				wait.Dispose();
			}
			// When it has waited, result was set by done before the event fired; otherwise it is
			// still None.
			return result;
		}
	}

	public static class WaitMessage
	{
		/// <summary>
		/// One dialog is shared by all callers, so a second Show only replaces the text, and Hide
		/// clears it so the next Show builds a new one.
		/// </summary>
		static AlertDialog _dialog;

		public static void Show(string text, Activity owner)
		{
			FormStack.Invoke(() =>
			{
				if (_dialog == null)
				{
					// The dialog is not cancelable, so only Hide closes it.
					_dialog = new AlertDialog.Builder(owner).SetCancelable(false).SetMessage(text).Create();
					_dialog.Show();
				}
				_dialog.SetMessage(text);
			});
		}

		public static void Hide(Activity owner)
		{
			FormStack.Invoke(() =>
			{
				if (_dialog != null)
					_dialog.Dismiss();
				_dialog = null;
			});
		}
	}

	public class ProgressMessage
	{
		readonly string _caption;
		readonly string _cancelText;
		readonly System.Action _cancel;
		AlertDialog _dialog;
		int _progressValue;

		public ProgressMessage(string caption, bool indeterminate, bool modal, string cancelText = null, System.Action cancel = null)
		{
			_caption = caption;
			Indeterminate = indeterminate;
			_cancelText = cancelText;
			_cancel = cancel;
		}

		public bool Indeterminate { get; set; }

		public int ProgressValue
		{
			get { return _progressValue; }
			set
			{
				_progressValue = value;
				// While Indeterminate is set the text stays "..." whatever the value; otherwise 42
				// shows as "42%". Before Show the dialog is null, so only the value is stored.
				FormStack.InvokeIfNeeded(() => _dialog?.SetMessage(Indeterminate ? "..." : value + "%"));
			}
		}

		public void Show()
		{
			FormStack.Invoke(() =>
			{
				var builder = new AlertDialog.Builder(FormStack.OwnerForm).SetTitle(_caption).SetMessage("...").SetCancelable(false);
				if (_cancel != null)
					builder.SetNegativeButton(_cancelText, (s, e) => _cancel());
				_dialog = builder.Show();
			});
		}

		public void Hide()
		{
			FormStack.Invoke(() => _dialog?.Dismiss());
		}
	}

	public static class Baloon
	{
		public static void ShowErrorAnyway(string text, int duration)
		{
			// Durations above 2000 ms give a long toast and others a short one; for example 3000
			// is Long and 2000 is Short.
			FormStack.InvokeIfNeeded(() => Toast.MakeText(FormStack.OwnerForm, text, duration > 2000 ? ToastLength.Long : ToastLength.Short).Show());
		}
	}
}
