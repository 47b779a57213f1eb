using System;
using System.Windows.Forms;
using CEchart;

namespace Example
{
	static class Program
	{
		// A host form: one ProcessChart filling it, fed the readings given on the command line.
		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form();
			ProcessChart chart = new ProcessChart();
			chart.Dock = DockStyle.Fill;
			form.Controls.Add(chart);
			form.Shown += delegate
			{
				foreach (string arg in args) chart.AddValue(int.Parse(arg));
			};
			Application.Run(form);
		}
	}
}
