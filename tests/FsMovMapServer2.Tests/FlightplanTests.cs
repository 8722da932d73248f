/*
 * Checks the flightplan features through the client protocol and the import button. The server
 * must list the .pln files of the /dir folder by name or newest first, send one by name while
 * refusing a path that leaves that folder, and turn imported .pln files and both .rte route texts
 * into one [FP{idents§latitudes§longitudes}] message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FsMovMapServer2.Tests
{
	public class FlightplanTests
	{
		// From Frankfurt (north, east) to Santiago (south, west)
		public const string Plan = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<SimBase.Document Type=\"AceXML\" version=\"1,0\"><FlightPlan.FlightPlan>" +
			"<ATCWaypoint id=\"EDDF\"><ATCWaypointType>Airport</ATCWaypointType><WorldPosition>N50° 1' 59.90\",E8° 34' 13.64\",+000364.00</WorldPosition></ATCWaypoint>" +
			"<ATCWaypoint id=\"SCEL\"><ATCWaypointType>Airport</ATCWaypointType><WorldPosition>S33° 23' 34.00\",W70° 47' 8.00\",+001555.00</WorldPosition></ATCWaypoint>" +
			"</FlightPlan.FlightPlan></SimBase.Document>";
		/// <summary>
		/// Degrees, minutes and seconds become decimal degrees, with S and W negative: 50° 1'
		/// 59.90" is 50 + 1/60 + 59.90/3600 = 50.0333056, and S33° 23' 34.00" is -33.3927778.
		/// </summary>
		public const string PlanMessage = "[FP{EDDF;SCEL§50.0333056;-33.3927778§8.5704556;-70.7855556}]";

		private const string Pmdg = "PMDG route\n\n2\n\nEDDF\n1\nDIRECT\n1 N 50.0333060 E 8.5704560 364\n\nSCEL\n1\nDIRECT\n1 S 33.3927780 W 70.7855560 1555\n\n\n";
		private const string LevelD = "H,EDDF,EDDM,0\nW,ASKIK,0,0,49.1234567,10.1234567,0\n";

		public FlightplanTests()
		{
			Environment.SetEnvironmentVariable("SIMCONNECT_STATE", null);
		}

		[Fact]
		public void ListFlightplans_ByNameOrNewestFirstWithTheirDates()
		{
			using (TempDir dir = new TempDir())
			using (App app = new App("/dir=" + dir.Path, "/ip=127.0.0.1", "/start"))
			using (Client client = new Client()) {
				client.Send("[RDN{}]");
				// With no .pln in the folder the list is the single entry _zero_.
				Assert.Equal("[DD{_zero_}]", client.Next("DD{"));
				DateTime older = new DateTime(2026, 1, 2, 3, 4, 5);
				DateTime newer = new DateTime(2026, 5, 6, 7, 8, 9);
				File.SetLastWriteTime(dir.File("A.pln", Plan), older);
				File.SetLastWriteTime(dir.File("B.pln", Plan), newer);
				client.Send("[RDN{}]");
				// Each entry is the name without extension, "; " and the last write time in the
				// current culture's DateTime format, joined by §; RDN sorts by name and RDD puts
				// the newest first.
				Assert.Equal("[DD{A; " + older + "§B; " + newer + "}]", client.Next("DD{"));
				client.Send("[RDD{}]");
				Assert.Equal("[DD{B; " + newer + "§A; " + older + "}]", client.Next("DD{"));
			}
		}

		[Fact]
		public void RequestFlightplan_SendsItAndRefusesOneOutsideTheDirectory()
		{
			using (TempDir dir = new TempDir()) {
				dir.File("plans/EDDF-SCEL.pln", Plan);
				dir.File("outside.pln", Plan);
				using (App app = new App("/dir=" + dir.File("plans"), "/ip=127.0.0.1", "/start"))
				using (Client client = new Client()) {
					client.Send("[RF{EDDF-SCEL}]");
					Assert.Equal(PlanMessage, client.Next("FP{"));
					client.Send("[RF{../outside}]");
					app.WaitLog("Flightplan outside of flightplan directory not loaded");
				}
			}
		}

		[Fact]
		public void ImportFlightplan_SendsPlnPmdgAndLevelDPlansAndRefusesOtherFiles()
		{
			using (TempDir dir = new TempDir())
			using (App app = new App("/ip=127.0.0.1", "/start"))
			using (Client client = new Client()) {
				Import(app, dir.File("plan.pln", Plan));
				Assert.Equal(PlanMessage, client.Next("FP{"));
				Import(app, dir.File("pmdg.rte", Pmdg));
				Assert.Equal("[FP{EDDF;SCEL§50.0333060;-33.3927780§8.5704560;-70.7855560}]", client.Next("FP{"));
				Import(app, dir.File("leveld.rte", LevelD));
				// The LevelD text gives coordinates only for ASKIK, so the expected values for
				// EDDF and EDDM must come from the program itself.
				Assert.Equal("[FP{EDDF;ASKIK;EDDM§50.0333060;49.1234567;48.3537830§8.5704560;10.1234567;11.7860860}]", client.Next("FP{"));
				// The content is the same valid Plan, so only the .txt extension causes the
				// refusal.
				Import(app, dir.File("plan.txt", Plan));
				app.WaitLog("No suitable flightplan loaded");
			}
		}

		private static void Import(App app, string file)
		{
			app.Invoke(() => ((OpenFileDialog)app["OpenFileDialog1"]).FileName = file);
			app.Press("Button1");
			// Accepting the chooser confirms the FileName set before Button1 was pressed.
			Wait.Answer(f => f.Text == "Please choose a flightplan...", f => ((Button)f.AcceptButton).PerformClick());
		}
	}
}
