/*
 * Runs the server program's window through App, reading and pressing its controls and private
 * fields by name, and talks to its socket through Client to check the start options, the greeting
 * and simulator retries, client requests, stopping and restarting, and the saved flightplan
 * directory. Each test builds its own App and Client in using blocks, so the window and socket are
 * closed before the next test starts.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FsMovMapServer2.Tests
{
	public class ServerTests
	{
		public ServerTests()
		{
			// xUnit runs this before every test, and SimulatorTests sets this variable without
			// clearing it, so this reset keeps the server from finding a simulator here.
			Environment.SetEnvironmentVariable("SIMCONNECT_STATE", null);
		}

		[Fact]
		public void Start_ShowsQuickStartAndAddressesAndReadsItsOptions()
		{
			using (TempDir dir = new TempDir())
			using (App app = new App("/debug", "/dir=" + dir.Path, "/ap=7", "/ip=127.0.0.1")) {
				Assert.StartsWith("1. Choose", app.Invoke(() => ((Label)app["Label3"]).Text));
				Assert.Equal("127.0.0.1", app.Invoke(() => ((ListBox)app["ListBox2"]).SelectedItem));
				// The /dir path comes back with a trailing backslash added.
				Assert.Equal(dir.Path + "\\", app.Invoke(() => ((TextBox)app["tFplDir"]).Text));
				Assert.Equal(7, app["appfile"]);
				Assert.True((bool)app["debug"]);
				Assert.True(app.Invoke(() => ((Button)app["ButtonConnect"]).Enabled));
			}
		}

		[Fact]
		public void StartServer_GreetsClientsAndLooksForTheSimulatorEveryFiveSeconds()
		{
			using (App app = new App("/ip=127.0.0.1", "/start"))
			using (Client client = new Client()) {
				app.WaitLog("Waiting for a connection on 127.0.0.1...");
				Assert.Equal("[FMMS5]", client.Next("FMMS"));
				app.WaitLog("Client 127.0.0.1 connected as 0");
				DateTime first = DateTime.Now;
				// The first failed look is logged before `first` is taken, so the second one
				// should come about five seconds later; the range of 3 to 8 seconds allows for
				// timing slack.
				Wait.Until(() => app.Log.Count(line => line == "Flight Simulator not started, trying again...") == 2, "a second look for the simulator");
				Assert.InRange((DateTime.Now - first).TotalSeconds, 3, 8);
			}
		}

		[Fact]
		public void ClientRequests_SetRefreshRatesAndTypeAndLossIsReported()
		{
			using (App app = new App("/ip=127.0.0.1", "/start")) {
				System.Timers.Timer refresh = (System.Timers.Timer)app["tRefresh"];
				System.Timers.Timer aiRefresh = (System.Timers.Timer)app["tAIRefresh"];
				using (Client client = new Client()) {
					client.Next("FMMS");
					// Fields are refresh interval, AI traffic on (1) or off (0), and AI interval;
					// the next message with a 0 in the middle turns the AI timer off.
					client.Send("[SD{1000;1;2000}]");
					Wait.Until(() => refresh.Interval == 1000 && aiRefresh.Interval == 2000 && aiRefresh.Enabled, "the refresh rates");
					client.Send("[?C3]");
					Wait.Until(() => ((byte[])app["clientType"])[0] == 3, "the client type");
					client.Send("[SD{500;0;0}]");
					Wait.Until(() => refresh.Interval == 500 && !aiRefresh.Enabled, "AI traffic off");
				}
				// Disposing the client is what makes the server log the loss.
				app.WaitLog("Client 0 not connected");
			}
		}

		[Fact]
		public void ClientRequests_ManyOrMalformedOnesLeaveTheClientServed()
		{
			using (TempDir dir = new TempDir())
			using (App app = new App("/dir=" + dir.Path, "/ip=127.0.0.1", "/start"))
			using (Client client = new Client()) {
				client.Next("FMMS");
				// one message at a time, each sent once the one before it is taken
				byte[] types = (byte[])app["clientType"];
				// i % 2 + 1 alternates 2, 1, 2, …, so every message changes clientType[0], and
				// each wait can only pass once that message has been handled.
				for (int i = 1; i <= 50000; i++) {
					client.Send("[?C" + (i % 2 + 1) + "]");
					Assert.True(SpinWait.SpinUntil(() => types[0] == i % 2 + 1, 5000), "message " + i);
				}
				dir.File("broken.pln", "<SimBase.Document>");
				// Each bad or failing request is followed by a directory request, and the answer
				// must still start with the broken plan's name, so the connection is still being
				// served.
				foreach (string message in new[] { "[SD{fast;1;1000}]", "[SD{0;0;0}]", "[SD{1000}]", "[RF{missing}]", "[RF{broken}]" }) {
					client.Send(message);
					Thread.Sleep(200);
					client.Send("[RDN{}]");
					Assert.StartsWith("[DD{broken; ", client.Next("DD{"));
				}
			}
		}

		[Fact]
		public void StopServer_ClosesTheListenerAndStartServerListensAgain()
		{
			using (App app = new App("/ip=127.0.0.1", "/start")) {
				app.Press("Button2");
				app.WaitLog("Connection closed");
				Assert.True(app.Invoke(() => ((Button)app["ButtonConnect"]).Enabled && !((Button)app["Button2"]).Enabled));
				// Client throws SocketException when nothing is listening.
				Assert.Throws<SocketException>(() => new Client());
				app.Press("ButtonConnect");
				Wait.Until(() => app.Log.Count(line => line == "Waiting for a connection on 127.0.0.1...") == 2, "the server again");
				using (Client client = new Client()) {
					Assert.Equal("[FMMS5]", client.Next("FMMS"));
				}
			}
		}

		[Fact]
		public void FlightplanDirectory_IsKeptInTheSettingsWhenTheWindowCloses()
		{
			// Settings are reached by reflection, and Reload rereads what the closed window saved,
			// so the next App starts from the stored value.
			ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(FSMovMapServer2).Assembly.GetType("FsMovMapServer2.My.MySettingsProperty").GetProperty("Settings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			using (TempDir dir = new TempDir()) {
				using (App app = new App("/dir=" + dir.File("plans"), "/ip=127.0.0.1", "/start")) {
				}
				// Confirms the first window has fully closed before its settings are read.
				Assert.Throws<SocketException>(() => new Client());
				settings.Reload();
				using (App app = new App()) {
					Assert.Equal(dir.File("plans") + "\\", app.Invoke(() => ((TextBox)app["tFplDir"]).Text));
					// SelectedPath is set first, so accepting the dialog returns dir.Path. Unlike
					// /dir, this path is kept without a trailing backslash.
					app.Invoke(() => ((FolderBrowserDialog)app["fbd1"]).SelectedPath = dir.Path);
					app.Press("Button3");
					Wait.Answer(f => f.Text == "Browse For Folder", f => ((Button)f.AcceptButton).PerformClick());
					Wait.Until(() => app.Invoke(() => ((TextBox)app["tFplDir"]).Text) == dir.Path, "the selected directory");
				}
				settings.Reload();
				using (App app = new App()) {
					Assert.Equal(dir.Path, app.Invoke(() => ((TextBox)app["tFplDir"]).Text));
				}
			}
		}
	}
}
