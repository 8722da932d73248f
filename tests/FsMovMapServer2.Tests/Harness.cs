using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FsMovMapServer2.Tests
{
	// The program as its Main starts it, on a thread of its own, and its main window
	sealed class App : IDisposable
	{
		public readonly FSMovMapServer2 Form;
		private readonly Thread thread;

		// Mono's WinForms opens the X display once, and fails for good when that fails; as the connection to
		// Xvfb now and then fails at once here, the display is opened first, trying again
		static App()
		{
			MethodInfo open = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetMethod("GetInstance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			for (int tries = 1; ; tries++) {
				try {
					open.Invoke(null, null);
					return;
				} catch (TargetInvocationException) when (tries < 10) {
					Thread.Sleep(200);
				}
			}
		}

		public App(params string[] args)
		{
			thread = new Thread(() => typeof(FSMovMapServer2).Assembly.EntryPoint.Invoke(null, new object[] { args }));
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			Form = (FSMovMapServer2)Wait.ForForm(f => f is FSMovMapServer2 && f.IsHandleCreated);
			Wait.Until(() => Form.InvokeRequired, "the window's thread");
			// returns once the window has loaded; its server, started by a control that handles messages while it
			// loads, listens a moment later
			Invoke(() => 0);
			if (args.Contains("/start")) {
				Wait.Until(() => Log.Any(line => line.StartsWith("Waiting for a connection on")), "the server");
			}
		}

		public T Invoke<T>(Func<T> call)
		{
			return (T)Form.Invoke(call);
		}

		// A private or internal member of the main window
		public object this[string name] {
			get {
				return Wait.Member(Form, name);
			}
		}

		public string[] Log {
			get {
				return Invoke(() => ((ListBox)this["ListBox1"]).Items.Cast<object>().Select(o => o.ToString()).ToArray());
			}
		}

		public void WaitLog(string line)
		{
			Wait.Until(() => Log.Contains(line), "the log line " + line);
		}

		// Presses a button without waiting, as the dialogs it opens wait for an answer
		public void Press(string button)
		{
			Form.BeginInvoke(new Action(() => ((Button)this[button]).PerformClick()));
		}

		public void Dispose()
		{
			Wait.Until(() => ((byte[])this["clientState"]).All(state => state == 0), "the clients to be let go");
			Form.BeginInvoke(new Action(Form.Close));
			thread.Join(20000);
			// Mono closes a listening socket for good only once its accepting thread lets go of it
			Wait.Until(() => {
				try {
					new TcpClient("127.0.0.1", 11000).Close();
					return false;
				} catch (SocketException) {
					return true;
				}
			}, "the server's port to close");
		}
	}

	static class Wait
	{
		public static void Until(Func<bool> done, string what, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done()) {
				Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
				Thread.Sleep(50);
			}
		}

		public static object Member(object target, string name)
		{
			const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			PropertyInfo property = target.GetType().GetProperty(name, any);
			return property != null ? property.GetValue(target) : target.GetType().GetField(name, any).GetValue(target);
		}

		public static Form ForForm(Func<Form, bool> match)
		{
			Form found = null;
			Until(() => {
				try {
					found = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
				} catch (InvalidOperationException) {
				}
				return found != null;
			}, "a window");
			return found;
		}

		// Answers the modal window that matches, on its own thread
		public static void Answer(Func<Form, bool> match, Action<Form> answer)
		{
			Form form = ForForm(f => match(f) && f.Visible);
			form.Invoke(new Action(() => answer(form)));
		}
	}

	// A moving-map client on the server's port
	sealed class Client : IDisposable
	{
		private readonly TcpClient tcp = new TcpClient("127.0.0.1", 11000);
		private readonly List<byte> received = new List<byte>();
		private int position;

		public Client()
		{
			Thread reader = new Thread(() => {
				byte[] buffer = new byte[65536];
				try {
					int length;
					while ((length = tcp.GetStream().Read(buffer, 0, buffer.Length)) > 0) {
						lock (received) {
							received.AddRange(buffer.Take(length));
						}
					}
				} catch (Exception) {
				}
			});
			reader.IsBackground = true;
			reader.Start();
		}

		public byte[] Bytes {
			get {
				lock (received) {
					return received.ToArray();
				}
			}
		}

		public string Text {
			get {
				return Encoding.UTF8.GetString(Bytes);
			}
		}

		public void Send(string message)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			tcp.GetStream().Write(bytes, 0, bytes.Length);
		}

		// Waits for the next message that starts with [start and returns it whole
		public string Next(string start, int seconds = 20)
		{
			Regex message = new Regex(Regex.Escape("[" + start) + "[^\\]]*\\]");
			Match found = null;
			Wait.Until(() => (found = message.Match(Text, position)).Success, "the message [" + start, seconds);
			position = found.Index + found.Length;
			return found.Value;
		}

		public void Dispose()
		{
			tcp.Close();
		}
	}

	// A folder of its own for a test, deleted afterwards
	sealed class TempDir : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fmms-" + Guid.NewGuid().ToString("N"));

		public TempDir()
		{
			Directory.CreateDirectory(Path);
		}

		public string File(string name, string text = null)
		{
			string path = System.IO.Path.Combine(Path, name);
			if (text != null) {
				// written whole at once, as the simulator's stand-in may be reading it
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
				System.IO.File.WriteAllText(path + ".new", text);
				if (System.IO.File.Exists(path)) {
					System.IO.File.Replace(path + ".new", path, null);
				} else {
					System.IO.File.Move(path + ".new", path);
				}
			}
			return path;
		}

		public void Dispose()
		{
			Directory.Delete(Path, true);
		}
	}
}
