/// <summary>
/// The size of a cloud in pixels, with its label: the aspect text ("a:b") it was made from.
/// </summary>
public sealed class CloudSize {
	private readonly string unit;
	private readonly int width;
	private readonly int height;

	public CloudSize(string unit, int width, int height) {
		this.unit = unit;
		this.width = width;
		this.height = height;
	}

	public CloudSize(CloudSize other) : this(other.unit, other.width, other.height) {
	}

	public int GetWidth() {
		return width;
	}

	public int GetHeight() {
		return height;
	}

	public string GetUnit() {
		return unit;
	}
}
