// A stand-in for the flight simulator's managed SimConnect client library, not the simulator's own:
// no simulator runs here. It holds only the members that FsMovMapServer2 calls.
//
// The simulated world is the text file named by the environment variable SIMCONNECT_STATE. It holds
// sections [N], one aircraft each with object id N, of lines "DATUM NAME=value" keyed by the datum
// names that the program registers (a missing one is zero or empty; IS USER SIM=1 marks the user
// aircraft), and, outside the sections, an optional line FlightPlanActivated=path of a .pln.
// Without that file no simulator runs and the constructor throws. Each request reads the file again:
// a new FlightPlanActivated raises that event, its removal FlightPlanDeactivated, and a missing file Quit.
// Messages are queued, and the user message id is posted to the window given, whose DefWndProc calls
// ReceiveMessage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LockheedMartin.Prepar3D.SimConnect
{
	public enum SIMCONNECT_DATATYPE
	{
		INT32,
		FLOAT64,
		STRING8,
		STRING32,
		STRING64,
		STRING256
	}

	public enum SIMCONNECT_SIMOBJECT_TYPE
	{
		USER,
		AIRCRAFT
	}

	public enum SIMCONNECT_PERIOD
	{
		ONCE
	}

	public enum SIMCONNECT_DATA_REQUEST_FLAG
	{
		DEFAULT
	}

	public class SIMCONNECT_RECV
	{
	}

	public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
	{
	}

	public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
	{
		public uint dwException;
	}

	public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
	{
	}

	public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
	{
		public string szFileName;
	}

	public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
	{
		public string szString;
	}

	public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
	{
		public uint dwRequestID;
		public uint dwObjectID;
		public object[] dwData;
	}

	public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA
	{
	}

	public class SimConnect : IDisposable
	{
		public const uint SIMCONNECT_UNUSED = uint.MaxValue;

		public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
		public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
		public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);
		public delegate void RecvEventFilenameEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data);
		public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
		public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);
		public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);

		public event RecvOpenEventHandler OnRecvOpen;
		public event RecvQuitEventHandler OnRecvQuit;
		public event RecvEventEventHandler OnRecvEvent;
		public event RecvEventFilenameEventHandler OnRecvEventFilename;
		public event RecvExceptionEventHandler OnRecvException;
		public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
		public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;

		private const double EarthRadius = 6371000.0;

		// Mono's WinForms delivers a message posted through its internal XplatUI to the window's DefWndProc
		private static readonly Type Msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
		private static readonly MethodInfo PostMessage = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), Msg, typeof(IntPtr), typeof(IntPtr) }, null);

		private readonly string statePath;
		private readonly IntPtr hWnd;
		private readonly uint userEvent;
		private readonly Queue<Action> messages = new Queue<Action>();
		private readonly Dictionary<int, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>> definitions = new Dictionary<int, List<KeyValuePair<string, SIMCONNECT_DATATYPE>>>();
		private readonly Dictionary<int, Type> structs = new Dictionary<int, Type>();
		private readonly HashSet<string> systemEvents = new HashSet<string>();
		private string flightPlan;
		private bool quit;

		/// <summary>
		/// hEventHandle is never signalled in this stub; messages arrive only through the posted
		/// window message, whereas SimConnect signals that handle whenever a message is waiting.
		/// </summary>
		public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
		{
			statePath = Environment.GetEnvironmentVariable("SIMCONNECT_STATE");
			if (string.IsNullOrEmpty(statePath) || ReadWorld(out flightPlan) == null) {
				throw new COMException("No simulator is running");
			}
			this.hWnd = hWnd;
			userEvent = UserEventWin32;
			Post(() => OnRecvOpen?.Invoke(this, new SIMCONNECT_RECV_OPEN()));
		}

		/// <summary>
		/// UnitsName, fEpsilon and DatumID are ignored here, so each value goes out exactly as
		/// written in the state file, whereas SimConnect converts each datum into the units named.
		/// </summary>
		public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
		{
			List<KeyValuePair<string, SIMCONNECT_DATATYPE>> datums;
			if (!definitions.TryGetValue(Convert.ToInt32(DefineID), out datums)) {
				datums = new List<KeyValuePair<string, SIMCONNECT_DATATYPE>>();
				definitions[Convert.ToInt32(DefineID)] = datums;
			}
			datums.Add(new KeyValuePair<string, SIMCONNECT_DATATYPE>(DatumName, DatumType));
		}

		public void RegisterDataDefineStruct<T>(Enum dwID)
		{
			structs[Convert.ToInt32(dwID)] = typeof(T);
		}

		/// <summary>
		/// EventID is dropped, so the events this stub raises carry no event id, unlike SimConnect,
		/// which reports the subscribed id with every event it sends.
		/// </summary>
		public void SubscribeToSystemEvent(Enum EventID, string SystemEventName)
		{
			systemEvents.Add(SystemEventName);
		}

		// USER answers with the user aircraft, AIRCRAFT with every aircraft within the radius of it
		public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
		{
			lock (messages) {
				SortedDictionary<uint, Dictionary<string, string>> world = Refresh();
				Dictionary<string, string> user = null;
				foreach (Dictionary<string, string> aircraft in world.Values) {
					if (Value(aircraft, "IS USER SIM") == 1) {
						user = aircraft;
					}
				}
				foreach (KeyValuePair<uint, Dictionary<string, string>> aircraft in world) {
					if (user != null && (type == SIMCONNECT_SIMOBJECT_TYPE.USER ? aircraft.Value == user : Distance(user, aircraft.Value) <= dwRadiusMeters)) {
						SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data = new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE();
						data.dwRequestID = Convert.ToUInt32(RequestID);
						data.dwObjectID = aircraft.Key;
						data.dwData = new object[] { Fill(Convert.ToInt32(DefineID), aircraft.Value) };
						Post(() => OnRecvSimobjectDataBytype?.Invoke(this, data));
					}
				}
			}
		}

		public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
		{
			lock (messages) {
				Dictionary<string, string> aircraft;
				if (Refresh().TryGetValue(ObjectID, out aircraft)) {
					SIMCONNECT_RECV_SIMOBJECT_DATA data = new SIMCONNECT_RECV_SIMOBJECT_DATA();
					data.dwRequestID = Convert.ToUInt32(RequestID);
					data.dwObjectID = ObjectID;
					data.dwData = new object[] { Fill(Convert.ToInt32(DefineID), aircraft) };
					Post(() => OnRecvSimobjectData?.Invoke(this, data));
				}
			}
		}

		/// <summary>
		/// This stub never answers the request; it only rereads the file. SimConnect replies to a
		/// system state request with a SIMCONNECT_RECV_SYSTEM_STATE message that holds the state
		/// asked for.
		/// </summary>
		public void RequestSystemState(Enum RequestID, string szState)
		{
			lock (messages) {
				Refresh();
			}
		}

		// Raises every queued message in order, those queued while it runs included
		public void ReceiveMessage()
		{
			while (true) {
				Action message;
				lock (messages) {
					if (messages.Count == 0) {
						return;
					}
					message = messages.Dequeue();
				}
				message();
			}
		}

		/// <summary>
		/// Only the queue is emptied here, while SimConnect's Dispose closes the connection to the
		/// simulator.
		/// </summary>
		public void Dispose()
		{
			lock (messages) {
				messages.Clear();
			}
		}

		private void Post(Action message)
		{
			lock (messages) {
				messages.Enqueue(message);
			}
			PostMessage.Invoke(null, new object[] { hWnd, Enum.ToObject(Msg, userEvent), IntPtr.Zero, IntPtr.Zero });
		}

		// Reads the world again and queues the events that its changes raise
		private SortedDictionary<uint, Dictionary<string, string>> Refresh()
		{
			string plan;
			SortedDictionary<uint, Dictionary<string, string>> world = ReadWorld(out plan);
			if (world == null) {
				if (!quit) {
					quit = true;
					Post(() => OnRecvQuit?.Invoke(this, new SIMCONNECT_RECV()));
				}
				return new SortedDictionary<uint, Dictionary<string, string>>();
			}
			if (plan != flightPlan) {
				if (plan != "" && systemEvents.Contains("FlightPlanActivated")) {
					SIMCONNECT_RECV_EVENT_FILENAME data = new SIMCONNECT_RECV_EVENT_FILENAME();
					data.szFileName = plan;
					Post(() => OnRecvEventFilename?.Invoke(this, data));
				} else if (plan == "" && systemEvents.Contains("FlightPlanDeactivated")) {
					Post(() => OnRecvEvent?.Invoke(this, new SIMCONNECT_RECV_EVENT()));
				}
				flightPlan = plan;
			}
			return world;
		}

		private SortedDictionary<uint, Dictionary<string, string>> ReadWorld(out string plan)
		{
			plan = "";
			string[] lines;
			try {
				lines = File.ReadAllLines(statePath);
			} catch (IOException) {
				return null;
			}
			SortedDictionary<uint, Dictionary<string, string>> world = new SortedDictionary<uint, Dictionary<string, string>>();
			Dictionary<string, string> aircraft = null;
			foreach (string line in lines) {
				string text = line.Trim();
				int equals = text.IndexOf('=');
				if (text.StartsWith("[") && text.EndsWith("]")) {
					aircraft = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					world[uint.Parse(text.Substring(1, text.Length - 2), CultureInfo.InvariantCulture)] = aircraft;
				} else if (equals > 0 && aircraft != null) {
					aircraft[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
				} else if (equals > 0 && text.Substring(0, equals).Trim() == "FlightPlanActivated") {
					plan = text.Substring(equals + 1).Trim();
				}
			}
			return world;
		}

		// The aircraft's values in the order and types of the definition, marshalled into its struct
		private object Fill(int define, Dictionary<string, string> aircraft)
		{
			MemoryStream buffer = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(buffer);
			foreach (KeyValuePair<string, SIMCONNECT_DATATYPE> datum in definitions[define]) {
				if (datum.Value == SIMCONNECT_DATATYPE.FLOAT64) {
					writer.Write(Value(aircraft, datum.Key));
				} else if (datum.Value == SIMCONNECT_DATATYPE.INT32) {
					writer.Write((int)Value(aircraft, datum.Key));
				} else {
					string text;
					aircraft.TryGetValue(datum.Key, out text);
					byte[] field = new byte[int.Parse(datum.Value.ToString().Substring("STRING".Length), CultureInfo.InvariantCulture)];
					byte[] chars = Encoding.ASCII.GetBytes(text ?? "");
					Array.Copy(chars, field, Math.Min(chars.Length, field.Length - 1));
					writer.Write(field);
				}
			}
			byte[] bytes = buffer.ToArray();
			IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
			try {
				Marshal.Copy(bytes, 0, memory, bytes.Length);
				return Marshal.PtrToStructure(memory, structs[define]);
			} finally {
				Marshal.FreeHGlobal(memory);
			}
		}

		private static double Value(Dictionary<string, string> aircraft, string datum)
		{
			string text;
			return aircraft.TryGetValue(datum, out text) && text != "" ? double.Parse(text, CultureInfo.InvariantCulture) : 0.0;
		}

		// Great-circle distance in meters
		private static double Distance(Dictionary<string, string> from, Dictionary<string, string> to)
		{
			double lat1 = Value(from, "Plane Latitude") * Math.PI / 180.0;
			double lat2 = Value(to, "Plane Latitude") * Math.PI / 180.0;
			double dLon = (Value(to, "Plane Longitude") - Value(from, "Plane Longitude")) * Math.PI / 180.0;
			double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
			return 2 * EarthRadius * Math.Asin(Math.Sqrt(h));
		}
	}
}
