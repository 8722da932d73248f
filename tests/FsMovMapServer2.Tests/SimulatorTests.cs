/*
 * Writes simulator state into the file named by SIMCONNECT_STATE and checks what the server sends
 * clients from it. The server connects when the file appears and sends user aircraft data at the
 * refresh rate, along with airborne and grounded AI traffic and an activated flightplan. The last
 * test runs the program as its own process, because removing the file ends it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace FsMovMapServer2.Tests
{
	/// <summary>
	/// Section numbers in World become the object ids in traffic messages, 2 and 3 below.
	/// </summary>
	public class SimulatorTests
	{
		// The user aircraft, an airborne and a grounded aircraft near it, and one far away
		public const string World = "[1]\nIS USER SIM=1\nATC ID=D-EUSR\nATC AIRLINE=Private\nATC MODEL=C172\nATC FLIGHT NUMBER=12\n" +
			"AI TRAFFIC FROMAIRPORT=EDDF\nAI TRAFFIC TOAIRPORT=EDDM\nPlane Latitude=50.0333\nPlane Longitude=8.5706\n" +
			"PLANE ALT ABOVE GROUND=1000.4\nPlane Altitude=1200.4\nPLANE HEADING DEGREES TRUE=250.5\nPLANE HEADING DEGREES MAGNETIC=248.25\n" +
			"AIRSPEED INDICATED=95.4\nGROUND VELOCITY=101.6\nMAGVAR=2.2\nGPS IS ACTIVE FLIGHT PLAN=1\nGPS WP DISTANCE=18520\n" +
			"GPS WP BEARING=90.4\nGPS WP NEXT ID=DF123\nAMBIENT WIND VELOCITY=12.4\nAMBIENT WIND DIRECTION=270.4\n" +
			"[2]\nATC ID=D-AIPA\nATC AIRLINE=Lufthansa\nATC MODEL=A320\nATC FLIGHT NUMBER=400\nAI TRAFFIC FROMAIRPORT=EDDF\n" +
			"AI TRAFFIC TOAIRPORT=EGLL\nPlane Latitude=50.2\nPlane Longitude=8.7\nPlane Altitude=9000\nPLANE HEADING DEGREES TRUE=300\n" +
			"PLANE HEADING DEGREES MAGNETIC=298\nAIRSPEED INDICATED=250\n" +
			"[3]\nATC ID=D-AIPB\nATC AIRLINE=Lufthansa\nATC MODEL=A321\nATC FLIGHT NUMBER=401\nPlane Latitude=50.03\n" +
			"Plane Longitude=8.56\nPlane Altitude=364\nPLANE HEADING DEGREES TRUE=70\nPLANE HEADING DEGREES MAGNETIC=68\nSIM ON GROUND=1\n" +
			"[4]\nATC ID=VH-OQA\nPlane Latitude=-33.9\nPlane Longitude=151.2\n";

		[Fact]
		public void SimulatorStartedLater_IsConnectedAndUserAircraftSentAtTheRefreshRate()
		{
			using (TempDir dir = new TempDir()) {
				Environment.SetEnvironmentVariable("SIMCONNECT_STATE", dir.File("world.txt"));
				using (App app = new App("/ip=127.0.0.1", "/start"))
				using (Client client = new Client()) {
					app.WaitLog("Flight Simulator not started, trying again...");
					dir.File("world.txt", World);
					app.WaitLog("Simulator connected");
					client.Send("[SD{500;0;0}]");
					// The expected values trace back to World: altitude 1200.4 becomes 1200, IAS
					// 95.4 becomes 95, ground speed 101.6 becomes 102, true heading 250.5 becomes
					// 250.50, and GPS distance 18520 m becomes 10 (nautical miles). Hdg carries
					// the magnetic heading, 248.25.
					Assert.Equal("[LD{Lat;Lon;Hdg;Alt;IAS;True;MVar;GS;AOG;wspeed;wdir;GPSDirTo;GPSFp;NavID;GPSDist;GPSBear}" +
						"50.0333§8.5706§248.25§1200§95§250.50§2.2§102§1000§12§270§False§True§DF123§10§90]", client.Next("LD{"));
					// Two more updates at 500 ms take about one second, checked within 0.5 to 2.5
					// seconds.
					DateTime first = DateTime.Now;
					client.Next("LD{");
					client.Next("LD{");
					Assert.InRange((DateTime.Now - first).TotalSeconds, 0.5, 2.5);
				}
			}
		}

		[Fact]
		public void AiTraffic_SendsAirborneWithUserAircraftAndGroundTrafficInRange()
		{
			using (TempDir dir = new TempDir()) {
				Environment.SetEnvironmentVariable("SIMCONNECT_STATE", dir.File("world.txt", World));
				using (App app = new App("/ip=127.0.0.1", "/start"))
				using (Client client = new Client()) {
					client.Next("FMMS");
					client.Send("[SD{1000;1;2000}]");
					// Only D-AIPA is airborne and in range, and VH-OQA is never sent. Coordinates
					// get seven decimals, and the destination comes before the origin.
					Assert.Equal("[TR{1}2§D-AIPA§Lufthansa§A320§50.2000000§8.7000000§300§298§9000§250§400§EGLL§EDDF]", client.Next("TR{"));
					Assert.Equal("[UD{D-EUSR§Private§C172§12§EDDM§EDDF}]", client.Next("UD{"));
					// D-AIPB has no airspeed or airports in World, so those fields are 0 and
					// empty.
					Assert.Equal("[TG{1}3§D-AIPB§Lufthansa§A321§50.0300000§8.5600000§70§68§364§0§401§§]", client.Next("TG{"));
				}
			}
		}

		[Fact]
		public void FlightplanActivated_IsLoadedAndSent()
		{
			using (TempDir dir = new TempDir()) {
				Environment.SetEnvironmentVariable("SIMCONNECT_STATE", dir.File("world.txt", World));
				using (App app = new App("/ip=127.0.0.1", "/start"))
				using (Client client = new Client()) {
					app.WaitLog("Simulator connected");
					// A FlightPlanActivated line pointing at a plan written from
					// FlightplanTests.Plan is put in front of the world.
					dir.File("world.txt", "FlightPlanActivated=" + dir.File("active.pln", FlightplanTests.Plan) + "\n" + World);
					app.WaitLog("Flightplan activated");
					Assert.Equal(FlightplanTests.PlanMessage, client.Next("FP{"));
				}
			}
		}

		[Fact]
		public void SimulatorClosed_EndsTheProgram()
		{
			using (TempDir dir = new TempDir()) {
				ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FsMovMapServer2.exe") + "\" /ip=127.0.0.1 /start");
				start.UseShellExecute = false;
				start.WorkingDirectory = dir.Path;
				start.EnvironmentVariables["SIMCONNECT_STATE"] = dir.File("world.txt", World);
				// The filter lets the first two failures retry. A third failure is thrown.
				for (int tries = 1; ; tries++) {
					using (Process program = Process.Start(start)) {
						Client client = null;
						try {
							try {
								Wait.Until(() => {
									try {
										client = new Client();
									} catch (SocketException) {
									}
									// If the program exits first, client stays null, and the Next
									// call throws into the retry filter.
									return client != null || program.HasExited;
								}, "the program's server");
								client.Next("LD{", 10);
							} catch (Exception) when (tries < 3) {
								// started by the test host, the program now and then fails to open its display or to
								// take the simulator's messages: it is started again
								continue;
							}
							// Deleting the state file closes the simulator, and the program must
							// then exit with code 0 within 20 seconds.
							File.Delete(dir.File("world.txt"));
							Assert.True(program.WaitForExit(20000));
							Assert.Equal(0, program.ExitCode);
							return;
						} finally {
							if (client != null) {
								client.Dispose();
							}
							if (!program.HasExited) {
								program.Kill();
							}
						}
					}
				}
			}
		}
	}
}
