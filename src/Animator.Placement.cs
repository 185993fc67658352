using System;

public sealed partial class Animator
{
	public sealed partial class PlacementResult
	{
		private int offsetX;
		private int offsetY;

		/// <summary>The point of the runs' bitmap that lies on the word's location, its centre.</summary>
		public void SetOffset(int x, int y)
		{
			this.offsetX = x;
			this.offsetY = y;
		}

		public int GetOffsetX() { return this.offsetX; }
		public int GetOffsetY() { return this.offsetY; }
		public int GetTotal() { return this.total; }
		public void SetTotal(int value) { this.total = value; }
		public int GetAngle() { return this.angle; }
		public void SetAngle(int value) { this.angle = value; }
		public Rgb[] GetRows() { return this.rows; }
		public void SetRows(Rgb[] value) { this.rows = value; }
		public void SetColumns(Rgb[] value) { this.columns = value; }
	}

	private sealed partial class PlacementContext
	{
		/// <summary>
		/// Draws the angle-0 placement turned by angle about its offset into a new bitmap, whose size
		/// it leaves in bitmapWidth/bitmapHeight and whose centre, where the offset lands, in anchorX/anchorY.
		/// The turn is clockwise on the screen, as the word's grids turn (ApplyRotation). The bitmap
		/// holds the turned availableWidth × availableHeight box: a 40×10 box at 90 gives 10×40.
		/// </summary>
		public void Render()
		{
			double radians = this.angle * Math.PI / 180, cos = Math.Cos(radians), sin = Math.Sin(radians);
			// The small margin keeps a quarter turn's rounding error (cos 90° is about 6e-17) from
			// adding a pixel.
			this.bitmapWidth = (int)Math.Ceiling(Math.Abs(this.availableWidth * cos) + Math.Abs(this.availableHeight * sin) - 1e-9);
			this.bitmapHeight = (int)Math.Ceiling(Math.Abs(this.availableWidth * sin) + Math.Abs(this.availableHeight * cos) - 1e-9);
			this.anchorX = this.bitmapWidth / 2;
			this.anchorY = this.bitmapHeight / 2;
			this.bitmap = new VisualKit.BitmapCanvas(this.bitmapWidth, this.bitmapHeight);
			// The horizontal runs are spread back into a mask wide and high enough for every run.
			int sourceWidth = 0, sourceHeight = 0;
			foreach (Rgb run in this.placement.GetRows())
			{
				sourceWidth = Math.Max(sourceWidth, run.Red + run.Blue);
				sourceHeight = Math.Max(sourceHeight, run.Green + 1);
			}
			bool[] mask = new bool[sourceWidth * sourceHeight];
			foreach (Rgb run in this.placement.GetRows())
			{
				for (int i = 0; i < run.Blue; i++)
				{
					mask[run.Green * sourceWidth + run.Red + i] = true;
				}
			}
			int[] pixels = this.bitmap.GetPixels();
			for (this.cursorY = 0; this.cursorY < this.bitmapHeight; this.cursorY++)
			{
				for (this.cursorX = 0; this.cursorX < this.bitmapWidth; this.cursorX++)
				{
					// Each pixel centre is turned back onto the source, relative to the two centres.
					double dx = this.cursorX + 0.5 - this.anchorX, dy = this.cursorY + 0.5 - this.anchorY;
					int x = (int)Math.Floor(this.placement.GetOffsetX() + dx * cos + dy * sin);
					int y = (int)Math.Floor(this.placement.GetOffsetY() - dx * sin + dy * cos);
					if (x >= 0 && y >= 0 && x < sourceWidth && y < sourceHeight && mask[y * sourceWidth + x])
					{
						pixels[this.cursorY * this.bitmapWidth + this.cursorX] = -1;
					}
				}
			}
		}
	}
}
