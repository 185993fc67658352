namespace Galtevik {
	/// <summary>
	/// Specifies the type of word angle.
	/// </summary>
	public enum AngleType {

		Any,

		Horizontal,

		Vertical,

		/// <summary>
		/// Orthogonal sits apart from Horizontal and Vertical as its own choice.
		/// </summary>
		Orthogonal,

		Random
	}
}
