using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace FsMovMapServer2
{
	// Tells that an update is available
	[DesignerGenerated()]
	public partial class Dialog3 : Form
	{
		public Dialog3()
		{
			InitializeComponent();
		}
	}
}
