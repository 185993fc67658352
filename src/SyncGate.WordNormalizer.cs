using Lucene.Net.Tartarus.Snowball.Ext;

public sealed partial class SyncGate {
    /// <summary>
    /// Brings related forms of a word to one key when related words are combined: its English
    /// Snowball stem, so "connected" and "connection" both give "connect".
    /// </summary>
    public static class WordNormalizer {
        public static string Stem(string word) {
            EnglishStemmer stemmer = new EnglishStemmer();
            stemmer.SetCurrent(word);
            stemmer.Stem();
            return stemmer.Current;
        }
    }
}
