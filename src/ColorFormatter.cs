using System;

/// <summary>
/// The page address as the editor checks it, and the site key and random seed base derived from
/// it.
/// </summary>
public static class ColorFormatter {
    private static int expectedDraw = -1;

    /// <summary>
    /// The address without its query and fragment, in lower case.
    /// </summary>
    public static string NormalizeAddress(string address) {
        int end = address.IndexOfAny(new char[] { '?', '#' });
        return (end < 0 ? address : address.Substring(0, end)).ToLowerInvariant();
    }

    /// <summary>
    /// The key derived from the address itself: its hash, hashed again from the first result.
    /// </summary>
    public static uint ComputeSiteKey(string address) {
        return ClientHelpers.ComputeHashText(address, ClientHelpers.ComputeHashText(address, null));
    }

    /// <summary>
    /// The seed base of address and key. A page with a key expects the first draw of a Random
    /// seeded with it (GetSeed); a page without one expects -1, which no draw gives.
    /// </summary>
    public static int ComputeSeed(string address, uint siteKey) {
        int seed = (int)ClientHelpers.ComputeHashText(address, siteKey);
        expectedDraw = siteKey != 0u ? new Random(seed).Next() : -1;
        return seed;
    }

    /// <summary>
    /// The draw that the last ComputeSeed expects.
    /// </summary>
    public static int GetSeed() {
        return expectedDraw;
    }
}
