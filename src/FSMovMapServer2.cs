/*
 * Runs a TCP server that passes data from a flight simulator, read through SimConnect, to up to
 * five map clients, and turns flightplan files and binary scenery files into text messages for
 * them. Load applies the command-line switches. startServer binds port 11000 and starts the accept
 * thread, which gives each client its own receive thread, and checkFSX retries until SimConnect
 * opens. After that, SimConnect replies arrive through DefWndProc on the window's thread. The
 * tRefresh timer asks for telemetry and, once tAIRefresh has set reqTraffic, for traffic; those
 * replies and the parsed flightplans leave through sendMessage, which sends to every connected
 * slot when the receiver is 99. The airport-list builder shares the bytes buffer with CheckFile,
 * getVal and getFloat, writes aplistN.xml files, and SendApThread zips them and sends them to the
 * clients.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using LockheedMartin.Prepar3D.SimConnect;
using System.IO;
using System.Timers;
using System.Globalization;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml;
using Ionic.Zip;

namespace FsMovMapServer2
{
	[DesignerGenerated()]
	public partial class FSMovMapServer2 : Form
	{
		/// <summary>
		/// Hooks the load and closing handlers and creates the per-client arrays before
		/// InitializeComponent runs. InitializeComponent assigns every control through its
		/// property, and those property setters attach the click and tick handlers, so event wiring
		/// depends on this call. The client loops in this class visit slots 0 to 4.
		/// </summary>
		public FSMovMapServer2()
		{
			Load += MovMapServer_Load;
			FormClosing += MovMapServer_Close;
			this.versionS = "2.0A";

			// Number of airports ProcessThread writes into each aplistN.xml file before it starts
			// the next one; the /ap= switch overrides it.
			appfile = 3000;
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			sClient = new Socket[6];
			clientState = new byte[6];
			clientType = new byte[6];
			emptyMessage = new byte[6];
			dFlightplan = new Dictionary<string, string[]>();
			dData = new Dictionary<string, string>();
			dLiveData = new Dictionary<string, string>();
			ipFest = "";
			fpsent = 0;

			istatus = 0;
			hasSent = false;
			debug = false;
			CommandLineArgs = My.MyProject.Application.CommandLineArgs;
			_safeToCloseGUI = false;

			InitializeComponent();
		}

		#region Declarations

		/// <summary>
		/// Compared as a whole string against the text that web_DocumentCompleted reads after
		/// version=.
		/// </summary>
		string versionS;
		private WebBrowser web;

		string sValues;
		byte[] bytes;
		long record;
		/// <summary>
		/// Sent to each new client inside the greeting, so a client receives [FMMS5].
		/// </summary>
		private const int version = 5;
		int appfile;

		private Socket listener;
		/// <summary>
		/// Per-slot client state, indexed by the slot number AcceptThread assigns. sClient holds
		/// the socket. clientState is 1 while the slot is in use and 0 when it is free. clientType
		/// stores the digit of a [?C message, and emptyMessage counts consecutive empty receives.
		/// </summary>
		private Socket[] sClient;
		private byte[] clientState;
		private byte[] clientType;
		private byte[] emptyMessage;
		/// <summary>
		/// Slot most recently filled by AcceptThread; it is read right after assignment to log the
		/// client, greet it and start its receive thread.
		/// </summary>
		private byte activeClient;

		private bool bConnected;

		private Dictionary<string, string[]> dFlightplan;
		private int iFlightplanLength;
		private Dictionary<string, string> dData;
		private Dictionary<string, string> dLiveData;
		/// <summary>
		/// Traffic snapshot: the by-type callback adds entries and the per-object callback
		/// completes them. aiAC is the number of aircraft requested and aiACPos the number of
		/// position replies so far; OnRefreshEvent resets all three together.
		/// </summary>
		private AIObjectData[] aAIData;
		private bool bRunning;
		private Thread accThread;
		private Thread recThread;

		private int aiAC;
		private int aiACPos;
		/// <summary>
		/// Set from the Dialog2 choice in Button4_Click; when true, ProcessThread scans only apx
		/// files under the Scenery folder instead of the folders listed in scenery.cfg.
		/// </summary>
		private bool alQuick;
		private string ipFest;

		public IPAddress ServerIP;
		public int h1;
		public int h2;
		public int h3;
		public int h4;

		/// <summary>
		/// How many more times OnRefreshEvent writes strFpSend to the TCP stream; the flightplan
		/// loaders set it to 2 and the flightplan event sets it to 4.
		/// </summary>
		public Byte fpsent;
		public double v1;
		public double v2;
		public double v3;
		public double v4;
		public double v5;

		TcpListener tcplistener;
		public int istatus;
		TcpClient client;
		NetworkStream stream;
		public string oldString;
		public bool hasSent;

		public int port;
		public string fileName;
		/// <summary>
		/// Latest telemetry message; OnRefreshEvent writes it to the stream only when it differs
		/// from oldString.
		/// </summary>
		private string strSend;
		private string strFpSend;

		/// <summary>
		/// Message and receiver held by sendVer until sendVerTimer fires.
		/// </summary>
		public string waitString;
		public byte waitRec;

		/// <summary>
		/// 0 orders the listing in checkFpls by name, 1 by newest write time; set by the [RDN{}]
		/// and [RDD{}] requests.
		/// </summary>
		private byte fileSort;

		/// <summary>
		/// When true, shutDown and closeConnection call startServer again instead of putting the
		/// buttons back into the stopped state.
		/// </summary>
		private bool restart;
		private bool mFpMode;
		/// <summary>
		/// Set by the AI refresh timer and consumed by the next OnRefreshEvent, which then sends
		/// the traffic request; the AI timer never calls SimConnect itself.
		/// </summary>
		private bool reqTraffic;

		private bool debug;

		/// <summary>
		/// Grows by every message sendMessage sends and is cleared only at Load.
		/// </summary>
		private string clipText;
		/// <summary>
		/// tRefresh drives the telemetry and traffic requests and, through its SynchronizingObject,
		/// runs on the window's thread; tAIRefresh has no synchronizing object and only raises
		/// reqTraffic.
		/// </summary>
		public System.Timers.Timer tRefresh;
		public System.Timers.Timer tAIRefresh;

		/// <summary>
		/// WM_USER + 2. It is passed to the SimConnect constructor so the library posts this
		/// message to the form's window, and DefWndProc turns each such message into a
		/// ReceiveMessage call.
		/// </summary>
		private const int WM_USER_SIMCONNECT = 0x402;

		public event trafficChangedEventHandler trafficChanged;

		public delegate void trafficChangedEventHandler(int mvalue);
		public delegate void SetTextCallback(string text);

		public enum SimEVENTS {
			FPACTIVATED,
			FPDEACTIVATED,
			FPACTIVE
		}

		public enum DataRequests {
			Request_1 = 1,
			REQUEST_AI_ADDED,
			REQUEST_AI_REMOVED,
			REQUEST_AI_OBJECT_ID_BYTYPE
		}

		public enum StructDefinitions {
			Struct1 = 1,
			Struct2
		}

		/// <summary>
		/// Radius in meters for the by-type aircraft requests.
		/// </summary>
		private const uint MONITOR_RADIUS = 200000u;

		public SimConnect fsx_simconnect = null;

		private Dictionary<string, AIObjectData> AIObjects;

		private ReadOnlyCollection<string> CommandLineArgs;
		private bool _safeToCloseGUI;

		/// <summary>
		/// Receives the data definition registered as StructDefinitions.Struct1. Because the layout
		/// is sequential with no padding, the field order here must match the order of the
		/// AddToDataDefinition calls in initDataRequest, and a new field has to be added at the
		/// same position in both places.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct Struct1
		{
			public double aog;
			public double latitude;
			public double longitude;
			public double headingTrue;
			public double headingMag;
			public double altitude;
			public double ias;
			public double gs;
			public bool onGround;
			public double magVar;
			public bool GPSActFp;
			public bool GPSDirTo;
			public double GPSDist;
			public double GPSBear;
			public double GPSNextLat;
			public double GPSNextLon;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string NavID;

			public double wSpeed;
			public double wDir;
		}

		/// <summary>
		/// Receives StructDefinitions.Struct2. The order and fixed string lengths must match the
		/// AddToDataDefinition calls, for example SizeConst 256 for each STRING256 entry.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct AI_Entity_Details
		{
			public bool IsUserSim;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string Category;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string Type;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string Model;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string ID;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string Airline;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string FlightNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string Title;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string State;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string fromAp;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
			public string toAp;
		}

		/// <summary>
		/// One aircraft in the traffic snapshot: the object ID from the by-type reply, its identity
		/// details in ad and its position data in pd, which the second reply fills in.
		/// </summary>
		public struct AIObjectData
		{
			public uint dwIndex;
			public uint dwObjectID;
			public string itemText;
			public AI_Entity_Details ad;
			public Struct1 pd;
		}

		#endregion

		#region Server-Client Stuff

		/// <summary>
		/// Lists the host's addresses, disables the buttons that need a running server, creates
		/// both refresh timers and then applies the command-line switches in order. /start is acted
		/// on only after every switch has been read, so the chosen address and folder are already
		/// in place when startServer runs.
		/// </summary>
		private void MovMapServer_Load(object sender, EventArgs e)
		{
			clipText = "";
			fsx_simconnect = null;
			IPAddress[] ips;
			// Every resolved address becomes a choice in ListBox2 and the first is selected;
			// startServer binds to whatever is selected.
			ips = Dns.GetHostByName(Dns.GetHostName()).AddressList;
			h1 = ips.Length;
			ListBox2.Items.Clear();
			if (h1 > 0) {
				for (int i = 0; i <= h1 - 1; i++) {
					ServerIP = ips[i];
					ListBox2.Items.Add(ServerIP.ToString());
				}
				ListBox2.SelectedIndex = 0;
			} else {
				ListBox1.Items.Add("ERROR: Could not resolve ServerIP");
			}
			Button2.Enabled = false;
			Button1.Enabled = false;
			Button5.Enabled = false;

			// Telemetry every 3000 ms until a client's SD message sets another interval.
			tRefresh = new System.Timers.Timer(3000.0);
			tRefresh.Elapsed += OnRefreshEvent;
			// on the window's thread, where the simulator's messages fill the traffic data
			tRefresh.SynchronizingObject = this;
			tAIRefresh = new System.Timers.Timer(6000.0);
			tAIRefresh.Elapsed += OnAIRefreshEvent;

			bool tFplParam = false;
			fileSort = 0;
			bool StartServer = false;
			for (int i = 0; i <= CommandLineArgs.Count - 1; i++)
			{
				//Debug
				if (CommandLineArgs[i] == "/debug")
				{
					debug = true;
				}

				//Startup flightplan folder
				if (CommandLineArgs[i].Contains("/dir="))
				{
					// /dir= is five characters long, so Mid from position 6 keeps only the path.
					// Quotes are stripped first and a trailing backslash is added, so
					// /dir="C:\Plans" becomes C:\Plans\.
					string text = CommandLineArgs[i].Replace("\"", "");
					if (Operators.CompareString(Conversions.ToString(text[text.Length - 1]), "\\", false) != 0)
					{
						text = text + "\\";
					}
					tFplDir.Text = Strings.Mid(text, 6);
					tFplParam = true;
				}

				//Startup Airport List increment
				if (CommandLineArgs[i].Contains("/ap="))
				{
					// /ap= is four characters long, so Mid from position 5 gives the number; a
					// value that is not numeric throws from ToInteger.
					string text = CommandLineArgs[i].Replace("\"", "");
					appfile = Conversions.ToInteger(Strings.Mid(text, 5));
				}

				//Startup IP
				if (CommandLineArgs[i].Contains("/ip="))
				{
					string text = CommandLineArgs[i].Replace("\"", "");
					ipFest = Strings.Mid(text, 5);

					// FindStringExact returns -1 when the address is not in the list, which clears
					// the selection; startServer then fails on the empty selection and logs the
					// address error.
					int tmpInt = ListBox2.FindStringExact(ipFest);
					ListBox2.SelectedIndex = tmpInt;
				}
				//Startup minimized
				if (CommandLineArgs[i] == "/minimize")
				{
					WindowState = FormWindowState.Minimized;
				}
				//Startup aut start
				if (CommandLineArgs[i] == "/start")
				{
					StartServer = true;
				}
			}
			// The saved folder is used only when no /dir= switch was given.
			if (!tFplParam)
			{
				tFplDir.Text = My.MySettingsProperty.Settings.fplDir;
			}

			if (StartServer)
			{
				startServer();
			}
		}

		/// <summary>
		/// Appends a line to the log list and scrolls to it. The accept, receive and airport-list
		/// threads call it, so it calls itself again on the window's thread through Invoke; any
		/// failure of that Invoke is dropped.
		/// </summary>
		private void AddLb(string text)
		{
			if (ListBox1.InvokeRequired)
			{
				SetTextCallback txtCallback = new SetTextCallback(AddLb);
				try {
					Invoke(txtCallback, new object[] { text });
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					// Can't invoke
					ProjectData.ClearProjectError();
				}
			}
			else
			{
				ListBox1.Items.Add(text);
				ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
			}
		}

		/// <summary>
		/// Blocks on Accept, puts the client into the first free slot from 0 to 4, greets it,
		/// starts its receive thread and then calls itself to wait for the next client. When all
		/// five slots are taken, the new socket is closed and accepting resumes. Once shutDown
		/// closes the listener, Accept throws and the catch ends the chain.
		/// </summary>
		private void AcceptThread()
		{
			try {
				Socket newClient = listener.Accept();
				byte i = 0;
				do {
					if (clientState[i] == 0) {
						clientState[i] = 1;
						sClient[i] = newClient;
						activeClient = i;
						// Stop empty message counting
						emptyMessage[i] = 0;
						break;
					}
					unchecked { i += 1; }
				} while (i <= 4);
				// The do-while leaves i at 5 only when no slot was free; a break keeps i at the
				// slot that was found.
				if (i > 4) {
					// No free slot: turn the client away
					newClient.Close();
					AcceptThread();
					return;
				}
				AddLb("Client " + ((IPEndPoint)sClient[activeClient].RemoteEndPoint).Address.ToString() + " connected as " + Conversions.ToString(activeClient));
				// The greeting is [FMMS followed by the version constant and ], for example
				// [FMMS5].
				string tmpMsg = "[FMMS";
				tmpMsg += version.ToString() + "]";
				sendMessage(tmpMsg, activeClient);
				bConnected = true;
				// The slot number is passed as the thread's start argument, so the receive loop
				// keeps its own slot even after activeClient changes. recThread holds only the
				// most recently started thread.
				recThread = new Thread(clientNr => receiveThread(Conversions.ToByte(clientNr)));
				recThread.IsBackground = true;
				recThread.Start(activeClient);
				AcceptThread();
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				if (debug) {
					AddLb("Acceptance error: " + ex.ToString());
				}
				ProjectData.ClearProjectError();
			}
		}


		/// <summary>
		/// Starts the reception from specified client.
		/// </summary>
		/// <param name="client">
		/// A <see cref="Byte"/>
		/// </param>
		private void receiveThread(byte client)
		{
			// Loops while the slot is marked connected, reading up to 4097 bytes per Receive and
			// reacting to bracketed commands. Errors that are not socket errors are logged in
			// debug mode and the loop continues. A SocketException leaves the loop, and only a
			// connection reset frees the slot and closes the socket.
			try {
				while (clientState[client] == 1) try {
					byte[] msg = new byte[4097];
					// Receive returns 0 when the peer has closed, and that decodes to an empty
					// string.
					int length = sClient[client].Receive(msg);
					string receivedMessage = Encoding.UTF8.GetString(msg, 0, length);
					// Count and prevent empty receiving
					if (Operators.CompareString(receivedMessage, "", false) == 0) {
						emptyMessage[client] += 1;
					} else {
						emptyMessage[client] = 0;
					}
					// Four empty reads in a row count as a reset: error 10054 maps to
					// SocketError.ConnectionReset, so the outer catch frees the slot. Reads of 0,
					// 0, 5 and 0 bytes never reach 4, because the 5-byte read sets the count back
					// to 0.
					if (emptyMessage[client] == 4) {
						throw new SocketException(10054);
					}
					if (debug) {
						AddLb(Conversions.ToString(client) + " sent: " + receivedMessage);
					}
					// [RDN{}] and [RDD{}] each send a flightplan listing, by name or by date; if
					// both arrive in one read, both listings are sent in this order.
					int tmpInt = Strings.InStr(receivedMessage, "[RDN{}]");
					if (tmpInt > 0) {
						fileSort = 0;
						checkFpls();
					}
					tmpInt = Strings.InStr(receivedMessage, "[RDD{}]");
					if (tmpInt > 0) {
						fileSort = 1;
						checkFpls();
					}
					// InStr is 1-based and returns 0 when the text is missing, so both brackets
					// must be present; mesString is everything after the first [.
					tmpInt = Strings.InStr(receivedMessage, "[");
					int tmpInt2 = Strings.InStr(receivedMessage, "]");
					if (tmpInt > 0 & tmpInt2 > 0) {
						string mesString = Strings.Mid(receivedMessage, tmpInt + 1);
						if (Operators.CompareString(Conversions.ToString(mesString[0]), "?", false) == 0) {
							if (Operators.CompareString(Conversions.ToString(mesString[1]), "C", false) == 0) {
								// Stores the numeric value of the third character, so [?C2] stores
								// 2.
								clientType[client] = (byte)Conversion.Val(mesString[2]);
							}
						} else {
							string messageString = Strings.Mid(mesString, 1, 2);
							// The brace positions are taken from receivedMessage but applied to
							// mesString, which starts one character later when [ is the first
							// character. Mid from the { position therefore starts just after the
							// brace, and the length tmpInt2 - tmpInt - 1 covers the text between
							// the braces. Example: [SD{3000;1;6000}] has { at 4 and } at 16, and
							// Mid(mesString, 4, 11) is 3000;1;6000.
							tmpInt = Strings.InStr(receivedMessage, "{");
							tmpInt2 = Strings.InStr(receivedMessage, "}");
							if (Operators.CompareString(messageString, "SD", false) == 0) {
								// SD fields are the telemetry interval in ms, 1 to turn traffic
								// refresh on, and the traffic interval in ms. With 3000;1;6000,
								// telemetry runs every 3 s and traffic every 6 s.
								string[] array = Strings.Split(Strings.Mid(mesString, tmpInt, tmpInt2 - tmpInt - 1), ";", -1, CompareMethod.Binary);
								//refresh rate
								tRefresh.Interval = Conversions.ToInteger(array[0]);
								if (Conversions.ToInteger(array[1]) == 1)
								{
									//AI refresh rate
									tAIRefresh.Interval = Conversions.ToInteger(array[2]);
									tAIRefresh.Enabled = true;
								}
								else
								{
									tAIRefresh.Enabled = false;
								}
							}
							// RF names a plan file without its extension, relative to the
							// flightplan folder. The folder gets a trailing backslash and .pln is
							// appended, and IsInsideFolder refuses names such as ..\other that
							// resolve outside the folder.
							if (Operators.CompareString(messageString, "RF", false) == 0) {
								//Flightplan
								string tmpPath = tFplDir.Text;
								if (Operators.CompareString(Conversions.ToString(tmpPath[tmpPath.Length - 1]), "\\", false) != 0) {
									tmpPath = tmpPath + "\\";
								}
								string planFile = tmpPath + Strings.Mid(mesString, tmpInt, tmpInt2 - tmpInt - 1) + ".pln";
								if (IsInsideFolder(tmpPath, planFile)) {
									LoadPlan(planFile);
								} else {
									AddLb("Flightplan outside of flightplan directory not loaded");
								}
							}
						}
					}
				} catch (Exception ex) when (!(ex is SocketException)) {
					ProjectData.SetProjectError(ex);
					if (debug) {
						AddLb(ex.ToString());
					}
					ProjectData.ClearProjectError();
				}
			} catch (SocketException ex) {
				ProjectData.SetProjectError(ex);
				// Only a reset frees the slot and closes its socket; other socket errors end this
				// thread with clientState still at 1.
				if (ex.SocketErrorCode == SocketError.ConnectionReset) {
					AddLb("Client " + Conversions.ToString(client) + " not connected");
					// Disconnect
					clientState[client] = 0;
					sClient[client].Close();
				}
				ProjectData.ClearProjectError();
			}
		}

		#endregion

		#region Update check
		/// <summary>
		/// Reads the page text fetched by startServer and compares the value after version= with
		/// versionS. IndexOf is 0-based while Mid is 1-based, so tmpInt + 9 is the character right
		/// after the eight-character key, and the length reaches the next &lt;. Example: for
		/// content version=2.0A&lt;, the key is at 0 and &lt; at 12, so Mid(content, 9, 4) is 2.0A.
		/// </summary>
		private void web_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			string content = web.DocumentText;
			int tmpInt = content.IndexOf("version=");
			if (content.IndexOf("version=") != -1) {
				int tmpInt2 = content.IndexOf("<", tmpInt);
				if (Operators.CompareString(checked(Strings.Mid(content, tmpInt + 9, tmpInt2-tmpInt-8)), this.versionS, false) == 0) {
					AddLb("FsMovMapServer2 is up to date");
				} else {
					AddLb("Update available!");
					My.MyProject.Forms.Dialog3.ShowDialog();
				}
			} else {
				AddLb("Could not check for updates");
			}
		}
		#endregion

		#region Interaction

		/// <summary>
		/// Starts the update check, binds a new listening socket to the selected address on port
		/// 11000 with a backlog of 5, starts AcceptThread and then begins polling for the
		/// simulator. Both branches create a fresh Socket, since the one shutDown closed cannot be
		/// bound again. The buttons switch to the running state only after the bind succeeds; if
		/// the bind fails, they stay as they were.
		/// </summary>
		private void startServer()
		{
			//listen on port 11000
			web = new WebBrowser();
			web.DocumentCompleted += this.web_DocumentCompleted;
			web.Navigate("http://www.brilelia.example/res/version.txt");
			bConnected = false;
			IPAddress locIP = null;

			try {
				locIP = IPAddress.Parse(ListBox2.SelectedItem.ToString());
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				AddLb("Error creating IP-Address");
				ProjectData.ClearProjectError();
				return;
			}

			IPEndPoint localEndPoint = new IPEndPoint(locIP, 11000);
			accThread = new Thread(AcceptThread);

			try {
				if (listener.IsBound == false) {
					listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					listener.Bind(localEndPoint);
					listener.Listen(5);
				} else {
					listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					listener.Bind(localEndPoint);
					listener.Listen(5);
				}
				// Being a foreground thread, the accept thread keeps the process alive until the
				// listener is closed.
				accThread.IsBackground = false;
				accThread.Start();
				AddLb("Waiting for a connection on " + ListBox2.SelectedItem.ToString() + "...");
				timerFSXwait.Enabled = true;
				// Tries to connect at once; timerFSXwait repeats the attempt every 5 s until it
				// succeeds.
				checkFSX();
				Button1.Enabled = true;
				Button2.Enabled = true;
				Button5.Enabled = true;
				ButtonConnect.Enabled = false;

			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				AddLb("Error creating socket, maybe you should choose another Server-IP-Address?");
				ProjectData.ClearProjectError();
			}
		}

		private void ButtonConnect_Click(object sender, EventArgs e)
		{
			startServer();
		}
		/// <summary>
		/// Initialize the data request
		/// </summary>
		private void initDataRequest()
		{
			// set the open comm and quit callbacks
			fsx_simconnect.OnRecvOpen  += new SimConnect.RecvOpenEventHandler(fsx_simconnect_OnRecvOpen);
			fsx_simconnect.OnRecvQuit  += new SimConnect.RecvQuitEventHandler(fsx_simconnect_OnRecvQuit);

			//Flightplan
			fsx_simconnect.SubscribeToSystemEvent(SimEVENTS.FPDEACTIVATED, "FlightPlanDeactivated");
			// FlightPlanDeactivated reaches fsx_simconnect_FPEventHandler through OnRecvEvent,
			// while FlightPlanActivated carries a file name and arrives through
			// OnRecvEventFilename.
			fsx_simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(fsx_simconnect_FPEventHandler);

			fsx_simconnect.SubscribeToSystemEvent(SimEVENTS.FPACTIVATED, "FlightPlanActivated");
			fsx_simconnect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(fsx_simconnect_FileHandler);

			fsx_simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(fsx_simconnect_OnRecvException);

			// The order of registration defines the byte layout SimConnect returns, so these calls
			// must stay in the same order as the fields of Struct1. The INT32 entries fill its
			// bool fields, and the STRING32 entry fills NavID.
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "PLANE HEADING DEGREES TRUE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "PLANE HEADING DEGREES MAGNETIC", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "SIM ON GROUND", "", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "MAGVAR", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS IS ACTIVE FLIGHT PLAN", "", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS IS DIRECTTO FLIGHTPLAN", "", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS WP DISTANCE", "meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS WP BEARING", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS WP NEXT LAT", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS WP NEXT LON", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "GPS WP NEXT ID", "", SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "AMBIENT WIND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct1, "AMBIENT WIND DIRECTION", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.RegisterDataDefineStruct<Struct1>(StructDefinitions.Struct1);

			//AI Data
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			// The same rule holds for Struct2 and AI_Entity_Details: order and string lengths must
			// agree.
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "CATEGORY", "", SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "ATC TYPE", "", SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "ATC MODEL", "", SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "ATC ID", "", SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "ATC AIRLINE", "", SIMCONNECT_DATATYPE.STRING64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "ATC FLIGHT NUMBER", "", SIMCONNECT_DATATYPE.STRING8, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "TITLE", "", SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "AI TRAFFIC STATE", "", SIMCONNECT_DATATYPE.STRING32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "AI TRAFFIC FROMAIRPORT", "", SIMCONNECT_DATATYPE.STRING8, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.AddToDataDefinition(StructDefinitions.Struct2, "AI TRAFFIC TOAIRPORT", "", SIMCONNECT_DATATYPE.STRING8, 0.0f, SimConnect.SIMCONNECT_UNUSED);
			fsx_simconnect.RegisterDataDefineStruct<AI_Entity_Details>(StructDefinitions.Struct2);

			// catch a simobject data request
			fsx_simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(fsx_simconnect_OnRecvSimobjectData);
			fsx_simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(fsx_simconnect_OnRecvSimobjectDataBytype);
			// First traffic request. Its replies arrive one per aircraft within MONITOR_RADIUS in
			// fsx_simconnect_OnRecvSimobjectDataBytype, and each reply grows aAIData by one.
			fsx_simconnect.RequestDataOnSimObjectType(DataRequests.REQUEST_AI_OBJECT_ID_BYTYPE, StructDefinitions.Struct2, MONITOR_RADIUS, SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
		}

		/// <summary>
		/// Any event received here queues {0} for the TCP stream, which OnRefreshEvent writes up to
		/// four times.
		/// </summary>
		private void fsx_simconnect_FPEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
		{
			strFpSend = "{0}";
			fpsent = 4;
		}

		/// <summary>
		/// A non-empty szString is treated as the path of a plan and broadcast; an ordinal
		/// comparison with "" is greater than 0 for any non-empty string.
		/// </summary>
		private void fsx_simconnect_EventHandler(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
		{
			if (Operators.CompareString(recEvent.szString, "", false) > 0) {
				this.ListBox1.Items.Add("Flightplan loaded");
				ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
				LoadPlan(recEvent.szString);
			}
		}

		/// <summary>
		/// Loads and broadcasts the activated plan. It writes to ListBox1 directly, because
		/// SimConnect handlers run from DefWndProc on the window's thread.
		/// </summary>
		private void fsx_simconnect_FileHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
		{
			if (Operators.CompareString(recEvent.szFileName, "", false) > 0) {
				this.ListBox1.Items.Add("Flightplan activated");
				ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
				LoadPlan(recEvent.szFileName);
			}
		}

		/// <summary>
		/// Resolves both paths in full and checks the prefix without regard to case. A separator is
		/// added to the base so that C:\Plans does not accept C:\PlansOld\a.pln. C:\Plans\a.pln
		/// passes, while C:\Plans\..\a.pln resolves to C:\a.pln and fails.
		/// </summary>
		private static bool IsInsideFolder(string folder, string path)
		{
			string baseFull = Path.GetFullPath(folder);
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				baseFull += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Logs without the thread check AddLb makes, so it must be called on the window's thread,
		/// as LoadRTEPlan is when Button1_Click starts it.
		/// </summary>
		private void la(object obj)
		{
			ListBox1.Items.Add(RuntimeHelpers.GetObjectValue(obj));
			ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
		}

		/// <summary>
		/// Requests the FlightPlan system state; when a plan is loaded, the reply carries its file
		/// name.
		/// </summary>
		private void Timer3_Tick(object sender, EventArgs e)
		{
			// Ask FSX if flightplan is active
			fsx_simconnect.RequestSystemState(SimEVENTS.FPACTIVE, "FlightPlan");
		}

		/// <summary>
		/// Turns a route made of an H line and W lines into an [FP{...}] message and broadcasts it.
		/// The H line gives the departure and arrival codes, whose coordinates come from allist.dat
		/// in the working directory; each W line gives one waypoint. All coordinates are written
		/// with seven decimals and a dot.
		/// </summary>
		private void LoadLDFp(string[] strarray)
		{
			ProjectData.ClearProjectError();
			try {
				//Find Airports
				string deAp = "NF";
				string arAp = "NF";
				int iCount = 2;

				for (int i = 0; i <= Information.UBound(strarray); i++) {
					if (Operators.CompareString(strarray[i], "", false) != 0) {
						// In H,<dep>,<arr>,... the text between the first and second comma is the
						// departure code, and the text between the second and third comma is the
						// arrival code, so H,EDDF,EGLL,x gives EDDF and EGLL. A later H line
						// overwrites an earlier one.
						if (strarray[i].StartsWith("H,")) {
							int first = strarray[i].IndexOf(",");
							int second = strarray[i].IndexOf(",", first + 1);
							int third = strarray[i].IndexOf(",", second + 1);

							deAp = strarray[i].Substring(first + 1, second - first - 1);
							arAp = strarray[i].Substring(second + 1, third - second - 1);
						}

						if (strarray[i].StartsWith("W,")) {
							iCount += 1;
						}
					}
				}

				//Find departure airport
				StreamReader sr = File.OpenText("allist.dat");
				// allist.dat is read as a code line followed by latitude and longitude lines in
				// millionths of a degree, so 50033333 becomes 50.033333; both codes are matched in
				// one pass through the file.
				double depLat = 0;
				double depLon = 0;
				double destLat = 0;
				double destLon = 0;
				//Find airport in file, while  the end of the stream (file) is not reached.
				using (sr)
				while (sr.Peek() != -1) {
					string tmpStr = sr.ReadLine();
					if (Operators.CompareString(tmpStr, deAp, false) == 0) {
						depLat = (long.Parse(sr.ReadLine(), CultureInfo.InvariantCulture) / 1000000d);
						depLon = (long.Parse(sr.ReadLine(), CultureInfo.InvariantCulture) / 1000000d);
					}
					if (Operators.CompareString(tmpStr, arAp, false) == 0) {
						destLat = (long.Parse(sr.ReadLine(), CultureInfo.InvariantCulture) / 1000000d);
						destLon = (long.Parse(sr.ReadLine(), CultureInfo.InvariantCulture) / 1000000d);
					}
				}

				sr.Close();

				// A latitude still at 0 means the code was not found, and nothing is sent.
				if (depLat == 0) {
					AddLb("Departure airport not found in Airport List");
					return;
				}
				if (destLat == 0) {
					AddLb("Arrival airport not found in Airport List");
					return;
				}
				string fplData = deAp + ";" + depLat.ToString("F07", new CultureInfo("en-US", false)) + ";" + depLon.ToString("F07", new CultureInfo("en-US", false)) + "§";

				for (int i = 0; i <= Information.UBound(strarray); i++) {
					if (Operators.CompareString(strarray[i], "", false) != 0) {
						if (strarray[i].StartsWith("W,")) {
							//Compile flightplan
							int first = strarray[i].IndexOf(",");
							int second = strarray[i].IndexOf(",", first + 1);
							int third = strarray[i].IndexOf(",", second + 1);
							int fourth = strarray[i].IndexOf(",", third + 1);
							int fifth = strarray[i].IndexOf(",", fourth + 1);
							int sixth = strarray[i].IndexOf(",", fifth + 1);
							// In W,<name>,x,x,<lat>,<lon>,... the name is the second field and
							// latitude and longitude are the fifth and sixth, parsed with a dot
							// and rewritten with seven decimals. W,ABC,1,2,50.1,8.6,x adds
							// ABC;50.1000000;8.6000000.
							fplData += strarray[i].Substring(first + 1, second - first - 1) + ";";
							double store = double.Parse(strarray[i].Substring(fourth + 1, fifth - fourth - 1), CultureInfo.InvariantCulture);
							fplData += store.ToString("F07", new CultureInfo("en-US", false)) + ";";
							store = double.Parse(strarray[i].Substring(fifth + 1, sixth - fifth - 1), CultureInfo.InvariantCulture);
							fplData += store.ToString("F07", new CultureInfo("en-US", false)) + "§";
						}
					}
				}

				fplData += arAp + ";" + destLat.ToString("F07", new CultureInfo("en-US", false)) + ";" + destLon.ToString("F07", new CultureInfo("en-US", false));

				// The text so far holds one name;lat;lon group per point, separated by §. It is
				// transposed into three rows, one each for names, latitudes and longitudes, and
				// each row's trailing ; is cut before its §. With points A at 1,2 and B at 3,4 the
				// result is [FP{A;B§1.0000000;3.0000000§2.0000000;4.0000000}].
				string[] waypoints = fplData.Split(new char[] { '§' });
				fplData = "[FP{";
				for (int j = 0; j <= 2; j++) {
					for (int i = 0; i <= Information.UBound(waypoints); i++) {
						string[] fields = waypoints[i].Split(new char[] { ';' });
						fplData += fields[j] + ";";
					}
					fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "§";
				}
				fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "}]";
				// Any result shorter than ten characters is replaced by the empty-plan form.
				if (fplData.Length < 10) {
					fplData = "[FP{}]";
				}
				sendMessage(fplData, 99);
				// OnRefreshEvent decrements fpsent on each stream write.
				fpsent = 2;
				if (debug)
				{
					AddLb(fplData);
				}
				AddLb("Level-D flightplan loaded");
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				AddLb("Could not load Level-D flightplan");
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Reads a text route file. If any line starts with H, the whole file goes to LoadLDFp.
		/// Otherwise the third line holds the waypoint count and the fifth the first name, and each
		/// waypoint's position is a line starting with 1 N or 1 S. Names and coordinates are
		/// collected, transposed like the other loaders and broadcast.
		/// </summary>
		private void LoadRTEPlan(string fN)
		{
			string[] array = default;
			try {
				int stIndex = 0;
				int commaIndex = 0;
				bool isLD = false;

				StreamReader sr = File.OpenText(fN);

				while (sr.Peek() != -1) {
					stIndex += 1;
					// array grows by one element per line and always keeps one extra null element,
					// so the last line sits at Length - 2, where the scanning loops below stop.
					array = (string[])Utils.CopyArray(array, new string[stIndex + 1]);
					array[stIndex - 1] = sr.ReadLine();
					if (array[stIndex - 1].StartsWith("H,")) {
						isLD = true;
					}
				}


				sr.Close();

				if (isLD) {
					LoadLDFp(array);
					return;
				}

				// Fewer than five entries cannot hold the count at index 2 and the first name at
				// index 4.
				if (array.Length < 5) {
					la("Broken flighplan not loaded");
					return;
				}

				int flSize;

				try {
					flSize = int.Parse(array[2], CultureInfo.InvariantCulture);
				} catch (Exception ex) {
					ProjectData.SetProjectError(ex);
					la("Error 1 loading flightplan");
					ProjectData.ClearProjectError();
					return;
				}

				// Both arrays have room for the count from the third line plus one; more position
				// blocks than that throw and end in the failure message.
				string[] wpNames = new string[flSize + 1];
				string[] wpPos = new string[flSize + 1];
				string fplData = "";

				wpNames[0] = array[4];
				int i = 4;
				bool blankline = false;
				var cnt = 0;

				//Find position of the first waypoint
				do {
					i += 1;
					// The first position is the first line starting with 1 N or 1 S; it needs no
					// blank line before it.
					if (array[i].StartsWith("1 N") | array[i].StartsWith("1 S")) {
						wpPos[0] = array[i];
						break;
					}
				} while (i != array.Length - 2);

				if (i == array.Length - 2) {
					la("Error 2 loading flightplan");
					return;
				}

				do {
					i += 1;

					// A later position counts only after a blank line has been seen, so one
					// position line is taken per waypoint block. Its name is four lines above it,
					// or three lines above when that line is blank.
					if (Operators.CompareString(array[i], "", false) == 0) {
						blankline = true;
					}

					if ((array[i].StartsWith("1 N") & blankline) | (array[i].StartsWith("1 S") & blankline)) {
						blankline = false;
						cnt += 1;
						wpPos[cnt] = array[i];
						if (Operators.CompareString(array[i - 4], "", false) == 0) {
							wpNames[cnt] = array[i - 3];
						} else {
							wpNames[cnt] = array[i - 4];
						}
						wpNames[cnt] = wpNames[cnt].Replace("(", "-");
						wpNames[cnt] = wpNames[cnt].Replace(")", "-");
					}

				} while (i != array.Length - 2);
				//Finished extracting Waypoints


				//Extracting Latitude & Longitude
				for (cnt = 0; cnt <= flSize - 1; cnt++) {

					// Only the first flSize waypoints are written, in file order.
					fplData = fplData + wpNames[cnt] + ";";

					// After a hemisphere letter, two characters are skipped, and the number ends
					// one character before the next space; that character is dropped. The string
					// is cut after each letter so the later searches see only the rest. From 1 N
					// 47.5x E 8.25x 100 this gives 47.5 and 8.25. S and W values are negated.
					commaIndex = wpPos[cnt].IndexOf("N");
					if (commaIndex > -1) {
						wpPos[cnt] = wpPos[cnt].Substring(commaIndex + 2);
						var latSpaceIndex = wpPos[cnt].IndexOf(" ");
						double tmpVal = double.Parse(wpPos[cnt].Substring(0, latSpaceIndex - 1), CultureInfo.InvariantCulture);
						fplData = fplData + tmpVal.ToString("F07", new CultureInfo("en-US", false)) + ";";
					}

					commaIndex = wpPos[cnt].IndexOf("S");
					if (commaIndex > -1) {
						wpPos[cnt] = wpPos[cnt].Substring(commaIndex + 2);
						var latSpaceIndex = wpPos[cnt].IndexOf(" ");
						double tmpVal = double.Parse(wpPos[cnt].Substring(0, latSpaceIndex - 1), CultureInfo.InvariantCulture) * -1;
						fplData = fplData + tmpVal.ToString("F07", new CultureInfo("en-US", false)) + ";";
					}

					commaIndex = wpPos[cnt].IndexOf("E");
					if (commaIndex > -1) {
						wpPos[cnt] = wpPos[cnt].Substring(commaIndex + 2);
						var lonSpaceIndex = wpPos[cnt].IndexOf(" ");
						double tmpVal = double.Parse(wpPos[cnt].Substring(0, lonSpaceIndex - 1), CultureInfo.InvariantCulture);
						fplData = fplData + tmpVal.ToString("F07", new CultureInfo("en-US", false)) + ";";
					}

					commaIndex = wpPos[cnt].IndexOf("W");
					if (commaIndex > -1) {
						wpPos[cnt] = wpPos[cnt].Substring(commaIndex + 2);
						var lonSpaceIndex = wpPos[cnt].IndexOf(" ");
						double tmpVal = double.Parse(wpPos[cnt].Substring(0, lonSpaceIndex - 1), CultureInfo.InvariantCulture) * -1;
						fplData = fplData + tmpVal.ToString("F07", new CultureInfo("en-US", false)) + ";";
					}

					//Remove last ";"
					fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "§";
				}

				//remove last "§" too
				fplData = Strings.Mid(fplData, 1, fplData.Length - 1);


				// Transposed into name, latitude and longitude rows, as in LoadLDFp.
				string[] waypoints = fplData.Split(new char[] { '§' });
				fplData = "[FP{";

				for (commaIndex = 0; commaIndex <= 2; commaIndex++) {
					for (cnt = 0; cnt <= Information.UBound(waypoints); cnt++) {
						string[] fields = waypoints[cnt].Split(new char[] { ';' });
						fplData = fplData + fields[commaIndex] + ";";
					}
					fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "§";
				}
				fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "}]";
				if (fplData.Length < 10) {
					fplData = "[FP{}]";
				}
				sendMessage(fplData, 99);
				fpsent = 2;
				if (debug)
				{
					AddLb(fplData);
				}
				la("PMDG flightplan loaded");

			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				la("Failed to import flightplan");
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Parses a .pln XML file. Every ATCWaypoint with child nodes supplies its id attribute and
		/// its WorldPosition text, whose degree, minute and second values are converted to decimal
		/// degrees and broadcast as [FP{names§lats§lons}]. XmlResolver is null, so no external
		/// resources are fetched while loading.
		/// </summary>
		private void LoadPlan(string fileName)
		{
			XmlDocument Doc = new XmlDocument();
			Doc.XmlResolver = null;
			Doc.Load(fileName);
			XmlNodeList wps = Doc.SelectNodes("//ATCWaypoint");
			// The arrays have one spare element; i counts only waypoints with children, so indexes
			// 0 to i - 1 are filled.
			string[] wpName = new string[wps.Count+1];
			string[] wpPos = new string[wps.Count+1];
			string[] wpLon = new string[wps.Count+1];
			string[] wpLat = new string[wps.Count+1];
			string fplData = "[FP{";
			int i = 0;
			foreach (XmlNode Node in wps) {
				if (Node.HasChildNodes) {
					i += 1;
					XmlNode childNode = Node.FirstChild;
					wpName[i - 1] = Node.Attributes["id"].InnerText;
					while (!(childNode == null)) {
						if (Operators.CompareString(childNode.Name, "WorldPosition", false) == 0) {
							wpPos[i - 1] = childNode.InnerText;
						}
						childNode = childNode.NextSibling;
					}
				}
			}

			//Extract position
			short cnt = default;
			for (cnt = 0; cnt <= i - 1; cnt++) {
				//Lat
				int tmpInt = wpPos[cnt].IndexOf("N");
				// A latitude such as N47° 30' 36.00" is read as the text between N and °, between
				// ° and ', and between ' and ", giving 47 + 30/60 + 36/3600 = 47.51. The parsed
				// part is then removed so the next °, ' and " searches find the longitude. S makes
				// the value negative.
				if (tmpInt > -1) {
					int latSep = wpPos[cnt].IndexOf("°");
					int latSep2 = wpPos[cnt].IndexOf("'");
					int latSep3 = wpPos[cnt].IndexOf("\"");
					string latDeg = wpPos[cnt].Substring(tmpInt + 1, latSep - tmpInt - 1);
					string latMin = wpPos[cnt].Substring(latSep + 1, latSep2 - latSep - 1);
					string latSec = wpPos[cnt].Substring(latSep2 + 1, latSep3 - latSep2 - 1);
					double latFin = int.Parse(latDeg, CultureInfo.InvariantCulture) + (int.Parse(latMin, CultureInfo.InvariantCulture) / 60d) + (double.Parse(latSec, CultureInfo.InvariantCulture) / 3600d);
					wpLat[cnt] = latFin.ToString("F07", new CultureInfo("en-US", false));
					wpPos[cnt] = wpPos[cnt].Remove(tmpInt, latSep3 - tmpInt + 1);
				}

				tmpInt = wpPos[cnt].IndexOf("S");
				if (tmpInt > -1) {
					int latSep = wpPos[cnt].IndexOf("°");
					int latSep2 = wpPos[cnt].IndexOf("'");
					int latSep3 = wpPos[cnt].IndexOf("\"");
					string latDeg = wpPos[cnt].Substring(tmpInt + 1, latSep - tmpInt - 1);
					string latMin = wpPos[cnt].Substring(latSep + 1, latSep2 - latSep - 1);
					string latSec = wpPos[cnt].Substring(latSep2 + 1, latSep3 - latSep2 - 1);
					double latFin = (int.Parse(latDeg, CultureInfo.InvariantCulture) + (int.Parse(latMin, CultureInfo.InvariantCulture) / 60d) + (double.Parse(latSec, CultureInfo.InvariantCulture) / 3600d)) * -1;
					wpLat[cnt] = latFin.ToString("F07", new CultureInfo("en-US", false));
					wpPos[cnt] = wpPos[cnt].Remove(tmpInt, latSep3 - tmpInt + 1);
				}

				//Lon
				tmpInt = wpPos[cnt].IndexOf("E");
				// With the latitude removed, the first E or W marks the longitude, and the same
				// three-part sum applies, so W8° 15' 0.00" gives -8.25. Any text after the
				// longitude is not read.
				if (tmpInt > -1) {
					int lonSep = wpPos[cnt].IndexOf("°");
					int lonSep2 = wpPos[cnt].IndexOf("'");
					int lonSep3 = wpPos[cnt].IndexOf("\"");
					string lonDeg = wpPos[cnt].Substring(tmpInt + 1, lonSep - tmpInt - 1);
					string lonMin = wpPos[cnt].Substring(lonSep + 1, lonSep2 - lonSep - 1);
					string lonSec = wpPos[cnt].Substring(lonSep2 + 1, lonSep3 - lonSep2 - 1);
					var tmpVal = int.Parse(lonDeg, CultureInfo.InvariantCulture) + (int.Parse(lonMin, CultureInfo.InvariantCulture) / 60d) + (double.Parse(lonSec, CultureInfo.InvariantCulture) / 3600d);
					wpLon[cnt] = tmpVal.ToString("F07", new CultureInfo("en-US", false));
				}

				tmpInt = wpPos[cnt].IndexOf("W");
				if (tmpInt > -1) {
					int lonSep = wpPos[cnt].IndexOf("°");
					int lonSep2 = wpPos[cnt].IndexOf("'");
					int lonSep3 = wpPos[cnt].IndexOf("\"");
					string lonDeg = wpPos[cnt].Substring(tmpInt + 1, lonSep - tmpInt - 1);
					string lonMin = wpPos[cnt].Substring(lonSep + 1, lonSep2 - lonSep - 1);
					string lonSec = wpPos[cnt].Substring(lonSep2 + 1, lonSep3 - lonSep2 - 1);
					var tmpVal = (int.Parse(lonDeg, CultureInfo.InvariantCulture) + (int.Parse(lonMin, CultureInfo.InvariantCulture) / 60d) + (double.Parse(lonSec, CultureInfo.InvariantCulture) / 3600d)) * -1;
					wpLon[cnt] = tmpVal.ToString("F07", new CultureInfo("en-US", false));
				}
			}

			//Store data in one string
			int ii = default;
			// Each row lists one field for all waypoints; each row's trailing ; is replaced by §,
			// or by }] for the last row.
			for (ii = 0; ii <= i - 1; ii++) {
				fplData = fplData + wpName[ii] + ";";
			}
			fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "§";

			for (ii = 0; ii <= i - 1; ii++) {
				fplData = fplData + wpLat[ii] + ";";
			}
			fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "§";

			for (ii = 0; ii <= i - 1; ii++) {
				fplData = fplData + wpLon[ii] + ";";
			}
			fplData = Strings.Mid(fplData, 1, fplData.Length - 1) + "}]";
			// With no waypoints the rows fall below ten characters, and [FP{}] is sent instead.
			if (fplData.Length < 10) {
				fplData = "[FP{}]";
			}
			sendMessage(fplData, 99);
			fpsent = 2;
			if (debug)
			{
				AddLb(fplData);
			}
		}

		void fsx_simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
		{
			// No need to do anything
		}
		/// <summary>
		/// When the simulator exits, the connection is closed without restarting and the whole
		/// application ends.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		void fsx_simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
		{
			AddLb("Flight Simulator was closed");
			restart = false;
			closeConnection();
			ProjectData.EndApp();
		}

		/// <summary>
		/// Exceptions reported by SimConnect are shown only in debug mode.
		/// </summary>
		private void fsx_simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
		{
			if (debug)
			{
				AddLb("Exception received: " + data.dwException);
			}
		}

		/// <summary>
		/// Receives the one-time position data requested for each aircraft and stores it in the
		/// matching aAIData entry. Once the number of replies equals the number of aircraft
		/// requested, it builds the traffic messages: [TR{n}...] for aircraft in the air and
		/// [TG{n}...] for aircraft on the ground, with 13 §-separated fields per aircraft, plus
		/// [UD{...}] for the user's own aircraft. [TR and [UD go out together, and [TG follows 300
		/// ms later through sendVer.
		/// </summary>
		private void fsx_simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
		{
			try {
				aiACPos += 1;
				// here is where we actually get the traffic data
				object obj = data.dwData[0];
				Struct1 pd = obj == null ? default(Struct1) : (Struct1)obj;
				// Entries are matched by object ID, so replies can fill them in any order.
				for (int i = 0; i <= aAIData.Length - 1; i++)
				{
					if (aAIData[i].dwObjectID == data.dwObjectID)
					{
						aAIData[i].pd = pd;
					}
				}

				if (aiACPos == aiAC)
				{
					//End of traffic data, go on
					string tmpMsgR = "";
					string tmpMsgG = "";
					string tmpMsgU = "";
					int countG = 0;
					int countR = 0;
					int iAltitude;
					int iHeadTrue;
					int iHeadMag;
					int iSpeed;
					// The last element of aAIData is the spare left by the resize in the by-type
					// handler, so the loop stops one short.
					for (int i = 0; i <= aAIData.Length - 2; i++)
					{
						//Convert Double to Int
						iAltitude = (int)Math.Round(aAIData[i].pd.altitude);
						iHeadTrue = (int)Math.Round(aAIData[i].pd.headingTrue);
						iHeadMag = (int)Math.Round(aAIData[i].pd.headingMag);
						iSpeed = (int)Math.Round(aAIData[i].pd.ias);
						//Gather AI on the ground as ground traffic
						if (aAIData[i].pd.onGround & !(aAIData[i].ad.IsUserSim))
						{
							countG += 1;
							tmpMsgG = tmpMsgG + aAIData[i].dwObjectID.ToString() + "§" + aAIData[i].ad.ID + "§" + aAIData[i].ad.Airline + "§" + aAIData[i].ad.Model + "§" + aAIData[i].pd.latitude.ToString("F07", new CultureInfo("en-US", false)) + "§" + aAIData[i].pd.longitude.ToString("F07", new CultureInfo("en-US", false)) + "§" + iHeadTrue.ToString() + "§" + iHeadMag.ToString() + "§" + iAltitude.ToString() + "§" + iSpeed.ToString() + "§" + aAIData[i].ad.FlightNumber + "§" + aAIData[i].ad.toAp + "§" + aAIData[i].ad.fromAp + "§";
						}
						//aircraft in air...
						else if (!(aAIData[i].pd.onGround) & !(aAIData[i].ad.IsUserSim))
						{
							countR += 1;
							tmpMsgR = tmpMsgR + aAIData[i].dwObjectID.ToString() + "§" + aAIData[i].ad.ID + "§" + aAIData[i].ad.Airline + "§" + aAIData[i].ad.Model + "§" + aAIData[i].pd.latitude.ToString("F07", new CultureInfo("en-US", false)) + "§" + aAIData[i].pd.longitude.ToString("F07", new CultureInfo("en-US", false)) + "§" + iHeadTrue.ToString() + "§" + iHeadMag.ToString() + "§" + iAltitude.ToString() + "§" + iSpeed.ToString() + "§" + aAIData[i].ad.FlightNumber + "§" + aAIData[i].ad.toAp + "§" + aAIData[i].ad.fromAp + "§";
						}
						//User Aircraft, do something...
						else if (aAIData[i].ad.IsUserSim)
						{
							tmpMsgU = "[UD{" + aAIData[i].ad.ID + "§" + aAIData[i].ad.Airline + "§" + aAIData[i].ad.Model + "§" + aAIData[i].ad.FlightNumber + "§" + aAIData[i].ad.toAp + "§" + aAIData[i].ad.fromAp+"}]";
						}
					}
					tmpMsgR = "[TR{" + countR.ToString() + "}" + tmpMsgR;
					tmpMsgG = "[TG{" + countG.ToString() + "}" + tmpMsgG;
					// Each list ends with a § after its last field, and that § is swapped for ].
					// With no aircraft, the header alone would lose its }, so the fixed forms
					// [TR{0}] and [TG{0}] are used instead.
					tmpMsgR = tmpMsgR.Substring(0, tmpMsgR.Length - 1);
					tmpMsgR = tmpMsgR + "]";
					tmpMsgG = tmpMsgG.Substring(0, tmpMsgG.Length - 1);
					tmpMsgG = tmpMsgG + "]";
					if (countR == 0) {
						tmpMsgR = "[TR{0}]";
					}
					if (countG == 0) {
						tmpMsgG = "[TG{0}]";
					}
					// tmpMsgU stays empty when no entry was marked as the user's aircraft.
					sendMessage(tmpMsgR + tmpMsgU, 99);
					sendVer(tmpMsgG, 99, 300);
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				if (debug)
				{
					AddLb(ex.ToString());
				}
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Delays one send. The timer is stopped before it is armed again, so a second call within
		/// the delay replaces the waiting message and restarts the wait, and only the latest
		/// message is sent when sendVerTimer_Tick fires.
		/// </summary>
		private void sendVer(string sSend, byte receiver, int wait)
		{
			sendVerTimer.Enabled = false;
			waitString = sSend;
			waitRec = receiver;
			sendVerTimer.Interval = wait;
			sendVerTimer.Enabled = true;
		}

		/// <summary>
		/// Handles both by-type requests. Request_1 returns the user's aircraft telemetry, which is
		/// formatted and broadcast at once. REQUEST_AI_OBJECT_ID_BYTYPE arrives once per aircraft
		/// in range; each reply adds an entry and asks once for that aircraft's position, using its
		/// object ID as the request ID so the answer reaches fsx_simconnect_OnRecvSimobjectData.
		/// </summary>
		void fsx_simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
		{
			uint requestID = data.dwRequestID;
			switch (requestID)
			{
				case (uint)DataRequests.Request_1:
					{
						// here is where we actually get our flight telemetry data
						object obj = data.dwData[0];
						Struct1 pd = obj == null ? default(Struct1) : (Struct1)obj;
						double trueHead = pd.headingTrue;
						double magHead = pd.headingMag;
						double magVar = pd.magVar;
						int iAlt = (int)Math.Round(pd.altitude);
						int iSpeed = (int)Math.Round(pd.ias);
						bool gpsFpl = pd.GPSActFp;
						// GPS WP DISTANCE arrives in meters, and the factor converts it to
						// nautical miles, so 1852 m gives 1.
						int gpsDist = (int)Math.Round(pd.GPSDist * 0.000539956803);
						int gpsBear = (int)Math.Round(pd.GPSBear);
						int wSpd = (int)Math.Round(pd.wSpeed);
						int wDir = (int)Math.Round(pd.wDir);
						int gs = (int)Math.Round(pd.gs);
						int aog = (int)Math.Round(pd.aog);
						// An empty next-waypoint ID is sent as 0, so the field is never blank.
						if (Operators.CompareString(pd.NavID, "", false) == 0)
							pd.NavID = "0";
						// The names in braces label the sixteen §-separated values that follow, in
						// the same order. Latitude and longitude keep full precision, headings two
						// decimals and magnetic variation one; booleans are written as True or
						// False.
						string sensorString = "[LD{Lat;Lon;Hdg;Alt;IAS;True;MVar;GS;AOG;wspeed;wdir;GPSDirTo;GPSFp;NavID;GPSDist;GPSBear}" + pd.latitude.ToString(new CultureInfo("en-US", false)) + "§" + pd.longitude.ToString(new CultureInfo("en-US", false)) + "§" + magHead.ToString("f2", new CultureInfo("en-US", false)) + "§" + iAlt.ToString() + "§" + iSpeed.ToString() + "§" + trueHead.ToString("f2", new CultureInfo("en-US", false)) + "§" + magVar.ToString("f1", new CultureInfo("en-US", false)) + "§" + gs.ToString() + "§" + aog.ToString() + "§" + wSpd.ToString() + "§" + wDir.ToString() + "§" + pd.GPSDirTo.ToString() + "§" + gpsFpl.ToString() + "§" + pd.NavID + "§" + gpsDist.ToString() + "§" + gpsBear.ToString() + "]";
						strSend = sensorString;
						sendMessage(strSend, 99);
					}
					break;
				case (uint)DataRequests.REQUEST_AI_OBJECT_ID_BYTYPE:
					{
						object obj = data.dwData[0];
						AI_Entity_Details aiDetails = obj == null ? default(AI_Entity_Details) : (AI_Entity_Details)obj;
						// Grows by one per reply and keeps one spare element after the last
						// aircraft. aiAC counts the replies and becomes the number of position
						// answers that fsx_simconnect_OnRecvSimobjectData waits for.
						System.Array.Resize(ref aAIData, aiAC + 1 + 1);
						aAIData[aiAC].dwObjectID = data.dwObjectID;
						aAIData[aiAC].ad = aiDetails;
						aiAC += 1;
						var request = (DataRequests)unchecked((int)data.dwObjectID);
						fsx_simconnect.RequestDataOnSimObject(request, StructDefinitions.Struct1, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
					}
					break;
				default:
					ListBox1.Items.Add("Unknown request ID: " + data.dwRequestID);
					break;
			}
		}

		/// <summary>
		/// Encodes the text as UTF-8 and sends it to slot receiver, or to every connected slot from
		/// 0 to 4 when receiver is 99. A failed send on one slot is logged in debug mode and the
		/// remaining slots are still served; this method never frees a slot.
		/// </summary>
		private void sendMessage(string sSend, byte receiver)
		{
			byte[] msgString = Encoding.UTF8.GetBytes(sSend);
			StringBuilder n = new StringBuilder();
			n.Append(Encoding.UTF8.GetString(msgString));
			clipText = clipText + n.ToString();
			byte i = 0;
			do {
				try {
					if ((receiver == i | receiver == 99) & clientState[i] == 1) {
						sClient[i].Send(msgString);
					}
				} catch (Exception ex) {
					ProjectData.SetProjectError(ex);
					if (debug)
					{
						AddLb("Send Msg: " + ex.ToString());
					}
					ProjectData.ClearProjectError();
				}
				unchecked { i += 1; }
			} while (i <= 4);
		}


		/// <summary>
		/// Releases SimConnect, stops all polling, closes the listener so the blocking Accept ends,
		/// closes every connected client so its receive loop ends, and then aborts the threads.
		/// With restart set, it starts serving again at once; otherwise it puts the buttons back
		/// into the stopped state. It also runs when the form closes.
		/// </summary>
		private void shutDown()
		{
#pragma warning disable 612
			if (fsx_simconnect != null)
			{
#pragma warning restore 612
				fsx_simconnect.Dispose();
				fsx_simconnect = null;
			}

			timerFSXwait.Enabled = false;

			Timer1.Enabled = false;
			tRefresh.Enabled = false;
			tAIRefresh.Enabled = false;

			if (listener.Connected)
			{
				listener.Shutdown(SocketShutdown.Both);
				listener.Disconnect(true);
			}

			listener.Close();

			// clientState is cleared before Close, so a receive loop whose Receive fails finds its
			// slot already free and leaves.
			for (int i = 0; i <= 4; i++) {
				if (clientState[i] == 1) {
					clientState[i] = 0;
					sClient[i].Close();
				}
			}

			// Abort can throw, and recThread is null when no client ever connected, so both calls
			// are guarded; the finally always logs.
			try {
				//Catch "System security exception"
				if ((accThread.ThreadState & System.Threading.ThreadState.Running) == 0) {
					accThread.Abort();
				}
				if ((recThread.ThreadState & System.Threading.ThreadState.Running) == 0) {
					recThread.Abort();
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				if (debug) {
					AddLb("Connection closed");
				}
				ProjectData.ClearProjectError();
			} finally {
				AddLb("Connection closed");
			}

			if (restart) {
				startServer();
				return;
			}

			ButtonConnect.Enabled = true;
			Button2.Enabled = false;
			Button1.Enabled = false;
			Button5.Enabled = false;
		}

		/// <summary>
		/// Used when the simulator quits or the TCP stream fails to connect. It stops the
		/// TcpListener when istatus shows it active, stops polling and releases SimConnect, but
		/// leaves the socket listener and the client slots as they are.
		/// </summary>
		private void closeConnection()
		{
			if (istatus == 1) {
				tcplistener.Stop();
			}
			oldString = "";
			istatus = 0;
			timerFSXwait.Enabled = false;
			tRefresh.Enabled = false;
			tAIRefresh.Enabled = false;
#pragma warning disable 612
			if (fsx_simconnect != null)
			{
#pragma warning restore 612
				fsx_simconnect.Dispose();
				fsx_simconnect = null;
			}
			AddLb("Connection closed");

			if (restart)
			{
				startServer();
				return;
			}

			ButtonConnect.Enabled = true;
			Button2.Enabled = false;
			Button1.Enabled = false;
			Button5.Enabled = false;
		}

		/// <summary>
		/// Sends the SimConnect window message to ReceiveMessage, which raises the registered
		/// handlers on this thread; every other message goes to the base. Exceptions from those
		/// handlers are swallowed here, so a failing reply does not end the message loop.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			try {
				if (m.Msg == WM_USER_SIMCONNECT)
				{
					if (fsx_simconnect != null)
					{
						fsx_simconnect.ReceiveMessage();
					}
				}
				else
				{
					base.DefWndProc(ref m);
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
		}

		#endregion Interaction

		/// <summary>
		/// Polls the TcpListener of the single-stream path. With nothing pending, it logs the
		/// waiting state once, guarded by istatus. Otherwise it accepts one client, keeps its
		/// stream for OnRefreshEvent and enables the flightplan and transfer buttons. A failure
		/// while connecting sets restart and closes the connection, so the server starts again.
		/// </summary>
		private void Timer1_Tick(object sender, EventArgs e)
		{
			if (!tcplistener.Pending()) {
				if (istatus == 0) {
					ListBox1.Items.Add("Waiting for connections...");
					ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
					ButtonConnect.Enabled = false;
					Button2.Enabled = true;
					istatus = 1;
					mFpMode = false;
				}
			} else {

				client = tcplistener.AcceptTcpClient();
				stream = client.GetStream();

				try {
					if (stream.CanRead) {
						ListBox1.Items.Add("Client connected");
						ListBox1.SelectedIndex = ListBox1.Items.Count - 1;
						stream.Flush();
						oldString = "";
						//Client connected
						Button1.Enabled = true;
						Button5.Enabled = true;
					}
				} catch (Exception ex) {
					ProjectData.SetProjectError(ex);
					if (debug)
					{
						AddLb("Connection lost while connecting! " + ex.ToString());
					}
					restart = true;
					closeConnection();
					ProjectData.ClearProjectError();
				}
			}

		}
		/// <summary>
		/// Stop means a full shutDown without a restart.
		/// </summary>
		private void Button2_Click(object sender, EventArgs e)
		{
			restart = false;
			shutDown();
		}

		/// <summary>
		/// Runs on the window's thread at every tRefresh interval. It asks for the user's telemetry
		/// and, when reqTraffic is set, resets the traffic snapshot and asks for every aircraft in
		/// range. If SimConnect throws, the link is released and timerFSXwait resumes the reconnect
		/// attempts.
		/// </summary>
		private void OnRefreshEvent(object source, ElapsedEventArgs e)
		{
			try {
				fsx_simconnect.RequestDataOnSimObjectType(DataRequests.Request_1, StructDefinitions.Struct1, 0, SIMCONNECT_SIMOBJECT_TYPE.USER);
				if (reqTraffic) {
					// Resetting the counters and the array before the request keeps a new batch
					// from mixing with the previous one; aAIData starts with only the spare
					// element.
					aiAC = 0;
					aiACPos = 0;
					aAIData = new AIObjectData[1];
					// request traffic around me
					fsx_simconnect.RequestDataOnSimObjectType(DataRequests.REQUEST_AI_OBJECT_ID_BYTYPE, StructDefinitions.Struct2, MONITOR_RADIUS, SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
					reqTraffic = false;
				}
				return;
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				try {
					if (debug)
					{
						AddLb("Error reading Flight Simulator data: " + ex.ToString());
					}
#pragma warning disable 612
					if (fsx_simconnect != null)
					{
#pragma warning restore 612
						fsx_simconnect.Dispose();
						fsx_simconnect = null;
					}
					tRefresh.Enabled = false;
					timerFSXwait.Enabled = true;
					ProjectData.ClearProjectError();
					return;
				} catch (Exception ex2) {
					ProjectData.SetProjectError(ex2);
					if (debug)
					{
						AddLb("Could not exit gracefully");
					}
					ProjectData.ClearProjectError();
				}
				ProjectData.ClearProjectError();
			}

			//Send data to the stream client
			try {
				// This stream section is reached only when the request above and its cleanup have
				// both thrown, because every other path returns first. strFpSend is written fpsent
				// times, for example four times after a flightplan event, and then cleared;
				// telemetry is written only when it differs from oldString.
				if (stream.CanWrite) {
					if (Operators.CompareString(strFpSend, "", false) > 0) {
						byte[] tmp = Encoding.ASCII.GetBytes(strFpSend);
						stream.Write(tmp, 0, tmp.Length);
						fpsent -= 1;
						if (fpsent < 1) {
							strFpSend = "";
							stream.Flush();
						}
					}

					if (Operators.CompareString(oldString, strSend, false) != 0) {
						byte[] tmp = Encoding.ASCII.GetBytes(strSend);
						stream.Write(tmp, 0, tmp.Length);
						stream.Flush();
					}
				} else {
					AddLb("No connection!");
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				//Connection lost!
				if (debug) {
					AddLb("Connection lost while connected! " + ex.ToString());
				} else {
					AddLb("Connection lost while connected!");
				}
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Opens the address shown on Label5 with the default handler.
		/// </summary>
		private void Label5_Click(object sender, EventArgs e)
		{
			Process.Start("http://www.brilelia.example");
		}

		/// <summary>
		/// Picks a loader by extension, ignoring case: .rte goes to LoadRTEPlan and .pln to
		/// LoadPlan; any other file is only logged.
		/// </summary>
		private void Button1_Click(object sender, EventArgs e)
		{
			OpenFileDialog1.Filter = "All files (*.*)|*.*|FSX Flightplan (*.pln)|*.pln|PMDG/Level-D Flightplan (*.rte)|*.rte";
			OpenFileDialog1.Title = "Please choose a flightplan...";
			if (OpenFileDialog1.ShowDialog() == DialogResult.OK) {
				fileName = OpenFileDialog1.FileName;
				if (fileName.EndsWith(".rte", StringComparison.InvariantCultureIgnoreCase)) {
					LoadRTEPlan(fileName);
				} else if (fileName.EndsWith(".pln", StringComparison.InvariantCultureIgnoreCase)) {
					LoadPlan(fileName);
				} else {
					ListBox1.Items.Add("No suitable flightplan loaded");
				}
			}
		}

		/// <summary>
		/// Saves the flightplan folder before shutting down, so the next start without /dir= opens
		/// the same folder.
		/// </summary>
		private void MovMapServer_Close(object sender, EventArgs e)
		{
			My.MySettingsProperty.Settings.fplDir = tFplDir.Text;
			My.MySettingsProperty.Settings.Save();
			shutDown();
		}

		private void timerFSXwait_Tick(object sender, EventArgs e)
		{
			checkFSX();
		}

		/// <summary>
		/// Creating the SimConnect object throws while the simulator is not running, and the retry
		/// timer simply tries again. On success the retry timer stops, the handlers and data
		/// definitions are registered, and telemetry polling begins. The window handle and
		/// WM_USER_SIMCONNECT tie the replies to this form's message loop.
		/// </summary>
		private void checkFSX()
		{
#pragma warning disable 612
			if (fsx_simconnect == null)
			{
#pragma warning restore 612
				try {
					// the constructor is similar to SimConnect_Open in the native API
#pragma warning disable 612
					fsx_simconnect = new SimConnect(" VB Managed Data Request", Handle, WM_USER_SIMCONNECT, null, 0);
#pragma warning restore 612

					AddLb("Simulator connected");
					timerFSXwait.Enabled = false;
					initDataRequest();
					tRefresh.Enabled = true;
				} catch (Exception ex) {
					ProjectData.SetProjectError(ex);
					AddLb("Flight Simulator not started, trying again...");
					ProjectData.ClearProjectError();
				}
			} else {
				if (debug)
				{
					AddLb("Error in checkFSX - try again");
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread, since tAIRefresh has no synchronizing object, so it only
		/// sets the flag and leaves the SimConnect call to OnRefreshEvent on the window's thread.
		/// </summary>
		private void OnAIRefreshEvent(object source, ElapsedEventArgs e)
		{
			try {
				reqTraffic = true;
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
#pragma warning disable 612
				if (fsx_simconnect != null)
				{
#pragma warning restore 612
					fsx_simconnect.Dispose();
					fsx_simconnect = null;
				}
				timerFSXwait.Enabled = true;
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Stops itself first, so each sendVer call leads to exactly one delayed send.
		/// </summary>
		private void sendVerTimer_Tick(object sender, EventArgs e)
		{
			sendVerTimer.Enabled = false;
			sendMessage(waitString, waitRec);
		}

		/// <summary>
		/// Answers a listing request with every .pln file in the flightplan folder as [DD{name;
		/// time§...}]. The extension is dropped, so a.pln becomes a, followed by its last write
		/// time in the current culture's format. Files are sorted by name, or newest first when
		/// fileSort is 1. An empty folder or any error sends [DD{_zero_}] instead.
		/// </summary>
		private void checkFpls()
		{
			string sData = "";
			try {
				string path = tFplDir.Text;
				if (Operators.CompareString(Conversions.ToString(path[path.Length - 1]), "\\", false) != 0) {
					path = path + "\\";
				}
				DirectoryInfo d = new DirectoryInfo(path);
				FileInfo[] filesX = d.GetFiles("*.pln");
				IOrderedEnumerable<FileInfo> files = filesX.OrderBy(p => p.Name);
				if (fileSort == 1) {
					files = filesX.OrderByDescending(p => p.LastWriteTime);
				}

				foreach (FileInfo file in files) {
					Console.WriteLine(file.Name);
					sData = sData + Strings.Mid(file.Name, 1, file.Name.Length - 4) + "; " + file.LastWriteTime + "§";
				}

				if (Operators.CompareString(sData, "", false) > 0) {
					sData = "[DD{" + Strings.Mid(sData, 1, sData.Length - 1) + "}]";
					sendMessage(sData, 99);
				} else {
					sData = "[DD{_zero_}]";
					sendMessage(sData, 99);
				}
				return;
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				if (debug) {
					AddLb(ex.ToString());
				}
				sData = "[DD{_zero_}]";
				sendMessage(sData, 99);
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// A cancelled dialog leaves SelectedPath as it was, and only a non-empty path replaces the
		/// folder.
		/// </summary>
		private void Button3_Click(object sender, EventArgs e)
		{
			fbd1.Description = "Please choose your flightplan directory...";
			fbd1.ShowDialog();
			if (string.Compare(fbd1.SelectedPath, "", false) != 0) {
				tFplDir.Text = fbd1.SelectedPath;
			}
		}

		/// <summary>
		/// Reverses the order of two-character pairs, turning a little-endian hex string into
		/// big-endian: A1B2C3D4 becomes D4C3B2A1. The input length must be even.
		/// </summary>
		public string revertHex(string s)
		{
			string tmp = "";
			for (int i = 0; i <= s.Length - 1; i += 2) {
				tmp = tmp + Conversions.ToString(s[s.Length - 2 - i]) + Conversions.ToString(s[s.Length - 1 - i]);
			}
			return tmp;
		}

		/// <summary>
		/// Returns the characters in reverse order, so abc becomes cba.
		/// </summary>
		public string revert(string s)
		{
			string tmp = "";
			for (int i = 0; i <= s.Length - 1; i++) {
				tmp += Conversions.ToString(s[s.Length - 1 - i]);
			}
			return tmp;
		}

		/// <summary>
		/// Unpacks a code stored as a base-38 number. Each remainder of division by 38 indexes
		/// sChars, the digits come out lowest first, and revert puts them in reading order. With
		/// shift set, the lowest five bits are dropped first, so 384 &gt;&gt; 5 is 12 and the
		/// result is the single character at index 12. Zero gives an empty string, which
		/// ProcessThread treats as no ILS.
		/// </summary>
		public string getICAO(int result, bool shift)
		{
			char[] sChars = new char[] {
				' ',
				'\0',
				'0',
				'1',
				'2',
				'3',
				'4',
				'5',
				'6',
				'7',
				'8',
				'9',
				'A',
				'B',
				'C',
				'D',
				'E',
				'F',
				'G',
				'H',
				'I',
				'J',
				'K',
				'L',
				'M',
				'N',
				'O',
				'P',
				'Q',
				'R',
				'S',
				'T',
				'U',
				'V',
				'W',
				'X',
				'Y',
				'Z'
			};
			string tmp = "";
			//Demangle result
			if (shift) {
				result >>= 5;
			}

			while (result > 0) {
				int tmp2 = result % 38;
				// Subtracting the remainder first makes the division exact, so the rounding never
				// changes the value.
				result = result - tmp2;
				tmp += Conversions.ToString(sChars[tmp2]);
				result = (int)Math.Round(result / 38d);
			}

			return revert(tmp);
		}

		/// <summary>
		/// Positions count bytes from 1 in a hex string of two characters per byte, so byte pos
		/// starts at character pos * 2 - 1.
		/// </summary>
		private string getS(string s, int pos, int size)
		{
			return Strings.Mid(s, pos * 2 - 1, size * 2);
		}

		/// <summary>
		/// Reads four bytes at byte position pos of a hex string as little-endian: 01020304 at
		/// position 1 gives 0x04030201.
		/// </summary>
		private long getInt4(string s, int pos)
		{
			string res = revertHex(Strings.Mid(s, pos * 2 - 1, 8));
			return Conversions.ToLong(("&H" + res));
		}

		private int getInt2(string s, int pos)
		{
			string res = revertHex(Strings.Mid(s, pos * 2 - 1, 4));
			return (int)Conversions.ToLong(("&H" + res));
		}

		/// <summary>
		/// A single byte needs no reordering.
		/// </summary>
		private int getInt1(string s, int pos)
		{
			string res = Strings.Mid(s, pos * 2 - 1, 2);
			return Conversions.ToInteger(("&H" + res));
		}

		/// <summary>
		/// Reversing a single pair leaves it unchanged, so this returns the same value as getInt1.
		/// </summary>
		private int getByte(string s, int pos)
		{
			string res = revertHex(Strings.Mid(s, pos * 2 - 1, 2));
			return Conversions.ToInteger(("&H" + res));
		}

		/// <summary>
		/// Get_Files uses it through Enumerable.Contains, which calls only Equals, so extensions
		/// match regardless of case and .BGL equals .bgl.
		/// </summary>
		public class FilenameExtensionComparer : IEqualityComparer<string>
		{
			public bool Equals(string s, string t)
			{
				return string.Compare(s, t, StringComparison.OrdinalIgnoreCase) == 0;
			}

			public int GetHashCode(string s)
			{
				return s.GetHashCode();
			}
		}

		/// <summary>
		/// Lists every file under rootDirectory, through all subfolders when recursive is set, and
		/// keeps those whose extension matches one of exts. Path.GetExtension includes the dot, so
		/// pass .bgl rather than bgl.
		/// </summary>
		private List<FileInfo> Get_Files(string rootDirectory, bool recursive, params string[] exts)
		{
			SearchOption s = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			var cmp = new FilenameExtensionComparer();
			return Directory.GetFiles(rootDirectory, "*.*", s).Where(o => exts.Contains(Path.GetExtension(o), cmp)).Select(p => new FileInfo(p)).ToList();
		}

		/// <summary>
		/// Trial run over a binary scenery file, made before ProcessThread reads the file for real.
		/// It loads the file into the shared bytes buffer and rejects it unless the header matches.
		/// It then walks the same section, subsection and record tables and returns false on any
		/// exception, or when an airport record has no name block at any of the three tried
		/// offsets. The ILS and runway values gathered here are thrown away.
		/// </summary>
		private bool CheckFile(FileInfo file)
		{
			bool res = true;
			int ilsCount = 0;
			string[] arr_ICAO = default;
			string[] arr_Freq = default;
			int[] arr_Heading = default;

			try {
				using (var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read)) {
					{
						//Load file
						bytes = new byte[fs.Length];
						GC.Collect();
						int count = (int)fs.Length;
						int offset = 0;
						while (count > 0) {
							int read = fs.Read(bytes, offset, count);
							if (read == 0)
								break;
							offset += read;
							count -= read;
						}
						fs.Flush();
						fs.Close();
						fs.Dispose();
					}
				}

				//Check header
				int header = (int)getVal(0, 2);
				int file_type = (int)getVal(2, 2);

				// The file starts with two little-endian 16-bit values that must be 0x0201 and
				// 0x1992.
				if (header != 0x0201 || file_type != 0x1992)
				{
					if (debug)
					{
						AddLb("Wrong BGL Format " + file.FullName);
					}
					res = false;
					return res;
				}

				//GetNumsections
				int record = (int)getVal(20, 4);

				//Scan sections for ILS records (00000013)
				for (int cnt = 0; cnt <= record - 1; cnt += 1) {
					// The section count is read at offset 20, and the section headers are 20 bytes
					// each from offset 56: type at +0, subsection count at +8 and start of the
					// subsection table at +12. The third section's type is therefore read at 56 +
					// 2 * 20 = 96. Each subsection entry is 16 bytes, with the record count at +4
					// and the first record's offset at +8.
					if ((int)getVal(cnt * 20 + 56, 4) == 0x13) {
						int numSubs = (int)getVal(cnt * 20 + 64, 4);
						int storeSectionStart = (int)getVal(cnt * 20 + 68, 4);

						for (int cnt2 = 0; cnt2 <= numSubs - 1; cnt2 += 1) {
							int numrecords = (int)getVal(storeSectionStart + cnt2 * 16 + 0x4, 4);
							int recordoffset = (int)getVal(storeSectionStart + cnt2 * 16 + 0x8, 4);

							for (int cnt3 = 0x1; cnt3 <= numrecords; cnt3 += 1) {
								// Records are chained by size: the 4-byte size at +2 moves
								// recordoffset to the next record, and the byte at +6 decides
								// which records are read.
								int recordsize = (int)getVal(recordoffset + 0x2, 0x4);

								if ((int)getVal(recordoffset + 0x6, 0x1) == 0x4) {
									//store ILS values
									float recordfreq = (float)(getVal(recordoffset + 0x14, 0x4) / 1000000d);
									// The frequency field is divided by one million and shown with
									// two decimals.
									string recordfreqs = recordfreq.ToString("f2", CultureInfo.InvariantCulture);
									string recordIcao = getICAO((int)getVal(recordoffset + 0x20, 0x4), true);
									var recordHeading = getFloat(recordoffset + 0x1C);

									int blockoffset = recordoffset + 0x28;

									int heading = -1;

									while (blockoffset < recordoffset + recordsize) {
										long blocktype = getVal(blockoffset, 0x2);
										int blocksize = (int)getVal(blockoffset + 0x2, 0x4);

										if (blocktype == 0x14L) {
											// The record heading is mapped from 0..360 to
											// -180..180 before the block's value at +8 is added,
											// and the sum is wrapped back into range: 350 becomes
											// -10, adding 5 gives -5, and that becomes 355.
											if (recordHeading > 180)
												recordHeading = recordHeading - 360;
											heading = (int)Math.Round(getFloat(blockoffset + 0x8) + recordHeading);
											if (heading < 0) heading += 360;
											if (heading > 360) heading -= 360;
										}

										blockoffset += blocksize;
									}

									ilsCount += 1;
									arr_ICAO = (string[])Utils.CopyArray(arr_ICAO, new string[ilsCount + 1]);
									arr_Freq = (string[])Utils.CopyArray(arr_Freq, new string[ilsCount + 1]);
									arr_Heading = (int[])Utils.CopyArray(arr_Heading, new int[ilsCount + 1]);
									arr_Freq[ilsCount - 1] = recordfreqs;
									arr_ICAO[ilsCount - 1] = recordIcao;
									arr_Heading[ilsCount - 1] = heading;

								}

								recordoffset += recordsize;
							}
						}
					}
				}

				//Scan sections for airport records (00000003)
				for (int cnt = 0; cnt <= record - 1; cnt += 1) {
					if ((int)getVal(cnt * 20 + 56, 0x4) == 0x3) {
						int numSubs = (int)getVal(cnt * 20 + 64, 0x4);
						int storeSectionStart = (int)getVal(cnt * 20 + 68, 0x4);

						for (int cnt2 = 0; cnt2 <= numSubs - 1; cnt2 += 1) {
							int numrecords = (int)getVal(storeSectionStart + cnt2 * 16 + 0x4, 0x4);
							int recordoffset = (int)getVal(storeSectionStart + cnt2 * 16 + 0x8, 0x4);

							for (int cnt3 = 0x1; cnt3 <= numrecords; cnt3 += 1) {
								int recordsize = (int)getVal(recordoffset + 0x2, 0x4);
								byte recordheads = (byte)getVal(recordoffset + 0x6, 0x1);

								string recicao = getICAO((int)getVal(recordoffset + 0x28, 0x4), true);
								int blockoffset;

								//We're not sure of the offest of the runway records, try a range and continue
								if (getVal(recordoffset + 0x34, 0x2) == 0x19)
									blockoffset = recordoffset + 0x34;
								else if (getVal(recordoffset + 0x38, 0x2) == 0x19)
									blockoffset = recordoffset + 0x38;
								else if (getVal(recordoffset + 0x3E, 0x2) == 0x19)
									blockoffset = recordoffset + 0x3E;
								else {
									// When no name block is found, the whole file is rejected, not
									// just this airport.
									res = false;
									return res;
								}

								int blocktype = (int)getVal(blockoffset, 0x2);
								string recname = "";

								// Blocks are walked until type 4 or the end of the record. Here
								// the block size at +2 is used minus 2, and the name runs from +6
								// until a zero byte.
								while (!(blocktype == 4 | blockoffset >= recordoffset + recordsize)) {
									int blocksize = (int)(getVal(blockoffset + 0x2, 0x4) - 0x2);

									if (blocktype == 0x19) {
										for (int cnt4 = 0; cnt4 <= blocksize - 1 - 4; cnt4 += 1) {
											if (getVal(blockoffset + 0x6 + cnt4, 0x1) == 0x0)
												break;
											else
												recname = recname + Conversions.ToString(Strings.Chr((int)getVal(blockoffset + 0x6 + cnt4, 0x1)));
										}

										if (debug & recicao == "VTBS") {
											AddLb(recname);
										}
									}

									blockoffset = blockoffset + blocksize + 0x2;
									blocktype = (int)getVal(blockoffset, 0x2);
								}

								int[] recrwblocksize = new int[recordheads + 1];
								byte[] recrwhead1 = new byte[recordheads + 1];
								byte[] recrwhead2 = new byte[recordheads + 1];
								byte[] recrwdesig1 = new byte[recordheads + 1];
								byte[] recrwdesig2 = new byte[recordheads + 1];

								int[] recrwlen = new int[recordheads + 1];
								int[] recrwilsheading1 = new int[recordheads + 1];

								if (recordheads > 0) {
									for (int cnt4 = 0; cnt4 <= recordheads - 1; cnt4 += 1) {
										var blocktype2 = (int)getVal(blockoffset, 0x2);

										//Locate Runway Data
										while (blocktype2 != 4) {
											// Jumps from block to block by the full size at +2
											// until the next type-4 block.
											blockoffset = (int)(blockoffset + getVal(blockoffset + 0x2, 0x4));
											blocktype2 = (int)getVal(blockoffset, 0x2);
										}

										recrwblocksize[cnt4] = (int)getVal(blockoffset + 0x2, 4);

										recrwhead1[cnt4] = (byte)getVal(blockoffset + 0x8, 0x1);
										recrwdesig1[cnt4] = (byte)getVal(blockoffset + 0x9, 0x1);
										recrwhead2[cnt4] = (byte)getVal(blockoffset + 0xA, 0x1);
										recrwdesig2[cnt4] = (byte)getVal(blockoffset + 0xB, 0x1);

										// Lengths are stored in meters and converted to feet, so
										// 1000 m gives 3281.
										recrwlen[cnt4] = (int)Math.Round(getFloat(blockoffset + 0x20) * 3.2808399);
										recrwilsheading1[cnt4] = (int)Math.Round(getFloat(blockoffset + 0x24) * 3.2808399);

										blockoffset = (int)(blockoffset + recrwblocksize[cnt4]);
									}
								}

								recordoffset += recordsize;
							}
						}
					}
				}

			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				res = false;
				ProjectData.ClearProjectError();
			}

			return res;

		}

        
		/// <summary>
		/// Builds the airport list on its own thread. It picks the folders to scan: the Scenery
		/// folder in quick mode, the Local= paths from scenery.cfg otherwise, or the chosen root
		/// when scenery.cfg cannot be read. It then deletes the old output, and for every .bgl file
		/// that passes CheckFile it collects ILS records and writes one Airport element per airport
		/// record. The files aplist0.xml, aplist1.xml and so on go to the working directory,
		/// appfile airports each, and the user may send them at once.
		/// </summary>
		private void ProcessThread()
		{
			string line = default;
			string[] basedir = default;
			int cnt = 0;
			int sizeBC = 0;
			string newFileName = default;
			int ilsCount = 0;
			string[] arr_IlsIcao = default;
			string[] arr_IlsFreq = default;
			int[] arr_IlsHeading = default;
			try {
				XmlDocument doc = new XmlDocument();
				XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
				XmlElement root = doc.CreateElement("AirportList");
				doc.InsertBefore(dec, doc.DocumentElement);
				doc.AppendChild(root);

				//Read scenery.cfg
				bool noCfg = false;
				if (!(alQuick)) {
					try {
						line = My.MyProject.Computer.FileSystem.ReadAllText(ofdScenery.FileName);
					} catch (Exception ex) {
						ProjectData.SetProjectError(ex);
						AddLb("Could not read scenery.cfg:");
						AddLb(ex.Message);
						AddLb("Reading main directory");
						noCfg = true;
						ProjectData.ClearProjectError();
					}
				}

				int fsize = 0;

				if (alQuick) {
					// The folder arrays keep one spare element, so the loop below stops at Length
					// - 2.
					basedir = new string[1 + 1];
					basedir[0] = fbd1.SelectedPath + "\\Scenery\\";
				} else {
					if (noCfg) {
						basedir = new string[1 + 1];
						basedir[0] = fbd1.SelectedPath;
					} else {
						// For each ] that closes a section name, Local is searched for before the
						// next [. The value starts six characters after the L, skipping Local=,
						// and ends at the line break; a path with no drive colon is taken relative
						// to the chosen root. So Local=Scenery\World with root C:\Sim gives
						// C:\Sim\Scenery\World.
						while (cnt < line.Length - 1) {
							cnt += 1;
							int cnt2 = Strings.InStr(cnt, line, "]", CompareMethod.Binary);
							int cnt3 = Strings.InStr(cnt2, line, "Local", CompareMethod.Binary);
							int stopSearch = Strings.InStr(cnt2, line, "[", CompareMethod.Binary);

							if (stopSearch == 0)
								stopSearch = line.Length;

							if (cnt3 < stopSearch) {
								int lineEnd = Strings.InStr(cnt3, line, "\r\n", CompareMethod.Binary);
								fsize += 1;
								basedir = (string[])Utils.CopyArray(basedir, new string[fsize + 1]);

								checked {
									basedir[fsize - 1] = Strings.Mid(line, cnt3 + 6, lineEnd - cnt3 - 6);
								}

								if (Strings.InStr(basedir[fsize - 1], ":", CompareMethod.Binary) == 0) {
									checked {
										basedir[fsize - 1] = fbd1.SelectedPath + "\\" + basedir[fsize - 1];
									}
								}
								sizeBC += 1;
								// Continuing from the next [ moves the search on to the following
								// section.
								cnt = stopSearch;
							}
						}
					}
				}

				My.MyProject.Forms.progressForm.Show();

				//Clean Directory of the old Airport List
				foreach (var e in new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles("aplist*.xml")) {
					e.Delete();
				}
				foreach (var e in new DirectoryInfo(Directory.GetCurrentDirectory()).GetFiles("aplist.zip")) {
					e.Delete();
				}

				int fileNr = 0;
				int apCount = 0;

				for (int fileCount = 0; fileCount <= basedir.Length - 2; fileCount++) {
					Application.DoEvents();

					List<FileInfo> files;

					//Get Files
					if (alQuick) {
						// In quick mode only files whose names start with apx are parsed.
						List<FileInfo> allFiles = Get_Files(basedir[fileCount], true, ".bgl");
						files = new List<FileInfo>();
						//Only apx files
						foreach (FileInfo af in allFiles) {
							if (af.Name.StartsWith("apx", StringComparison.InvariantCultureIgnoreCase)) {
								files.Add(af);
							}
						}
						My.MyProject.Forms.progressForm.ProgressBar1.Maximum = files.Count;
					} else {
						files = Get_Files(basedir[fileCount], true, ".bgl");
						// In full mode the progress bar counts folders; in quick mode it counts
						// files.
						My.MyProject.Forms.progressForm.ProgressBar1.Maximum = sizeBC;
					}

					if (!alQuick)
						My.MyProject.Forms.progressForm.ProgressBar1.Increment(1);

					//Loop throug all files
					foreach (FileInfo file in files) {
						if (alQuick) {
							My.MyProject.Forms.progressForm.ProgressBar1.Increment(1);
						}

						My.MyProject.Forms.progressForm.Update();

						newFileName = file.FullName;

						// CheckFile fills the buffer too, but the file is loaded again here before
						// parsing.
						if (CheckFile(file)) {
							FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
							{
								//Load file
								bytes = new byte[1];
								GC.Collect();

								bytes = new byte[fs.Length];

								int count = (int)fs.Length;

								int offset = 0;

								while (count > 0) {
									int read = fs.Read(bytes, offset, count);
									if (read == 0)
										break;
									offset += read;
									count -= read;
								}

								fs.Flush();
								fs.Close();
								fs.Dispose();

							}

							//GetNumsections
							int sections = (int)getVal(20, 4);

							//Scan sections for ILS records (00000013)
							for (int sec = 0; sec <= sections - 1; sec += 1) {
								if ((int)getVal(sec * 20 + 56, 4) == 0x13) {
									int numSubs = (int)getVal(sec * 20 + 64, 4);
									int storeSectionStart = (int)getVal(sec * 20 + 68, 4);

									for (int sub = 0; sub <= numSubs - 1; sub += 1) {
										int numrecords = (int)getVal(storeSectionStart + sub * 16 + 0x4, 4);
										int recordoffset = (int)getVal(storeSectionStart + sub * 16 + 0x8, 4);

										for (int rec = 0x1; rec <= numrecords; rec += 1) {
											int recordsize = (int)getVal(recordoffset + 0x2, 0x4);

											if ((int)getVal(recordoffset + 0x6, 0x1) == 0x4) {
												//store ILS values
												float recordfreq = (float)(getVal(recordoffset + 0x14, 0x4) / 1000000d);
												string recordfreqs = recordfreq.ToString("f2", CultureInfo.InvariantCulture);
												string recordIcao = getICAO((int)getVal(recordoffset + 0x20, 0x4), true);
												var recordHeading = getFloat(recordoffset + 0x1C);

												int blockoffset = recordoffset + 0x28;

												int heading = -1;

												while (blockoffset < recordoffset + recordsize) {
													long blocktype = getVal(blockoffset, 0x2);
													int blocksize = (int)getVal(blockoffset + 0x2, 0x4);

													if (blocktype == 0x14L) {
														if (recordHeading > 180)
															recordHeading = recordHeading - 360;
														heading = (int)Math.Round(getFloat(blockoffset + 0x8) + recordHeading);
														if (heading < 0) heading += 360;
														if (heading > 360) heading -= 360;
													}

													blockoffset += blocksize;
												}

												//store data
												ilsCount += 1;
												// ILS entries collect across every file scanned so
												// far, so a runway can find an ILS from a file read
												// earlier.
												arr_IlsIcao = (string[])Utils.CopyArray(arr_IlsIcao, new string[ilsCount + 1]);
												arr_IlsFreq = (string[])Utils.CopyArray(arr_IlsFreq, new string[ilsCount + 1]);
												arr_IlsHeading = (int[])Utils.CopyArray(arr_IlsHeading, new int[ilsCount + 1]);
												arr_IlsFreq[ilsCount - 1] = recordfreqs;
												arr_IlsIcao[ilsCount - 1] = recordIcao;
												arr_IlsHeading[ilsCount - 1] = heading;
											}

											recordoffset += recordsize;
										}
									}
								}
							}


							//Scan sections for airport records (00000003)
							for (int sec = 0; sec <= sections - 1; sec += 1) {
								Application.DoEvents();
								if ((int)getVal(sec * 20 + 56, 4) == 0x3) {
									int numSubs = (int)getVal(sec * 20 + 64, 4);
									int storeSectionStart = (int)getVal(sec * 20 + 68, 4);

									for (int sub = 0; sub <= numSubs - 1; sub += 1) {
										int numrecords = (int)getVal(storeSectionStart + sub * 16 + 0x4, 4);
										int recordoffset = (int)getVal(storeSectionStart + sub * 16 + 0x8, 4);

										for (int rec = 0x1; rec <= numrecords; rec += 1) {
											//Output xml
											XmlElement el1 = doc.CreateElement("Airport");

											// PrependChild puts each airport before the previous
											// one, so each file lists its airports in reverse
											// reading order.
											doc.DocumentElement.PrependChild(el1);

											apCount += 1;

											int recordsize = (int)getVal(recordoffset + 0x2, 0x4);
											byte recordheads = (byte)getVal(recordoffset + 0x6, 0x1);

											//store values
											double reclon = getVal(recordoffset + 0xC, 0x4) * 4.470348358154297E-07 - 180d;
											// Both coordinates are stored as unsigned counts
											// scaled across the globe: a raw 0 gives longitude
											// -180 and latitude 90, and latitude falls as the raw
											// value grows. Altitude is in thousandths of a meter
											// and is converted to feet, so 500000 gives 1640.
											double reclat = 90d - getVal(recordoffset + 0x10, 0x4) * 3.3527612686157227E-07;
											int recalt = (int)Math.Round(getVal(recordoffset + 0x14, 0x4) / 1000d * 3.2808399);

											string recicao = getICAO((int)getVal(recordoffset + 0x28, 0x4), true);
											//Depending on wavid there is either one or two long offsets from 0x28 to the table
											int blockoffset;

											// The name block is expected at +0x34; otherwise +0x38
											// is used.
											if (getVal(recordoffset + 0x34, 0x2) == 0x19)
												blockoffset = recordoffset + 0x34;
											else
												blockoffset = recordoffset + 0x38;

											int blocktype = (int)getVal(blockoffset, 0x2);
											string recname = "";

											//Find airport name
											while (!(blocktype == 4 | blockoffset >= recordoffset + recordsize)) {
												int blocksize = (int)(getVal(blockoffset + 0x2, 0x4) - 0x2);

												if (blocktype == 0x19) {
													for (int cnt4 = 0; cnt4 <= blocksize - 1 - 4; cnt4 += 1) {
														if (getVal(blockoffset + 0x6 + cnt4, 0x1) == 0x0)
															break;
														else
															recname = recname + Conversions.ToString(Strings.Chr((int)getVal(blockoffset + 0x6 + cnt4, 0x1)));
													}
												}

												blockoffset = blockoffset + blocksize + 0x2;
												blocktype = (int)getVal(blockoffset, 0x2);
											}

											XmlElement el2 = doc.CreateElement("ICAO");
											XmlText tx2 = doc.CreateTextNode(recicao);
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											el2 = doc.CreateElement("Name");
											tx2 = doc.CreateTextNode(recname);
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											el2 = doc.CreateElement("Lat");
											tx2 = doc.CreateTextNode(reclat.ToString(CultureInfo.InvariantCulture));
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											el2 = doc.CreateElement("Lon");
											tx2 = doc.CreateTextNode(reclon.ToString(CultureInfo.InvariantCulture));
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											el2 = doc.CreateElement("Alt");
											tx2 = doc.CreateTextNode(recalt.ToString(CultureInfo.InvariantCulture));
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											el2 = doc.CreateElement("Rwys");
											tx2 = doc.CreateTextNode(recordheads.ToString(CultureInfo.InvariantCulture));
											el1.AppendChild(el2);
											el2.AppendChild(tx2);

											string[] recrw = new string[recordheads + 1];
											int[] recrwlen = new int[recordheads + 1];
											byte[] recrwhead1 = new byte[recordheads + 1];
											byte[] recrwhead2 = new byte[recordheads + 1];
											byte[] recrwdesig1 = new byte[recordheads + 1];
											byte[] recrwdesig2 = new byte[recordheads + 1];

											string[] recrwident1 = new string[recordheads + 1];
											string[] recrwident2 = new string[recordheads + 1];
											string[] recrwils1 = new string[recordheads + 1];
											string[] recrwils2 = new string[recordheads + 1];
											string[] recrwilsfreq1 = new string[recordheads + 1];
											string[] recrwilsfreq2 = new string[recordheads + 1];
											int[] recrwilsheading1 = new int[recordheads + 1];
											int[] recrwilsheading2 = new int[recordheads + 1];

											//Find runway surface and create identifier
											//only continue if there are any runways on the record
											if (recordheads > 0) {
												for (int cnt4 = 0; cnt4 <= recordheads - 1; cnt4 += 1) {
													XmlElement rwy = doc.CreateElement("Rwy");

													//store values
													var blocktype2 = (int)getVal(blockoffset, 0x2);

													//Locate Runway Data
													while (blocktype2 != 4) {
														blockoffset = (int)(blockoffset + getVal(blockoffset + 0x2, 0x4));
														blocktype2 = (int)getVal(blockoffset, 0x2);
													}

													int rwblocksize = (int)getVal(blockoffset + 0x2, 0x4);

													int recrwsurn = (int)getVal(blockoffset + 0x6, 0x2);

													// Surface codes without a name here are written as
													// Unknown.
													switch (recrwsurn) {
														case 0: recrw[cnt4] = "Concrete"; break;
														case 1: recrw[cnt4] = "Grass"; break;
														case 2: recrw[cnt4] = "Water"; break;
														case 4: recrw[cnt4] = "Asphalt"; break;
														case 7: recrw[cnt4] = "Clay"; break;
														case 8: recrw[cnt4] = "Snow"; break;
														case 9: recrw[cnt4] = "Ice"; break;
														case 12: recrw[cnt4] = "Dirt"; break;
														case 13: recrw[cnt4] = "Coral"; break;
														case 14: recrw[cnt4] = "Gravel"; break;
														case 15: recrw[cnt4] = "Oil Treated"; break;
														case 16: recrw[cnt4] = "Steel Mats"; break;
														case 17: recrw[cnt4] = "Bituminous"; break;
														case 18: recrw[cnt4] = "Brick"; break;
														case 19: recrw[cnt4] = "Macadam"; break;
														case 20: recrw[cnt4] = "Planks"; break;
														case 21: recrw[cnt4] = "Sand"; break;
														case 22: recrw[cnt4] = "Shale"; break;
														case 23: recrw[cnt4] = "Tarmac"; break;
														default: recrw[cnt4] = "Unknown"; break;
													}

													recrwhead1[cnt4] = (byte)getVal(blockoffset + 0x8, 0x1);
													recrwdesig1[cnt4] = (byte)getVal(blockoffset + 0x9, 0x1);
													recrwident1[cnt4] = (Conversions.ToString(recrwhead1[cnt4]));
													// Runway numbers 37 to 44 stand for compass
													// directions, and designator codes 1 to 6 append L,
													// R, C, W, A or B. So number 9 with designator 1
													// gives 9L, and number 37 with no designator gives
													// N.
													if (recrwhead1[cnt4] == 37) recrwident1[cnt4] = "N";
													if (recrwhead1[cnt4] == 38) recrwident1[cnt4] = "NE";
													if (recrwhead1[cnt4] == 39) recrwident1[cnt4] = "E";
													if (recrwhead1[cnt4] == 40) recrwident1[cnt4] = "SE";
													if (recrwhead1[cnt4] == 41) recrwident1[cnt4] = "S";
													if (recrwhead1[cnt4] == 42) recrwident1[cnt4] = "SW";
													if (recrwhead1[cnt4] == 43) recrwident1[cnt4] = "W";
													if (recrwhead1[cnt4] == 44) recrwident1[cnt4] = "NW";

													if (recrwdesig1[cnt4] == 1) recrwident1[cnt4] = recrwident1[cnt4] + "L";
													if (recrwdesig1[cnt4] == 2) recrwident1[cnt4] = recrwident1[cnt4] + "R";
													if (recrwdesig1[cnt4] == 3) recrwident1[cnt4] = recrwident1[cnt4] + "C";
													if (recrwdesig1[cnt4] == 4) recrwident1[cnt4] = recrwident1[cnt4] + "W";
													if (recrwdesig1[cnt4] == 5) recrwident1[cnt4] = recrwident1[cnt4] + "A";
													if (recrwdesig1[cnt4] == 6) recrwident1[cnt4] = recrwident1[cnt4] + "B";

													recrwhead2[cnt4] = (byte)getVal(blockoffset + 0xA, 0x1);
													recrwdesig2[cnt4] = (byte)getVal(blockoffset + 0xB, 0x1);
													recrwident2[cnt4] = (Conversions.ToString(recrwhead2[cnt4]));

													if (recrwhead2[cnt4] == 37) recrwident2[cnt4] = "N";
													if (recrwhead2[cnt4] == 38) recrwident2[cnt4] = "NE";
													if (recrwhead2[cnt4] == 39) recrwident2[cnt4] = "E";
													if (recrwhead2[cnt4] == 40) recrwident2[cnt4] = "SE";
													if (recrwhead2[cnt4] == 41) recrwident2[cnt4] = "S";
													if (recrwhead2[cnt4] == 42) recrwident2[cnt4] = "SW";
													if (recrwhead2[cnt4] == 43) recrwident2[cnt4] = "W";
													if (recrwhead2[cnt4] == 44) recrwident2[cnt4] = "NW";

													if (recrwdesig2[cnt4] == 1) recrwident2[cnt4] = recrwident2[cnt4] + "L";
													if (recrwdesig2[cnt4] == 2) recrwident2[cnt4] = recrwident2[cnt4] + "R";
													if (recrwdesig2[cnt4] == 3) recrwident2[cnt4] = recrwident2[cnt4] + "C";
													if (recrwdesig2[cnt4] == 4) recrwident2[cnt4] = recrwident2[cnt4] + "W";
													if (recrwdesig2[cnt4] == 5) recrwident2[cnt4] = recrwident2[cnt4] + "A";
													if (recrwdesig2[cnt4] == 6) recrwident2[cnt4] = recrwident2[cnt4] + "B";

													//ILS idents of both runway ends
													recrwils1[cnt4] = getICAO((int)getVal(blockoffset + 0xC, 0x4), false);
													recrwils2[cnt4] = getICAO((int)getVal(blockoffset + 0x10, 0x4), false);
													recrwilsfreq1[cnt4] = "";
													recrwilsfreq2[cnt4] = "";
													recrwilsheading1[cnt4] = -1;
													recrwilsheading2[cnt4] = -1;

													// A zero ILS field gives an empty ident and skips
													// the lookup.
													if (Operators.CompareString(recrwils1[cnt4], "", false) != 0) {
														for (int ils = 0; ils <= ilsCount - 1; ils += 1) {
															if (Operators.CompareString(arr_IlsIcao[ils], recrwils1[cnt4], false) == 0) {
																// A matched ILS entry is overwritten with XXXX so it
																// serves only one runway end; a later end with the
																// same ident finds the next matching entry.
																arr_IlsIcao[ils] = "XXXX";
																recrwilsfreq1[cnt4] = arr_IlsFreq[ils];
																recrwilsheading1[cnt4] = arr_IlsHeading[ils];
																break;
															}
														}
													}

													if (Operators.CompareString(recrwils2[cnt4], "", false) != 0) {
														for (int ils = 0; ils <= ilsCount - 1; ils += 1) {
															if (Operators.CompareString(arr_IlsIcao[ils], recrwils2[cnt4], false) == 0) {
																arr_IlsIcao[ils] = "XXXX";
																recrwilsfreq2[cnt4] = arr_IlsFreq[ils];
																recrwilsheading2[cnt4] = arr_IlsHeading[ils];
																break;
															}
														}
													}

													recrwlen[cnt4] = (int)Math.Round(getFloat(blockoffset + 0x20) * 3.2808399);

													el2 = doc.CreateElement("Nam1");
													tx2 = doc.CreateTextNode(recrwident1[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("Nam2");
													tx2 = doc.CreateTextNode(recrwident2[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("Surf");
													tx2 = doc.CreateTextNode(recrw[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("Len");
													tx2 = doc.CreateTextNode(Conversions.ToString(recrwlen[cnt4]));
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSId1");
													tx2 = doc.CreateTextNode(recrwils1[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSFq1");
													tx2 = doc.CreateTextNode(recrwilsfreq1[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSHg1");
													tx2 = doc.CreateTextNode(Conversions.ToString(recrwilsheading1[cnt4]));
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSId2");
													tx2 = doc.CreateTextNode(recrwils2[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSFq2");
													tx2 = doc.CreateTextNode(recrwilsfreq2[cnt4]);
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el2 = doc.CreateElement("ILSHg2");
													tx2 = doc.CreateTextNode(Conversions.ToString(recrwilsheading2[cnt4]));
													rwy.AppendChild(el2);
													el2.AppendChild(tx2);

													el1.AppendChild(rwy);

													blockoffset = blockoffset + rwblocksize;
												}
											}

											// When apCount reaches appfile, the current document
											// is saved and a fresh one started. With 3000,
											// airports 1 to 3000 go to aplist0.xml and the 3001st
											// starts aplist1.xml; whatever remains is saved after
											// the loop.
											recordoffset += recordsize;

											//Split the list into several files
											if (apCount - appfile == 0) {
												apCount = 0;
												doc.Save("aplist" + Conversions.ToString(fileNr) + ".xml");
												fileNr += 1;
												doc = new XmlDocument();
												dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
												root = doc.CreateElement("AirportList");
												doc.InsertBefore(dec, doc.DocumentElement);
												doc.AppendChild(root);
											}
										}
									}
								}
							}
						} else {
							if (debug)
							{
								AddLb("Error processing " + newFileName + ", skipping it!");
							}
						}
					}
				}

				// The last document is always saved, even if it holds no airports.
				doc.Save("aplist" + Conversions.ToString(fileNr) + ".xml");

				AddLb("Airport List created!");

				My.MyProject.Forms.progressForm.Close();

				// Only Yes starts the transfer; with No or Cancel the files stay for Button5.
				if (MessageBox.Show("Airport List successfully created, transfer it now?", "Upload Airport List", MessageBoxButtons.YesNoCancel) == DialogResult.Yes) {
					Thread SendThread = new Thread(SendApThread);
					SendThread.IsBackground = true;
					SendThread.Start();
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				AddLb("Process error: " + ex.ToString());
				AddLb("Error in file: " + newFileName);
				ProjectData.ClearProjectError();

			}
		}

		/// <summary>
		/// Reads four bytes of the shared buffer at 0-based pos as a float in the machine's byte
		/// order.
		/// </summary>
		private float getFloat(int pos)
		{
			return BitConverter.ToSingle(bytes, pos);
		}
		/// <summary>
		/// Reads length bytes of the shared buffer at 0-based pos as a little-endian unsigned
		/// value, building its hex string from the last byte backwards. Bytes 34 12 with length 2
		/// give 1234 hex, which is 4660. A position past the end of the buffer throws, and
		/// CheckFile turns that into a rejected file.
		/// </summary>
		private long getVal(int pos, int length)
		{
			//get the values and convert to hex
			System.Text.StringBuilder tStr = new System.Text.StringBuilder(length * 2);

			for (int cnt = 0; cnt <= length - 1; cnt++) {
				string tmpHex = Conversion.Hex(bytes[pos + length - cnt - 1]);
				if (tmpHex.Length == 1) {
					tmpHex = "0" + tmpHex;
				}
				tStr.Append(tmpHex);
			}
			string tmpStr = tStr.ToString();

			return Conversions.ToLong("&H" + tmpStr);
		}

        /// <summary>
        /// Asks for the scan mode and the simulator root. In full mode the scenery.cfg dialog
        /// follows, and its FileName is what ProcessThread reads. The scan runs on a foreground
        /// thread, so closing the form does not end it.
        /// </summary>
        private void Button4_Click(object sender, System.EventArgs e)
		{
			if (My.MyProject.Forms.Dialog2.ShowDialog() == DialogResult.OK) {
				alQuick = My.MyProject.Forms.Dialog2.rB2.Checked;

				fbd1.Description = "Please choose your Simulator root directory...";
				fbd1.ShowDialog();

				if (Operators.CompareString(fbd1.SelectedPath, "", false) == 0) {
					AddLb("No Flight Simulator directory choosen");
				} else {
					AddLb(fbd1.SelectedPath + " selected");
					if (!alQuick)
						ofdScenery.ShowDialog();

					Thread AirportlistThread = new Thread(ProcessThread);
					AirportlistThread.Priority = ThreadPriority.Highest;
					AirportlistThread.Start();
				}

			}

		}

		/// <summary>
		/// Sends a previously built airport list without rebuilding it.
		/// </summary>
		private void Button5_Click(object sender, System.EventArgs e)
		{
			Thread SendThread = new Thread(SendApThread);
			SendThread.IsBackground = true;
			SendThread.Start();
		}

		/// <summary>
		/// Sends the saved airport list to every connected client. The telemetry and traffic timers
		/// are stopped and their intervals set to ten minutes so no other messages mix with the
		/// file. [+APL] announces the transfer, the aplist*.xml files are zipped flat into
		/// aplist.zip and sent whole with SendFile, and [!APL] follows after ten seconds per
		/// client. The timers restart with the ten-minute intervals, which stay until a client's SD
		/// message sets new ones.
		/// </summary>
		private void SendApThread()
		{
			string[] apFiles = Directory.GetFiles(Directory.GetCurrentDirectory(), "aplist*.xml");
			if (apFiles.Length < 1) {
				AddLb("No Airport List found, was it created?");
				return;
			}

			tRefresh.Enabled = false;
			tAIRefresh.Enabled = false;
			tRefresh.Interval = 600000;
			tAIRefresh.Interval = 600000;
			sendMessage("[+APL]", 99);
			AddLb("Packing Airport List...");
			using (ZipFile zip = new ZipFile()) {
				foreach (string apFile in apFiles) {
					zip.AddFile(apFile, "");
				}
				zip.Save("aplist.zip");
			}
			AddLb("Packed Airport List...");
			AddLb("Sending Airport List...");
			Thread.Sleep(1000);
			byte count = 0;
			byte i = 0;
			do {
				try {
					if (clientState[i] == 1) {
						sClient[i].SendFile("aplist.zip");
						count += 1;
					}
				} catch (Exception ex) {
					ProjectData.SetProjectError(ex);
					if (debug)
					{
						AddLb("Send File: " + ex.ToString());
					}
					ProjectData.ClearProjectError();
				}
				unchecked { i += 1; }
			} while (i <= 4);
			// Waits ten seconds per client that received the file, so four clients wait 40 s.
			Thread.Sleep(count * 10000);
			AddLb("Sent Airport List!");
			sendMessage("[!APL]", 99);
			tRefresh.Enabled = true;
			tAIRefresh.Enabled = true;
		}
	}
}
