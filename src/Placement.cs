using System.Windows.Controls;

/// <summary>
/// Pairs a word with its selection state.
/// </summary>
public struct Placement {
	public WordItem Item;
	public bool IsSelected;
}
