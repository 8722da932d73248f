using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace FsMovMapServer2
{
	// Asks how to create the Airport List: quick (rB2) or full
	[DesignerGenerated()]
	public partial class Dialog2 : Form
	{
		public Dialog2()
		{
			InitializeComponent();
		}
	}
}
