using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace FsMovMapServer2
{
	public partial class Dialog2 : System.Windows.Forms.Form
	{
		#region Designer Methods and Properties
		private System.ComponentModel.IContainer components;

		[AccessedThroughProperty("rB2")]
		private RadioButton _rB2;
		[AccessedThroughProperty("rB1")]
		private RadioButton _rB1;
		[AccessedThroughProperty("OK_Button")]
		private Button _OK_Button;
		[AccessedThroughProperty("Cancel_Button")]
		private Button _Cancel_Button;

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
			this.rB2 = new System.Windows.Forms.RadioButton();
			this.rB1 = new System.Windows.Forms.RadioButton();
			this.OK_Button = new System.Windows.Forms.Button();
			this.Cancel_Button = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// rB2
			// 
			this.rB2.AutoSize = true;
			this.rB2.Checked = true;
			this.rB2.Location = new System.Drawing.Point(12, 12);
			this.rB2.Name = "rB2";
			this.rB2.Size = new System.Drawing.Size(260, 17);
			this.rB2.TabIndex = 0;
			this.rB2.TabStop = true;
			this.rB2.Text = "Quick: default airports only";
			this.rB2.UseVisualStyleBackColor = true;
			// 
			// rB1
			// 
			this.rB1.AutoSize = true;
			this.rB1.Location = new System.Drawing.Point(12, 35);
			this.rB1.Name = "rB1";
			this.rB1.Size = new System.Drawing.Size(260, 17);
			this.rB1.TabIndex = 1;
			this.rB1.Text = "Full: every scenery area of scenery.cfg";
			this.rB1.UseVisualStyleBackColor = true;
			// 
			// OK_Button
			// 
			this.OK_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.OK_Button.Location = new System.Drawing.Point(116, 66);
			this.OK_Button.Name = "OK_Button";
			this.OK_Button.Size = new System.Drawing.Size(75, 23);
			this.OK_Button.TabIndex = 2;
			this.OK_Button.Text = "OK";
			this.OK_Button.UseVisualStyleBackColor = true;
			// 
			// Cancel_Button
			// 
			this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel_Button.Location = new System.Drawing.Point(197, 66);
			this.Cancel_Button.Name = "Cancel_Button";
			this.Cancel_Button.Size = new System.Drawing.Size(75, 23);
			this.Cancel_Button.TabIndex = 3;
			this.Cancel_Button.Text = "Cancel";
			this.Cancel_Button.UseVisualStyleBackColor = true;
			// 
			// Dialog2
			// 
			this.AcceptButton = this.OK_Button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.Cancel_Button;
			this.ClientSize = new System.Drawing.Size(284, 101);
			this.Controls.Add(this.Cancel_Button);
			this.Controls.Add(this.OK_Button);
			this.Controls.Add(this.rB1);
			this.Controls.Add(this.rB2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Dialog2";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create Airport List";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		internal virtual RadioButton rB2 {
			get {
				return _rB2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_rB2 = value;
			}
		}

		internal virtual RadioButton rB1 {
			get {
				return _rB1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_rB1 = value;
			}
		}

		internal virtual Button OK_Button {
			get {
				return _OK_Button;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_OK_Button = value;
			}
		}

		internal virtual Button Cancel_Button {
			get {
				return _Cancel_Button;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_Cancel_Button = value;
			}
		}
		#endregion
	}
}
