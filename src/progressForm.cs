using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace FsMovMapServer2
{
	// Shows the progress of creating the Airport List
	[DesignerGenerated()]
	public partial class progressForm : Form
	{
		public progressForm()
		{
			InitializeComponent();
		}
	}
}
