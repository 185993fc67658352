/// <summary>
/// The page address as the editor checks it, and the site key and random seed base derived from
/// it. The site lock stays in force: the function that made the preset site keys is not in the
/// repository, so no key is derived from an address and no key given to the page is taken as
/// valid.
/// </summary>
public static class ColorFormatter {
    /// <summary>
    /// The address without its query and fragment, in lower case.
    /// </summary>
    public static string NormalizeAddress(string address) {
        int end = address.IndexOfAny(new char[] { '?', '#' });
        return (end < 0 ? address : address.Substring(0, end)).ToLowerInvariant();
    }

    /// <summary>
    /// The key derived from the address itself: none (0), as no key can be made here.
    /// </summary>
    public static uint ComputeSiteKey(string address) {
        return 0u;
    }

    /// <summary>
    /// The seed base of address and key: the address's hash chained from the key.
    /// </summary>
    public static int ComputeSeed(string address, uint siteKey) {
        return (int)ClientHelpers.ComputeHashText(address, siteKey);
    }

    /// <summary>
    /// The first draw that a page with a valid key expects from a Random seeded with its seed
    /// base. No key can be checked here, so it is -1, which no draw gives.
    /// </summary>
    public static int GetSeed() {
        return -1;
    }
}
