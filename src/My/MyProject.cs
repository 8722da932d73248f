/*
 * Starts the program through the Visual Basic application model and supplies the lazily created My
 * objects. MyApplication.Main hands the command line to the MyProject.Application instance of its
 * thread, whose Run calls OnCreateMainForm to build FSMovMapServer2 as the main form.
 * MyProject.Forms hands out single instances of the dialogs and the progress form that other code
 * shows. MySettingsProperty holds one settings object that all threads share.
 */
using System;
using System.Configuration;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace FsMovMapServer2.My
{
	// The Visual Basic application model: MyApplication runs FSMovMapServer2 as its main form
	internal class MyApplication : WindowsFormsApplicationBase
	{
		[STAThread()]
		internal static void Main(string[] Args)
		{
			// Run processes Args, then calls OnCreateMainForm and shows that form; the thread
			// running Main owns the MyApplication made here.
			MyProject.Application.Run(Args);
		}

		protected override void OnCreateMainForm()
		{
			this.MainForm = new FSMovMapServer2();
		}
	}

	// My.Application, My.Computer and My.Forms: one of each for every thread, as in Visual Basic
	internal static class MyProject
	{
		[ThreadStatic()]
		private static MyApplication m_Application;
		[ThreadStatic()]
		private static Computer m_Computer;
		[ThreadStatic()]
		private static MyForms m_Forms;

		/// <summary>
		/// Nothing is locked here: because the field is ThreadStatic, a second thread gets its own
		/// MyApplication rather than racing on one.
		/// </summary>
		internal static MyApplication Application {
			get {
				if (m_Application == null) {
					m_Application = new MyApplication();
				}
				return m_Application;
			}
		}

		internal static Computer Computer {
			get {
				if (m_Computer == null) {
					m_Computer = new Computer();
				}
				return m_Computer;
			}
		}

		internal static MyForms Forms {
			get {
				if (m_Forms == null) {
					m_Forms = new MyForms();
				}
				return m_Forms;
			}
		}

		// The default instances of the forms, made anew once one is closed
		internal sealed class MyForms
		{
			private Dialog2 m_Dialog2;
			private Dialog3 m_Dialog3;
			private progressForm m_progressForm;

			public Dialog2 Dialog2 {
				get {
					if (m_Dialog2 == null || m_Dialog2.IsDisposed) {
						m_Dialog2 = new Dialog2();
					}
					return m_Dialog2;
				}
			}

			public Dialog3 Dialog3 {
				get {
					if (m_Dialog3 == null || m_Dialog3.IsDisposed) {
						m_Dialog3 = new Dialog3();
					}
					return m_Dialog3;
				}
			}

			public progressForm progressForm {
				get {
					if (m_progressForm == null || m_progressForm.IsDisposed) {
						m_progressForm = new progressForm();
					}
					return m_progressForm;
				}
			}
		}
	}

	// My.Settings: the user's flightplan directory
	internal sealed class MySettings : ApplicationSettingsBase
	{
		[UserScopedSetting()]
		[DefaultSettingValue("C:\\Users\\User\\Documents\\Flight Simulator X-Files")]
		public string fplDir {
			get {
				return (string)this["fplDir"];
			}
			set {
				this["fplDir"] = value;
			}
		}
	}

	internal static class MySettingsProperty
	{
		/// <summary>
		/// Unlike the ThreadStatic My objects above, this instance is static and shared, and
		/// SettingsBase.Synchronized wraps it so that reads and writes of fplDir from several
		/// threads are thread-safe.
		/// </summary>
		private static MySettings m_Settings = (MySettings)SettingsBase.Synchronized(new MySettings());

		internal static MySettings Settings {
			get {
				return m_Settings;
			}
		}
	}
}
