/*
 * Draws a scrolling line chart of readings clamped to 0–100, next to a bar showing the latest
 * reading. Resizing sizes the history to the chart's width and paints a dashed grid into a base
 * bitmap. AddValue shifts the history left, stores the new reading last, and redraws the line on a
 * fresh copy of that base. Both bitmaps are shared fields swapped into the picture box, and
 * AddValue depends on a resize having already built them with a nonzero chart width.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CEchart
{
	public class ProcessChart : UserControl
	{
		/// <summary>
		/// Int32 history, oldest reading at index 0 and newest at the last index; its length is
		/// TrackSize.
		/// </summary>
		private System.Array m_Values;
		private int m_prevTrackSize = -1;
		private Bitmap m_baseChart;
		private Bitmap m_curChart;
		private int m_scaleHeight;
		private int m_scaleWidth;
		private PictureBox pbChart;
		private Panel panelProgressBar;
		private Panel panelContainer;
		private Label lblValue;
		private System.ComponentModel.IContainer components = null;

		#region Component initialization
		public ProcessChart()
		{
			InitializeComponent();
			// Runs the resize logic once so the history and grid bitmap can exist before the first
			// AddValue call.
			ProcessChart_Resize(this, EventArgs.Empty);
			this.Paint += new PaintEventHandler(ProcessChart_Paint);
		}

		void ProcessChart_Paint(object sender, PaintEventArgs e)
		{
			if (m_curChart != null) pbChart.Image = m_curChart;
		}

		private void ProcessChart_Resize(object sender, EventArgs e)
		{
			panelContainer.Width = this.Width - 2 - 2 * panelContainer.Left;
			panelContainer.Height = this.Height - 2 - 2 * panelContainer.Top;
			lblValue.Height = (int)(panelProgressBar.Height * 0.25);
			
			if (pbChart.Width == 0) return;

			// Roughly one slot per two pixels: a 216-pixel chart gives 216/2+2 = 110 slots.
			int newTrackSize = pbChart.Width / 2 + 2;
			// History is rebuilt, and all readings dropped, when the chart's size changes.
			if (m_prevTrackSize == newTrackSize && m_scaleHeight == pbChart.Height && m_scaleWidth == pbChart.Width) return;

			TrackSize = newTrackSize;
			m_prevTrackSize = TrackSize;
			m_scaleHeight = pbChart.Height;
			m_scaleWidth = pbChart.Width;
			Bitmap oldBase = m_baseChart, oldChart = m_curChart;
			m_baseChart = new Bitmap(pbChart.Width, pbChart.Height);
			Graphics grp = Graphics.FromImage(m_baseChart);
			Pen p = new Pen(lblValue.BackColor);
			p.Width = 1F;

			p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
			for (double i = 0.1; i <= 1; i += 0.1)
			{
				int iYPos = (int)(i * pbChart.Height);
				grp.DrawLine(p, 0, iYPos, pbChart.Width, iYPos);
			}
			p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			grp.DrawLine(p, 0, (int)(0.5 * pbChart.Height), pbChart.Width, (int)(0.5 * pbChart.Height));
			grp.Dispose();
			p.Dispose();
			m_curChart = m_baseChart;
			pbChart.Image = m_baseChart;
			// The current chart is disposed separately only when it is a copy made by AddValue, so
			// the base bitmap is never disposed twice.
			if (oldChart != oldBase) oldChart.Dispose();
			if (oldBase != null) oldBase.Dispose();
		}
		#endregion

		private int TrackSize
		{
			get
			{
				if (m_Values == null) return 0;
				return m_Values.GetLength(0);
			}

			set
			{
				if (value < 2) throw new Exception("TrackSize must be larger then 2");				
				m_Values = System.Array.CreateInstance(typeof(System.Int32), value);
			}
		}

		public void AddValue(int NewVal)
		{			
			lblValue.Height = (int)(panelProgressBar.Height * (double)NewVal / 100);
			for (int i = 0; i < m_Values.GetLength(0) - 1; i++)
			{
				m_Values.SetValue(m_Values.GetValue(i + 1), i);
			}
			if (NewVal > 100) m_Values.SetValue(100, m_Values.GetLength(0) - 1);
			else if (NewVal < 0) m_Values.SetValue(0, m_Values.GetLength(0) - 1);
			else m_Values.SetValue(NewVal, m_Values.GetLength(0) - 1);

			Bitmap nChart = (Bitmap)m_baseChart.Clone();
			Graphics grp = Graphics.FromImage(nChart);
			Pen p = new Pen(Color.Red);
			p.Width = 2F;
			
			// Pixel step between slots: with width 216 and 110 slots, 216/110 ≈ 1.96 rounds to 2.
			int iSpace = (int)Math.Round((double)(m_scaleWidth) / TrackSize, 0);
			if (iSpace < 1) iSpace = 1;
				
			int iLinePosPrev = m_scaleWidth;
			int iLinePosNext = m_scaleWidth - iSpace;

			// Segments run from the right edge leftwards, newest first; the loop stops at index 1,
			// so the oldest slot is never drawn.
			for (int iPos = TrackSize-1; iPos > 1; iPos--)
			{
				// Maps 0–100 to pixels and then flips, since y grows downward: height 165 and
				// value 50 give 164*50/100 = 82, so y = 83.
				int iHeightPrevious = (m_scaleHeight - 1) * Convert.ToInt32(m_Values.GetValue(iPos)) / 100;
				int iHeightNext = (m_scaleHeight - 1) * Convert.ToInt32(m_Values.GetValue(iPos - 1)) / 100;
				grp.DrawLine(p, iLinePosPrev, m_scaleHeight - iHeightPrevious, iLinePosNext, m_scaleHeight - iHeightNext);
				iLinePosPrev = iLinePosNext;
				iLinePosNext -= iSpace;
			}
			p.Dispose();
			grp.Dispose();
			m_curChart = nChart;
			pbChart.Image = nChart;
			nChart = null;
			GC.Collect();
		}

		#region Component Designer generated code
		/// <summary>
		/// Дополнительные ресурсы, освобождаемые после использования
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.pbChart = new System.Windows.Forms.PictureBox();
			this.panelProgressBar = new System.Windows.Forms.Panel();
			this.lblValue = new System.Windows.Forms.Label();
			this.panelContainer = new System.Windows.Forms.Panel();
			this.panelProgressBar.SuspendLayout();
			this.panelContainer.SuspendLayout();
			this.SuspendLayout();
			//
			// pbChart
			//
			this.pbChart.BackColor = System.Drawing.Color.Black;
			this.pbChart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pbChart.Location = new System.Drawing.Point(0, 0);
			this.pbChart.Name = "pbChart";
			this.pbChart.Size = new System.Drawing.Size(216, 165);
			//
			// panelProgressBar
			//
			this.panelProgressBar.BackColor = System.Drawing.Color.DimGray;
			this.panelProgressBar.Controls.Add(this.lblValue);
			this.panelProgressBar.Dock = System.Windows.Forms.DockStyle.Right;
			this.panelProgressBar.Location = new System.Drawing.Point(216, 0);
			this.panelProgressBar.Name = "panelProgressBar";
			this.panelProgressBar.Size = new System.Drawing.Size(11, 165);
			//
			// lblValue
			//
			this.lblValue.BackColor = System.Drawing.Color.Chartreuse;
			this.lblValue.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lblValue.Location = new System.Drawing.Point(0, 164);
			this.lblValue.Name = "lblValue";
			this.lblValue.Size = new System.Drawing.Size(11, 1);
			//
			// panelContainer
			//
			this.panelContainer.AutoScrollMargin = new System.Drawing.Size(10, 10);
			this.panelContainer.Controls.Add(this.pbChart);
			this.panelContainer.Controls.Add(this.panelProgressBar);
			this.panelContainer.Location = new System.Drawing.Point(2, 2);
			this.panelContainer.Name = "panelContainer";
			this.panelContainer.Size = new System.Drawing.Size(227, 165);
			//
			// ProcessChart
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.DimGray;
			this.Controls.Add(this.panelContainer);
			this.Name = "ProcessChart";
			this.Size = new System.Drawing.Size(237, 175);
			this.Resize += new System.EventHandler(this.ProcessChart_Resize);
			this.panelProgressBar.ResumeLayout(false);
			this.panelContainer.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
