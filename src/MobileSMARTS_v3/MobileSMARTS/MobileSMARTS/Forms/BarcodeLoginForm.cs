/*
 * Signs a user in by name or id and password, whether typed or scanned, and stores the user in the
 * session. In force-auth mode the form only remembers the entered credentials and closes.
 * TryForceAuthSecondLogin later checks them once and clears the mode.
 */
using System;
using Android.Widget;
using Alnotor.CompactForms;

namespace Alnotor.Warehouse.Compact.Forms
{
	public class BarcodeLoginForm : Form
	{
		readonly EditText _login;
		readonly EditText _password;

		public BarcodeLoginForm()
		{
			Text = LR.Get("Вход");
			FormStack.Session["currentUser"] = null;
			AddLabel(LR.Get("Пользователь"));
			_login = AddEdit();
			AddLabel(LR.Get("Пароль"));
			_password = AddEdit();
			AcceptButton = AddButton(LR.Get("Войти"), () => TryLogin(_login.Text, _password.Text));
		}

		public static bool IsForceAuth { get; set; }
		public static string ForceAuthPwd { get; set; }
		static string ForceAuthLogin { get; set; }

		static User Find(string login, string password)
		{
			// Matches the id exactly or the name ignoring case. A null password is treated as
			// empty and is accepted either as stored or when its MD5 hash matches the stored value
			// ignoring case.
			var user = Environment.Users.Find(u => u.Id == login || string.Equals(u.Name, login, StringComparison.OrdinalIgnoreCase));
			if (user == null)
				return null;
			password = password ?? "";
			return user.Password == password || string.Equals(user.Password, MD5.GetHash(password), StringComparison.OrdinalIgnoreCase) ? user : null;
		}

		static bool Login(User user)
		{
			if (user == null)
				return false;
			FormStack.Session["currentUser"] = user;
			return true;
		}

		public static bool TryForceAuthSecondLogin()
		{
			if (!IsForceAuth || string.IsNullOrEmpty(ForceAuthLogin))
				return false;
			// The mode is cleared before the check, so the remembered credentials are tried only
			// once.
			IsForceAuth = false;
			return Login(Find(ForceAuthLogin, ForceAuthPwd));
		}

		public static bool TryAutologin()
		{
			var login = MainApp.Configuration["autologin"]["user"];
			return !string.IsNullOrEmpty(login) && Login(Find(login, MainApp.Configuration["autologin"]["password"]));
		}

		protected internal override void OnScan(string barcode)
		{
			_login.Text = barcode;
			// A scan logs in directly only when an empty password is accepted for the matched
			// user; otherwise it just fills the login box.
			if (Find(barcode, "") != null)
				TryLogin(barcode, "");
		}

		void TryLogin(string login, string password)
		{
			if (string.IsNullOrEmpty(login))
			{
				MessageBox.Show(LR.Get("Введите имя пользователя."), Text);
				return;
			}
			// In force-auth mode the credentials are not checked here; they are kept for
			// TryForceAuthSecondLogin.
			if (IsForceAuth)
			{
				ForceAuthLogin = login;
				ForceAuthPwd = password;
			}
			else if (!Login(Find(login, password)))
			{
				MessageBox.Show(LR.Get("Неверное имя пользователя или пароль."), Text);
				return;
			}
			Close();
		}
	}
}
