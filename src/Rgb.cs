/*
 * Holds three int colour channels; nothing here limits their range.
 */
using System.Windows.Controls;

public struct Rgb {
	public int Red;
	public int Green;
	public int Blue;
}
