/*
 * Hosts ProcessChart controls on a shown form, takes the bitmap of the inner PictureBox named
 * pbChart, and checks its pixels against expected positions. The helpers find grid pixels by their
 * exact Chartreuse colour and line pixels by a red threshold. The tests cover the grid after
 * resizes, where readings land, and how out-of-range readings are drawn.
 */
using System.Drawing;
using System.Windows.Forms;
using CEchart;
using Xunit;

namespace CEchart.Tests
{
	public class ProcessChartTests
	{
		// A host form holding one chart at the size InitializeComponent gives it.
		static ProcessChart Host(Form form)
		{
			ProcessChart chart = new ProcessChart();
			form.Controls.Add(chart);
			form.Show();
			return chart;
		}

		static PictureBox Chart(ProcessChart chart)
		{
			// The true argument also searches nested controls; indexing [0] throws if no control
			// has that name.
			return (PictureBox)chart.Controls.Find("pbChart", true)[0];
		}

		static bool IsGrid(Bitmap img, int x, int y)
		{
			return img.GetPixel(x, y).ToArgb() == Color.Chartreuse.ToArgb();
		}

		// A red pixel of the line within 2 px of row y.
		static bool RedNear(Bitmap img, int x, int y)
		{
			for (int row = y - 2; row <= y + 2; row++)
			{
				if (row < 0 || row >= img.Height) continue;
				Color c = img.GetPixel(x, row);
				// Any strongly red colour passes, not one exact value.
				if (c.R > 200 && c.G < 100) return true;
			}
			return false;
		}

		static void AssertGrid(PictureBox pb)
		{
			Bitmap img = (Bitmap)pb.Image;
			Assert.Equal(pb.Size, img.Size);
			int dashed = 0;
			for (int x = 0; x < img.Width; x++)
			{
				// The expected grid has a solid line at mid-height, a gap three rows below it, and
				// a dashed line at a tenth of the height.
				Assert.True(IsGrid(img, x, img.Height / 2));
				Assert.False(IsGrid(img, x, img.Height / 2 + 3));
				if (IsGrid(img, x, (int)(0.1 * img.Height))) dashed++;
			}
			// Bounding the count from 1 to Width - 1 requires some grid pixels and some gaps,
			// which is what makes the line dashed.
			Assert.InRange(dashed, 1, img.Width - 1);
		}

		[Fact]
		public void GridIsDrawnAtDefaultSizeAndAfterWidthChange()
		{
			using (Form form = new Form())
			{
				ProcessChart chart = Host(form);
				AssertGrid(Chart(chart));
				chart.Width += 100;
				AssertGrid(Chart(chart));
			}
		}

		[Fact]
		public void ReadingsAreDrawnNewestAtRightEdge()
		{
			using (Form form = new Form())
			{
				ProcessChart chart = Host(form);
				chart.AddValue(100);
				for (int i = 0; i < 10; i++) chart.AddValue(50);
				Bitmap img = (Bitmap)Chart(chart).Image;
				int w = img.Width, h = img.Height;
				// One slot per 2 px: the reading of 100, ten readings back, is 20 px from the right edge.
				Assert.True(RedNear(img, w - 20, h - (h - 1)));
				// For a reading of 50 with h = 100, the expected row is 100 - 99 / 2 = 51.
				Assert.True(RedNear(img, w - 10, h - (h - 1) / 2));
				Assert.False(RedNear(img, w - 10, 2));
				// Older slots hold 0, drawn along the bottom.
				Assert.True(RedNear(img, w - 30, h - 1));
				Assert.False(RedNear(img, w - 30, h / 2));
			}
		}

		[Theory]
		[InlineData(150, 100)]
		[InlineData(-20, 0)]
		public void ReadingsOutOfRangeAreDrawnAtTheLimit(int reading, int limit)
		{
			using (Form form = new Form())
			{
				ProcessChart outside = Host(form);
				// Both charts get the same default size, so their bitmaps can be compared pixel by
				// pixel.
				ProcessChart atLimit = Host(form);
				outside.AddValue(reading);
				atLimit.AddValue(limit);
				Bitmap a = (Bitmap)Chart(outside).Image, b = (Bitmap)Chart(atLimit).Image;
				for (int x = 0; x < a.Width; x++)
				{
					for (int y = 0; y < a.Height; y++) Assert.Equal(b.GetPixel(x, y), a.GetPixel(x, y));
				}
			}
		}

		[Fact]
		public void ResizeRebuildsTheGridAtTheNewSize()
		{
			using (Form form = new Form())
			{
				ProcessChart chart = Host(form);
				PictureBox pb = Chart(chart);
				chart.AddValue(50);
				// Flips the width between odd and even with a one-pixel change.
				chart.Width += pb.Width % 2 == 0 ? 1 : -1;
				AssertGrid(pb);
				chart.Height += 60;
				AssertGrid(pb);
				// Leaves the height 40 px below where it started.
				chart.Height -= 100;
				AssertGrid(pb);
			}
		}
	}
}
