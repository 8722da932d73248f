using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace FsMovMapServer2
{
	public partial class progressForm : System.Windows.Forms.Form
	{
		#region Designer Methods and Properties
		private System.ComponentModel.IContainer components;

		[AccessedThroughProperty("ProgressBar1")]
		private ProgressBar _ProgressBar1;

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
			this.ProgressBar1 = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// ProgressBar1
			// 
			this.ProgressBar1.Location = new System.Drawing.Point(12, 12);
			this.ProgressBar1.Name = "ProgressBar1";
			this.ProgressBar1.Size = new System.Drawing.Size(360, 23);
			this.ProgressBar1.TabIndex = 0;
			// 
			// progressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 47);
			this.ControlBox = false;
			this.Controls.Add(this.ProgressBar1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "progressForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Creating Airport List...";
			this.ResumeLayout(false);

		}

		internal virtual ProgressBar ProgressBar1 {
			get {
				return _ProgressBar1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_ProgressBar1 = value;
			}
		}
		#endregion
	}
}
