/*
 * Drives the running server through its controls to check the two airport-list features end to
 * end. The first test writes two .bgl files and a scenery.cfg into a temporary simulator folder
 * and answers the dialogs that list creation opens. It then compares the aplist*.xml files it
 * finds with the airport strings, which serve both as input to Bgl and as the expected output. The
 * second test puts an aplist0.xml in the working directory and checks that a connected client
 * receives it zipped between the [+APL] and [!APL] markers. Both change the current directory and
 * restore it in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;

namespace FsMovMapServer2.Tests
{
	public class AirportListTests
	{
		/// <summary>
		/// Space-separated fields: ICAO, name, latitude, longitude, altitude in feet, runway count,
		/// then one runway's '/'-joined fields, of which Bgl writes the two ends, the surface, the
		/// length in feet and the localizer ident.
		/// </summary>
		private const string Frankfurt = "EDDF Frankfurt 50.0333 8.5706 364 1 7C/25C/Asphalt/13123/IFRA/110.30/70///-1";
		private const string Munich = "EDDM Munich 48.3538 11.7861 1486 1 8L/26R/Concrete/13123///-1///-1";
		private const string Zurich = "LSZH Zurich 47.4647 8.5492 1417 1 14/32/Asphalt/10827///-1///-1";

		public AirportListTests()
		{
			// With SIMCONNECT_STATE cleared, the SimConnect stub's constructor throws, so each
			// test starts with no simulator connected.
			Environment.SetEnvironmentVariable("SIMCONNECT_STATE", null);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CreateAirportList_ListsTheAirportsOfTheScenery(bool quick)
		{
			using (TempDir dir = new TempDir()) {
				// Zurich sits only in the Addon Scenery area that scenery.cfg adds, which is why
				// the quick run, which selects rB2, is expected to list Frankfurt and Munich
				// alone.
				File.WriteAllBytes(dir.File("sim/Scenery/0601/APX47110.bgl", ""), Bgl("IFRA", Frankfurt, Munich));
				File.WriteAllBytes(dir.File("sim/Addon Scenery/scenery/LSZH.bgl", ""), Bgl(null, Zurich));
				dir.File("sim/scenery.cfg", "[General]\r\nTitle=FS World\r\n\r\n[Area.001]\r\nTitle=Default\r\nLocal=Scenery\\0601\r\nActive=TRUE\r\n\r\n" +
					"[Area.002]\r\nTitle=Addon\r\nLocal=Addon Scenery\r\nActive=TRUE\r\n");
				// The run must delete this old aplist9.xml, while the xml in a subfolder, whose
				// name does not match, must survive.
				string stale = dir.File("work/aplist9.xml", "<old/>");
				string other = dir.File("work/plans/route.xml", "<route/>");
				string folder = Directory.GetCurrentDirectory();
				Directory.SetCurrentDirectory(dir.File("work"));
				try {
					using (App app = new App(quick ? new string[0] : new[] { "/ap=1" })) {
						app.Invoke(() => ((FolderBrowserDialog)app["fbd1"]).SelectedPath = dir.File("sim"));
						app.Invoke(() => ((OpenFileDialog)app["ofdScenery"]).FileName = dir.File("sim/scenery.cfg"));
						app.Press("Button4");
						// The answers follow the order in which the program opens the dialogs:
						// mode choice, folder browser, the scenery.cfg picker in the full run
						// only, and the upload question, answered No.
						Wait.Answer(f => f is Dialog2, f => {
							((RadioButton)Wait.Member(f, quick ? "rB2" : "rB1")).Checked = true;
							((Button)f.AcceptButton).PerformClick();
						});
						Wait.Answer(f => f.Text == "Browse For Folder", f => ((Button)f.AcceptButton).PerformClick());
						if (!quick) {
							Wait.Answer(f => f.Text == "Select Scenery.cfg", f => ((Button)f.AcceptButton).PerformClick());
						}
						Wait.Answer(f => f.Text == "Upload Airport List", f => f.DialogResult = DialogResult.No);
						app.WaitLog("Airport List created!");
						Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is progressForm);
					}
				} finally {
					Directory.SetCurrentDirectory(folder);
				}
				Assert.False(File.Exists(stale));
				Assert.True(File.Exists(other));
				string[] lists = Directory.GetFiles(dir.File("work"), "aplist*.xml");
				Assert.Equal(quick ? 1 : 4, lists.Length);
				// Each Airport element is rebuilt into the form of the constants, with Lat and Lon
				// rounded to four decimals so that the scaled integers in the .bgl read back
				// equal; sorting makes the order of files and records irrelevant.
				string[] airports = lists.SelectMany(list => XDocument.Load(list).Root.Elements("Airport")).Select(airport => string.Join(" ",
					airport.Element("ICAO").Value, airport.Element("Name").Value,
					double.Parse(airport.Element("Lat").Value, CultureInfo.InvariantCulture).ToString("F4", CultureInfo.InvariantCulture),
					double.Parse(airport.Element("Lon").Value, CultureInfo.InvariantCulture).ToString("F4", CultureInfo.InvariantCulture),
					airport.Element("Alt").Value, airport.Element("Rwys").Value,
					string.Join("/", airport.Element("Rwy").Elements().Select(e => e.Value)))).OrderBy(a => a).ToArray();
				Assert.Equal(quick ? new[] { Frankfurt, Munich } : new[] { Frankfurt, Munich, Zurich }, airports);
			}
		}

		[Fact]
		public void TransferAirportList_SendsTheZippedListToTheClients()
		{
			using (TempDir dir = new TempDir()) {
				string list = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><AirportList><Airport><ICAO>EDDF</ICAO></Airport></AirportList>";
				dir.File("aplist0.xml", list);
				string folder = Directory.GetCurrentDirectory();
				Directory.SetCurrentDirectory(dir.Path);
				try {
					using (App app = new App("/ip=127.0.0.1", "/start"))
					using (Client client = new Client()) {
						client.Next("FMMS");
						app.Press("Button5");
						client.Next("+APL");
						client.Next("!APL", 30);
						byte[] bytes = client.Bytes;
						// Adding 6 skips the bytes of "[+APL]" itself, so the zip is read from
						// exactly the bytes between the two markers.
						int start = Find(bytes, "[+APL]") + 6;
						using (ZipFile zip = ZipFile.Read(new MemoryStream(bytes, start, Find(bytes, "[!APL]") - start)))
						using (MemoryStream entry = new MemoryStream()) {
							Assert.Equal(new[] { "aplist0.xml" }, zip.EntryFileNames);
							zip["aplist0.xml"].Extract(entry);
							Assert.Equal(list, Encoding.UTF8.GetString(entry.ToArray()));
						}
					}
				} finally {
					Directory.SetCurrentDirectory(folder);
				}
			}
		}

		private static int Find(byte[] bytes, string text)
		{
			byte[] pattern = Encoding.ASCII.GetBytes(text);
			// Returns the first offset where the ASCII bytes of text begin; First throws if they
			// never occur, which fails the test.
			return Enumerable.Range(0, bytes.Length).First(i => bytes.Skip(i).Take(pattern.Length).SequenceEqual(pattern));
		}

		// ICAO idents as .bgl files hold them: base 38, digits from 2 and letters from 12
		private static uint Ident(string ident)
		{
			// Example: EDDF maps E, D, D, F to 16, 15, 15, 17, giving ((16*38+15)*38+15)*38+17 =
			// 900199. Only digits and capital letters map correctly, and four characters stay
			// below 38^4 = 2085136, so the callers' shift by 5 still fits a uint.
			return ident.Aggregate(0u, (value, c) => value * 38 + (uint)(char.IsDigit(c) ? c - '0' + 2 : c - 'A' + 12));
		}

		// A .bgl file in the layout that CheckFile and ProcessThread read: the header, an ILS section (0x13) with
		// the localizer given, at 110.30 MHz heading 70, and an airport section (0x3) with the airports, written
		// as they are listed, each with one runway whose first end has that localizer
		private static byte[] Bgl(string localizer, params string[] airports)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter bgl = new BinaryWriter(stream);
			// The two section headers of five ints fill bytes 56 to 96, and their fourth values,
			// 96 and 112, point to the two subsection headers of four ints that follow, each
			// holding a record count and the offset of its records; they end at 128, where the ILS
			// record goes.
			int ils = 128;
			// Without a localizer the ILS subsection counts 0 records and the airports start at
			// 128 instead of after the 0x38-byte ILS record.
			int records = localizer == null ? ils : ils + 0x38;
			bgl.Write((ushort)0x0201);
			bgl.Write((ushort)0x1992);
			stream.Position = 20;
			bgl.Write(2);
			stream.Position = 56;
			foreach (int[] header in new[] { new[] { 0x13, 0, 1, 96, 0 }, new[] { 0x3, 0, 1, 112, 0 }, new[] { 0, localizer == null ? 0 : 1, ils, 0 }, new[] { 0, airports.Length, records, 0 } }) {
				foreach (int value in header) {
					bgl.Write(value);
				}
			}
			if (localizer != null) {
				bgl.Write((ushort)0x13);
				bgl.Write(0x38);
				bgl.Write((byte)4);
				stream.Position = ils + 0x14;
				bgl.Write(110300000);
				stream.Position = ils + 0x1C;
				bgl.Write(70f);
				bgl.Write(Ident(localizer) << 5);
				stream.Position = ils + 0x28;
				bgl.Write((ushort)0x14);
				bgl.Write(0x10);
			}
			foreach (string airport in airports) {
				// "ICAO Name lat lon alt 1 end1/end2/surface/..." as the list shows it, in meters here
				string[] field = airport.Split(' ');
				string[] runway = field[6].Split('/');
				byte[] name = Encoding.ASCII.GetBytes(field[1] + "\0");
				int size = 0x34 + 6 + name.Length + 0x28;
				stream.Position = records;
				bgl.Write((ushort)0x3C);
				bgl.Write(size);
				bgl.Write((byte)1);
				stream.Position = records + 0xC;
				bgl.Write((uint)((double.Parse(field[3], CultureInfo.InvariantCulture) + 180) / 4.470348358154297E-07));
				bgl.Write((uint)((90 - double.Parse(field[2], CultureInfo.InvariantCulture)) / 3.3527612686157227E-07));
				// Feet become thousandths of a meter: Frankfurt's 364 ft / 3.2808399 = 110.947 m,
				// written as 110947.
				bgl.Write((uint)Math.Round(int.Parse(field[4]) / 3.2808399 * 1000));
				stream.Position = records + 0x28;
				bgl.Write(Ident(field[0]) << 5);
				stream.Position = records + 0x34;
				bgl.Write((ushort)0x19);
				bgl.Write(6 + name.Length);
				bgl.Write(name);
				int block = (int)stream.Position;
				bgl.Write((ushort)4);
				bgl.Write(0x28);
				// Only Asphalt gets a code (4); every other surface, Concrete included, is written
				// as 0, so the expected Munich string requires 0 to read back as Concrete.
				bgl.Write((ushort)(runway[2] == "Asphalt" ? 4 : 0));
				foreach (string end in new[] { runway[0], runway[1] }) {
					// An end is its number plus the index of its letter in " LRC": 7C gives 7 and
					// 3, 26R gives 26 and 2, 14 gives 14 and 0.
					bgl.Write(byte.Parse(end.TrimEnd('L', 'R', 'C')));
					bgl.Write((byte)" LRC".IndexOf(char.IsLetter(end.Last()) ? end.Last() : ' '));
				}
				bgl.Write(runway[4] == "" ? 0 : Ident(runway[4]));
				stream.Position = block + 0x20;
				// Length in feet is stored as meters: 13123 / 3.2808399 is about 3999.9.
				bgl.Write((float)(int.Parse(runway[3]) / 3.2808399));
				bgl.Write(0f);
				// Each record is 0x34 bytes plus the name record plus 0x28 for the runway; for
				// Frankfurt, whose name with its terminator is 10 bytes, that is 52 + 16 + 40 =
				// 108.
				records += size;
			}
			return stream.ToArray();
		}
	}
}
