/*
 * Runs the app as a child mono process against a private data folder and exposes its text
 * rendering to tests. Standard output and error are collected line by line into one buffer.
 * WaitFor polls that buffer from a mark and returns the screen block holding the text, while Send
 * moves the mark to the end so later waits match only new output. Tap and Type find numbered items
 * on the latest screen and send commands on standard input. Static helpers create data folders,
 * bases, files and free ports, and start the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace MobileSMARTS.Tests
{
	sealed class Terminal : IDisposable
	{
		/// <summary>
		/// NewData writes these into app/permissions so the app treats them as already granted.
		/// </summary>
		static readonly string[] Permissions = { "android.permission.WRITE_EXTERNAL_STORAGE", "android.permission.READ_PHONE_STATE", "android.permission.CAMERA" };
		readonly Process _process;
		readonly StringBuilder _output = new StringBuilder();
		/// <summary>
		/// Offset in _output where the next WaitFor starts searching.
		/// </summary>
		int _mark;

		public Terminal(string data, params string[] args)
		{
			Data = data;
			var launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mono.Android.exe");
			_process = new Process
			{
				StartInfo = new ProcessStartInfo("mono", "\"" + launcher + "\" --data \"" + data + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
				{
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
				},
			};
			// Both streams feed the same buffer, so log lines and screens interleave in arrival
			// order.
			_process.OutputDataReceived += (s, e) => Append(e.Data);
			_process.ErrorDataReceived += (s, e) => Append(e.Data);
			_process.Start();
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		public string Data { get; }

		public string MainPath
		{
			get { return Path.Combine(Data, "sdcard", "MobileSMARTS"); }
		}

		public string Output
		{
			get
			{
				// Handlers append on other threads, so every access to _output takes its lock.
				lock (_output)
					return _output.ToString();
			}
		}

		public string Log
		{
			get
			{
				var file = Path.Combine(MainPath, "Log", "MobileSMARTS.log");
				return File.Exists(file) ? File.ReadAllText(file) : "";
			}
		}

		public static string NewData(bool granted = true)
		{
			var data = Path.Combine(Path.GetTempPath(), "ms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(data, "app"));
			if (granted)
				File.WriteAllLines(Path.Combine(data, "app", "permissions"), Permissions);
			return data;
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			// Port 0 lets the system choose a port, and the port is released again before being
			// returned.
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public static Process StartServer(int port, string folder)
		{
			var server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileSMARTS.Server.exe") + "\" " + port + " \"" + folder + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			// Blocks on the server's first output line, which must be "listening".
			if (server.StandardOutput.ReadLine() != "listening")
				throw new InvalidOperationException("the server stand-in did not start");
			return server;
		}

		public static void Write(string data, string file, string text)
		{
			var path = Path.Combine(data, file);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		public static string AddBase(string data, string folder, string id, string configuration, string appTypeId = "MobileSMARTS.Warehouse")
		{
			// Returns the absolute base folder with its trailing slash, which BaseTests uses for
			// branding files.
			var path = "sdcard/MobileSMARTS/Documents/" + folder + "/";
			Write(data, path + "AppInstance.xml", "<AppInstanceInfo><Id>" + id + "</Id><Name>" + folder + "</Name><AppTypeId>" + appTypeId + "</AppTypeId></AppInstanceInfo>");
			if (configuration != null)
				Write(data, path + "Configuration.xml", configuration);
			return Path.Combine(data, path);
		}

		void Append(string line)
		{
			// null marks the end of a redirected stream.
			if (line == null)
				return;
			lock (_output)
				_output.Append(line).Append('\n');
		}

		public string WaitFor(string text, int seconds = 30)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < until)
			{
				lock (_output)
				{
					var all = _output.ToString();
					var index = all.IndexOf(text, _mark, StringComparison.Ordinal);
					if (index >= 0)
					{
						// The block runs from the last "== " header before the match, or the
						// buffer start, to the next blank line or the end. For "== Form\n##
						// Вход\n[1] Войти\n\n", WaitFor("] Войти") returns the first three lines.
						// The mark moves back to that header, so later waits can match anything on
						// the same screen.
						var start = Math.Max(all.LastIndexOf("== ", index, StringComparison.Ordinal), 0);
						var end = all.IndexOf("\n\n", index, StringComparison.Ordinal);
						_mark = start;
						return all.Substring(start, (end < 0 ? all.Length : end) - start);
					}
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException("'" + text + "' not shown:\n" + Output);
		}

		public void Send(string command)
		{
			lock (_output)
				_mark = _output.Length;
			_process.StandardInput.WriteLine(command);
			_process.StandardInput.Flush();
		}

		public int Item(string label)
		{
			var screen = WaitFor("] " + label);
			// Items render as "[n] label", where n is the index the tap command takes.
			return int.Parse(Regex.Match(screen, "\\[(\\d+)\\] " + Regex.Escape(label)).Groups[1].Value);
		}

		public void Tap(string label)
		{
			Send("tap " + Item(label));
		}

		public void Type(string label, string text)
		{
			var screen = WaitFor(label);
			// The field is the first "[n] [" after the label, which is the input box following its
			// caption.
			var field = Regex.Match(screen.Substring(screen.IndexOf(label, StringComparison.Ordinal)), "\\[(\\d+)\\] \\[").Groups[1].Value;
			Send("type " + field + " " + text);
		}

		public int WaitExit(int seconds = 30)
		{
			if (!_process.WaitForExit(seconds * 1000))
				throw new TimeoutException("still running:\n" + Output);
			// The untimed wait after the timed one lets the asynchronous output handlers finish
			// before ExitCode is read.
			_process.WaitForExit();
			return _process.ExitCode;
		}

		public void Dispose()
		{
			if (!_process.HasExited)
				_process.Kill();
			_process.WaitForExit();
		}
	}
}
