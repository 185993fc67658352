using System.Collections.Generic;
using System.IO;

/// <summary>
/// The user-visible texts by key, read from the embedded Resources/Localization.txt (key=text a
/// line). A key that the table lacks is returned as it is.
/// </summary>
public static class Localization {
    private static Dictionary<string, string> strings;

    public static string GetString(string key) {
        if (strings == null) {
            strings = new Dictionary<string, string>();
            using (var reader = new StreamReader(typeof(Localization).Assembly.GetManifestResourceStream("Resources/Localization.txt"))) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    int split = line.IndexOf('=');
                    if (split > 0) strings[line.Substring(0, split)] = line.Substring(split + 1);
                }
            }
        }
        string text;
        return strings.TryGetValue(key, out text) ? text : key;
    }
}
