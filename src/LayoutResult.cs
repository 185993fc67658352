/// <summary>
/// What CloudWorkspace.CreateLayout gives: the rendered pixels.
/// </summary>
public sealed class LayoutResult<T1, T2, T3, T4> {
	public T1 Pixels;

	public LayoutResult(T1 pixels) {
		Pixels = pixels;
	}

	public T1 GetFirst() {
		return Pixels;
	}
}

/// <summary>
/// Renders the pixels of a cloud on demand (width in Offset, height in Count).
/// </summary>
public delegate ArraySlice ItemFactory();
