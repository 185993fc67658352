/// <summary>
/// What the mouse does to the words of a cloud: in Browse a word under the pointer is
/// highlighted; in Edit words are dragged to new places.
/// </summary>
public enum LayoutMode
{
	Browse,
	Edit
}

/// <summary>
/// Supplies a number, such as a seed, when it is asked for.
/// </summary>
public delegate uint UIntProvider();
