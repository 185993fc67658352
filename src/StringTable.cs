// Stand-in for the code's hidden string table. Its data is not in the repository and is not
// decoded, replaced by plain text or rebuilt here: Get returns the id's invariant decimal text.
using System.Globalization;

public static class StringTable {
	public static string Get(int id) {
		return id.ToString(CultureInfo.InvariantCulture);
	}
}
