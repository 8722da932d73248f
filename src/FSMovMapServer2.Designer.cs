using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace FsMovMapServer2
{
	public partial class FSMovMapServer2 : System.Windows.Forms.Form
	{
		#region Designer Methods and Properties
		private System.ComponentModel.IContainer components;

		[AccessedThroughProperty("Button2")]
		private Button _Button2;
		[AccessedThroughProperty("ListBox1")]
		private ListBox _ListBox1;
		[AccessedThroughProperty("ButtonConnect")]
		private Button _ButtonConnect;
		[AccessedThroughProperty("Timer1")]
		private Timer _Timer1;
		[AccessedThroughProperty("Label4")]
		private Label _Label4;
		[AccessedThroughProperty("Timer3")]
		private Timer _Timer3;
		[AccessedThroughProperty("Label3")]
		private Label _Label3;
		[AccessedThroughProperty("Label5")]
		private Label _Label5;
		[AccessedThroughProperty("OpenFileDialog1")]
		private OpenFileDialog _OpenFileDialog1;
		[AccessedThroughProperty("Button1")]
		private Button _Button1;
		[AccessedThroughProperty("timerFSXwait")]
		private Timer _timerFSXwait;
		[AccessedThroughProperty("sendVerTimer")]
		private Timer _sendVerTimer;
		[AccessedThroughProperty("Label1")]
		private Label _Label1;
		[AccessedThroughProperty("ListBox2")]
		private ListBox _ListBox2;
		[AccessedThroughProperty("tFplDir")]
		private TextBox _tFplDir;
		[AccessedThroughProperty("Label2")]
		private Label _Label2;
		[AccessedThroughProperty("fbd1")]
		private FolderBrowserDialog _fbd1;
		[AccessedThroughProperty("Button3")]
		private Button _Button3;
		[AccessedThroughProperty("Button4")]
		private Button _Button4;
		[AccessedThroughProperty("Button5")]
		private Button _Button5;
		[AccessedThroughProperty("ofdScenery")]
		private OpenFileDialog _ofdScenery;

		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSMovMapServer2));
			this.Button2 = new System.Windows.Forms.Button();
			this.ListBox1 = new System.Windows.Forms.ListBox();
			this.ButtonConnect = new System.Windows.Forms.Button();
			this.Timer1 = new System.Windows.Forms.Timer(this.components);
			this.Label4 = new System.Windows.Forms.Label();
			this.Timer3 = new System.Windows.Forms.Timer(this.components);
			this.Label3 = new System.Windows.Forms.Label();
			this.Label5 = new System.Windows.Forms.Label();
			this.OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.Button1 = new System.Windows.Forms.Button();
			this.timerFSXwait = new System.Windows.Forms.Timer(this.components);
			this.sendVerTimer = new System.Windows.Forms.Timer(this.components);
			this.Label1 = new System.Windows.Forms.Label();
			this.ListBox2 = new System.Windows.Forms.ListBox();
			this.tFplDir = new System.Windows.Forms.TextBox();
			this.Label2 = new System.Windows.Forms.Label();
			this.fbd1 = new System.Windows.Forms.FolderBrowserDialog();
			this.Button3 = new System.Windows.Forms.Button();
			this.Button4 = new System.Windows.Forms.Button();
			this.Button5 = new System.Windows.Forms.Button();
			this.ofdScenery = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// Button2
			// 
			this.Button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Button2.Location = new System.Drawing.Point(141, 523);
			this.Button2.Name = "Button2";
			this.Button2.Size = new System.Drawing.Size(115, 40);
			this.Button2.TabIndex = 2;
			this.Button2.Text = "Stop Server";
			this.Button2.UseVisualStyleBackColor = true;
			// 
			// ListBox1
			// 
			this.ListBox1.FormattingEnabled = true;
			this.ListBox1.HorizontalScrollbar = true;
			this.ListBox1.Location = new System.Drawing.Point(14, 183);
			this.ListBox1.Name = "ListBox1";
			this.ListBox1.Size = new System.Drawing.Size(601, 277);
			this.ListBox1.TabIndex = 10;
			// 
			// ButtonConnect
			// 
			this.ButtonConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ButtonConnect.Location = new System.Drawing.Point(141, 477);
			this.ButtonConnect.Name = "ButtonConnect";
			this.ButtonConnect.Size = new System.Drawing.Size(115, 40);
			this.ButtonConnect.TabIndex = 1;
			this.ButtonConnect.Text = "Start Server";
			this.ButtonConnect.UseVisualStyleBackColor = true;
			// 
			// Timer1
			// 
			this.Timer1.Interval = 3000;
			// 
			// Label4
			// 
			this.Label4.AutoSize = true;
			this.Label4.BackColor = System.Drawing.Color.Transparent;
			this.Label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.0F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Label4.Location = new System.Drawing.Point(12, 8);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(101, 20);
			this.Label4.TabIndex = 18;
			this.Label4.Text = "Quick start:";
			// 
			// Timer3
			// 
			this.Timer3.Interval = 2666;
			// 
			// Label3
			// 
			this.Label3.AutoSize = true;
			this.Label3.BackColor = System.Drawing.Color.Transparent;
			this.Label3.Location = new System.Drawing.Point(11, 28);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(399, 143);
			this.Label3.TabIndex = 17;
			this.Label3.Text = resources.GetString("Label3.Text");
			// 
			// Label5
			// 
			this.Label5.AutoSize = true;
			this.Label5.BackColor = System.Drawing.Color.Transparent;
			this.Label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Label5.ForeColor = System.Drawing.Color.MidnightBlue;
			this.Label5.Location = new System.Drawing.Point(138, 158);
			this.Label5.Name = "Label5";
			this.Label5.Size = new System.Drawing.Size(87, 13);
			this.Label5.TabIndex = 19;
			this.Label5.Text = "www.brilelia.example";
			// 
			// Button1
			// 
			this.Button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.Button1.Location = new System.Drawing.Point(262, 537);
			this.Button1.Name = "Button1";
			this.Button1.Size = new System.Drawing.Size(172, 27);
			this.Button1.TabIndex = 3;
			this.Button1.Text = "Import flightplan";
			this.Button1.UseVisualStyleBackColor = true;
			// 
			// timerFSXwait
			// 
			this.timerFSXwait.Interval = 5000;
			// 
			// sendVerTimer
			// 
			this.sendVerTimer.Interval = 300;
			// 
			// Label1
			// 
			this.Label1.AutoSize = true;
			this.Label1.BackColor = System.Drawing.Color.Transparent;
			this.Label1.Location = new System.Drawing.Point(13, 466);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(54, 13);
			this.Label1.TabIndex = 12;
			this.Label1.Text = "Server IP:";
			// 
			// ListBox2
			// 
			this.ListBox2.FormattingEnabled = true;
			this.ListBox2.Location = new System.Drawing.Point(14, 482);
			this.ListBox2.Name = "ListBox2";
			this.ListBox2.Size = new System.Drawing.Size(120, 82);
			this.ListBox2.TabIndex = 16;
			this.ListBox2.TabStop = false;
			// 
			// tFplDir
			// 
			this.tFplDir.Location = new System.Drawing.Point(118, 572);
			this.tFplDir.Name = "tFplDir";
			this.tFplDir.Size = new System.Drawing.Size(399, 20);
			this.tFplDir.TabIndex = 25;
			this.tFplDir.Text = "C:\\Users\\User\\Documents\\Flight Simulator X-Files";
			// 
			// Label2
			// 
			this.Label2.AutoSize = true;
			this.Label2.BackColor = System.Drawing.Color.Transparent;
			this.Label2.Location = new System.Drawing.Point(15, 575);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(98, 13);
			this.Label2.TabIndex = 26;
			this.Label2.Text = "Flightplan directory:";
			// 
			// Button3
			// 
			this.Button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Button3.Location = new System.Drawing.Point(523, 570);
			this.Button3.Name = "Button3";
			this.Button3.Size = new System.Drawing.Size(92, 23);
			this.Button3.TabIndex = 27;
			this.Button3.Text = "Select";
			this.Button3.UseVisualStyleBackColor = true;
			// 
			// Button4
			// 
			this.Button4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.Button4.Location = new System.Drawing.Point(262, 477);
			this.Button4.Name = "Button4";
			this.Button4.Size = new System.Drawing.Size(172, 23);
			this.Button4.TabIndex = 28;
			this.Button4.Text = "Create Airport List";
			this.Button4.UseVisualStyleBackColor = true;
			// 
			// Button5
			// 
			this.Button5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.Button5.Location = new System.Drawing.Point(262, 506);
			this.Button5.Name = "Button5";
			this.Button5.Size = new System.Drawing.Size(172, 25);
			this.Button5.TabIndex = 29;
			this.Button5.Text = "Transfer Airport List";
			this.Button5.UseVisualStyleBackColor = true;
			// 
			// ofdScenery
			// 
			this.ofdScenery.FileName = "scenery.cfg";
			this.ofdScenery.Filter = "Config files (*.cfg)|*.cfg";
			this.ofdScenery.InitialDirectory = "C:\\programData\\Microsoft\\Fsx\\";
			this.ofdScenery.Title = "Select Scenery.cfg";
			// 
			// FSMovMapServer2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = (System.Drawing.Image)(resources.GetObject("$this.BackgroundImage"));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.ClientSize = new System.Drawing.Size(625, 606);
			this.Controls.Add(this.Button5);
			this.Controls.Add(this.Button4);
			this.Controls.Add(this.Button3);
			this.Controls.Add(this.Label2);
			this.Controls.Add(this.tFplDir);
			this.Controls.Add(this.Button1);
			this.Controls.Add(this.Label5);
			this.Controls.Add(this.Label4);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.ListBox2);
			this.Controls.Add(this.Button2);
			this.Controls.Add(this.Label1);
			this.Controls.Add(this.ListBox1);
			this.Controls.Add(this.ButtonConnect);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FSMovMapServer2";
			this.Text = "FsMovMapServer2";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		internal virtual Button Button2 {
			get {
				return _Button2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Button2_Click;
				if (_Button2 != null) {
					_Button2.Click -= val;
				}
				_Button2 = value;
				if (_Button2 != null) {
					_Button2.Click += val;
				}
			}
		}

		internal virtual ListBox ListBox1 {
			get {
				return _ListBox1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_ListBox1 = value;
			}
		}

		internal virtual Button ButtonConnect {
			get {
				return _ButtonConnect;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = ButtonConnect_Click;
				if (_ButtonConnect != null) {
					_ButtonConnect.Click -= val;
				}
				_ButtonConnect = value;
				if (_ButtonConnect != null) {
					_ButtonConnect.Click += val;
				}
			}
		}

		internal virtual Timer Timer1 {
			get {
				return _Timer1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Timer1_Tick;
				if (_Timer1 != null) {
					_Timer1.Tick -= val;
				}
				_Timer1 = value;
				if (_Timer1 != null) {
					_Timer1.Tick += val;
				}
			}
		}

		internal virtual Label Label4 {
			get {
				return _Label4;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_Label4 = value;
			}
		}

		internal virtual Timer Timer3 {
			get {
				return _Timer3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Timer3_Tick;
				if (_Timer3 != null) {
					_Timer3.Tick -= val;
				}
				_Timer3 = value;
				if (_Timer3 != null) {
					_Timer3.Tick += val;
				}
			}
		}

		internal virtual Label Label3 {
			get {
				return _Label3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_Label3 = value;
			}
		}

		internal virtual Label Label5 {
			get {
				return _Label5;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Label5_Click;
				if (_Label5 != null) {
					_Label5.Click -= val;
				}
				_Label5 = value;
				if (_Label5 != null) {
					_Label5.Click += val;
				}
			}
		}

		internal virtual OpenFileDialog OpenFileDialog1 {
			get {
				return _OpenFileDialog1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_OpenFileDialog1 = value;
			}
		}

		internal virtual Button Button1 {
			get {
				return _Button1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Button1_Click;
				if (_Button1 != null) {
					_Button1.Click -= val;
				}
				_Button1 = value;
				if (_Button1 != null) {
					_Button1.Click += val;
				}
			}
		}

		internal virtual Timer timerFSXwait {
			get {
				return _timerFSXwait;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = timerFSXwait_Tick;
				if (_timerFSXwait != null) {
					_timerFSXwait.Tick -= val;
				}
				_timerFSXwait = value;
				if (_timerFSXwait != null) {
					_timerFSXwait.Tick += val;
				}
			}
		}

		internal virtual Timer sendVerTimer {
			get {
				return _sendVerTimer;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = sendVerTimer_Tick;
				if (_sendVerTimer != null) {
					_sendVerTimer.Tick -= val;
				}
				_sendVerTimer = value;
				if (_sendVerTimer != null) {
					_sendVerTimer.Tick += val;
				}
			}
		}

		internal virtual Label Label1 {
			get {
				return _Label1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_Label1 = value;
			}
		}

		internal virtual ListBox ListBox2 {
			get {
				return _ListBox2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_ListBox2 = value;
			}
		}

		internal virtual TextBox tFplDir {
			get {
				return _tFplDir;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_tFplDir = value;
			}
		}

		internal virtual Label Label2 {
			get {
				return _Label2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_Label2 = value;
			}
		}

		internal virtual FolderBrowserDialog fbd1 {
			get {
				return _fbd1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_fbd1 = value;
			}
		}

		internal virtual Button Button3 {
			get {
				return _Button3;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Button3_Click;
				if (_Button3 != null) {
					_Button3.Click -= val;
				}
				_Button3 = value;
				if (_Button3 != null) {
					_Button3.Click += val;
				}
			}
		}

		internal virtual Button Button4 {
			get {
				return _Button4;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Button4_Click;
				if (_Button4 != null) {
					_Button4.Click -= val;
				}
				_Button4 = value;
				if (_Button4 != null) {
					_Button4.Click += val;
				}
			}
		}

		internal virtual Button Button5 {
			get {
				return _Button5;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler val = Button5_Click;
				if (_Button5 != null) {
					_Button5.Click -= val;
				}
				_Button5 = value;
				if (_Button5 != null) {
					_Button5.Click += val;
				}
			}
		}

		internal virtual OpenFileDialog ofdScenery {
			get {
				return _ofdScenery;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_ofdScenery = value;
			}
		}
		#endregion
	}
}
