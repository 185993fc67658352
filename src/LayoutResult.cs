/// <summary>
/// What CloudWorkspace.CreateLayout gives: the rendered pixels, the transform from cloud to image
/// coordinates, the image size and the cloud area that was drawn.
/// </summary>
public sealed class LayoutResult<T1, T2, T3, T4> {
	public T1 Pixels;
	public T2 Transform;
	public T3 Size;
	public T4 Bounds;

	public LayoutResult(T1 pixels, T2 transform, T3 size, T4 bounds) {
		Pixels = pixels;
		Transform = transform;
		Size = size;
		Bounds = bounds;
	}

	public T1 GetFirst() {
		return Pixels;
	}
}

/// <summary>
/// Renders the pixels of a cloud on demand (width in Offset, height in Count).
/// </summary>
public delegate ArraySlice ItemFactory();
