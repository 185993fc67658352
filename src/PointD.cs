/// <summary>
/// A point in whole pixels, such as a word's centre on the canvas.
/// </summary>
public struct PointD
{
	public int X;
	public int Y;

	public PointD(int x, int y)
	{
		X = x;
		Y = y;
	}
}
