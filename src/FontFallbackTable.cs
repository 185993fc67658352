/*
 * Keeps a fixed table from lowercased language tags to comma separated font name lists and, when
 * asked, turns the languages reported by a browser script into font entries of an EntryRegistry.
 * The static constructor fills the table once before the type is first used. AddFontFallbacks then
 * reads the language list, looks each tag up, and hands one new GlyphSpec per listed font to
 * TryAddEntry, which decides whether the font is added, merged or dropped. Two pieces of static
 * state are shared across calls: the table, whose values are emptied once used, and a flag that
 * lets the whole lookup run only once.
 */
using System.Collections.Generic;
using System.Windows.Media;

/// <summary>
/// Table of fallback fonts by language
/// </summary>
public sealed class FontFallbackTable
{
    /// <summary>
    /// dictionary of language to comma separated font names
    /// </summary>
    private static Dictionary<string, string> s_LanguageToFonts;

    /// <summary>
    /// Indicates whether the fallback fonts were already added
    /// </summary>
    private static bool s_FallbacksAdded;

    /// <summary>
    /// Runs once before the first access to the type. Keys are lowercased on insertion so that
    /// AddFontFallbacks, which lowercases the browser tags too, matches them whatever their case.
    /// Because Dictionary.Add throws on a repeated key, two tags that are equal after ToLower would
    /// make the type's initialization fail, and every later use of FontFallbackTable would then
    /// throw TypeInitializationException.
    /// </summary>
    static FontFallbackTable()
    {
        s_LanguageToFonts = new Dictionary<string, string>();
        s_FallbacksAdded = false;
        // Each entry maps one tag to one string of font names separated by commas; spaces around
        // the names are allowed because each name is trimmed when used.
        s_LanguageToFonts.Add(StringTable.Get(-1127006421).ToLower(), StringTable.Get(-1127006407));
        // This tag shares its font list with the tag above; several tags may point to the same
        // value, since only keys have to be distinct.
        s_LanguageToFonts.Add(StringTable.Get(-1127006391).ToLower(), StringTable.Get(-1127006407));
        s_LanguageToFonts.Add(StringTable.Get(-1127006377).ToLower(), StringTable.Get(-1127006363));
        s_LanguageToFonts.Add(StringTable.Get(-1127006345).ToLower(), StringTable.Get(-1127006586));
        s_LanguageToFonts.Add(StringTable.Get(-1127006563).ToLower(), StringTable.Get(-1127006547));
        s_LanguageToFonts.Add(StringTable.Get(-1127006533).ToLower(), StringTable.Get(-1127006517));
        s_LanguageToFonts.Add(StringTable.Get(-1127006502).ToLower(), StringTable.Get(-1127006485));
        s_LanguageToFonts.Add(StringTable.Get(-1127006467).ToLower(), StringTable.Get(-1127006707));
        s_LanguageToFonts.Add(StringTable.Get(-1127006693).ToLower(), StringTable.Get(-1127006707));
        s_LanguageToFonts.Add(StringTable.Get(-1127006680).ToLower(), StringTable.Get(-1127006665));
        s_LanguageToFonts.Add(StringTable.Get(-1127006628).ToLower(), StringTable.Get(-1127006612));
        s_LanguageToFonts.Add(StringTable.Get(-1127006598).ToLower(), StringTable.Get(-1127006839));
        s_LanguageToFonts.Add(StringTable.Get(-1127006804).ToLower(), StringTable.Get(-1127006787));
        s_LanguageToFonts.Add(StringTable.Get(-1127006777).ToLower(), StringTable.Get(-1127006764));
        s_LanguageToFonts.Add(StringTable.Get(-1127006725).ToLower(), StringTable.Get(-1127006970));
        s_LanguageToFonts.Add(StringTable.Get(-1127006957).ToLower(), StringTable.Get(-1127006941));
        s_LanguageToFonts.Add(StringTable.Get(-1127006925).ToLower(), StringTable.Get(-1127006882));
        s_LanguageToFonts.Add(StringTable.Get(-1127006872).ToLower(), StringTable.Get(-1127006855));
        s_LanguageToFonts.Add(StringTable.Get(-1127007073).ToLower(), StringTable.Get(-1127007059));
        s_LanguageToFonts.Add(StringTable.Get(-1127007048).ToLower(), StringTable.Get(-1127007031));
        s_LanguageToFonts.Add(StringTable.Get(-1127007023).ToLower(), StringTable.Get(-1127007031));
        s_LanguageToFonts.Add(StringTable.Get(-1127006977).ToLower(), StringTable.Get(-1127007220));
        s_LanguageToFonts.Add(StringTable.Get(-1127007201).ToLower(), StringTable.Get(-1127007190));
        s_LanguageToFonts.Add(StringTable.Get(-1127007180).ToLower(), StringTable.Get(-1127007163));
        s_LanguageToFonts.Add(StringTable.Get(-1127007122).ToLower(), StringTable.Get(-1127007108));
        s_LanguageToFonts.Add(StringTable.Get(-1127021683).ToLower(), StringTable.Get(-1127021669));
        s_LanguageToFonts.Add(StringTable.Get(-1127021651).ToLower(), StringTable.Get(-1127021640));
        s_LanguageToFonts.Add(StringTable.Get(-1127021622).ToLower(), StringTable.Get(-1127021608));
        s_LanguageToFonts.Add(StringTable.Get(-1127021590).ToLower(), StringTable.Get(-1127021576));
        s_LanguageToFonts.Add(StringTable.Get(-1127021823).ToLower(), StringTable.Get(-1127021777));
        s_LanguageToFonts.Add(StringTable.Get(-1127021791).ToLower(), StringTable.Get(-1127021745));
        s_LanguageToFonts.Add(StringTable.Get(-1127021733).ToLower(), StringTable.Get(-1127021722));
        s_LanguageToFonts.Add(StringTable.Get(-1127021705).ToLower(), StringTable.Get(-1127021950));
        s_LanguageToFonts.Add(StringTable.Get(-1127021931).ToLower(), StringTable.Get(-1127021920));
        s_LanguageToFonts.Add(StringTable.Get(-1127021881).ToLower(), StringTable.Get(-1127021866));
        s_LanguageToFonts.Add(StringTable.Get(-1127021851).ToLower(), StringTable.Get(-1127021837));
        s_LanguageToFonts.Add(StringTable.Get(-1127022078).ToLower(), StringTable.Get(-1127022064));
        s_LanguageToFonts.Add(StringTable.Get(-1127022020).ToLower(), StringTable.Get(-1127022014));
        s_LanguageToFonts.Add(StringTable.Get(-1127021971).ToLower(), StringTable.Get(-1127021958));
        s_LanguageToFonts.Add(StringTable.Get(-1127022205).ToLower(), StringTable.Get(-1127022189));
        s_LanguageToFonts.Add(StringTable.Get(-1127022169).ToLower(), StringTable.Get(-1127022158));
        s_LanguageToFonts.Add(StringTable.Get(-1127022115).ToLower(), StringTable.Get(-1127022102));
        s_LanguageToFonts.Add(StringTable.Get(-1127022083).ToLower(), StringTable.Get(-1127022324));
        s_LanguageToFonts.Add(StringTable.Get(-1127022333).ToLower(), StringTable.Get(-1127022317));
        s_LanguageToFonts.Add(StringTable.Get(-1127022257).ToLower(), StringTable.Get(-1127022243));
        s_LanguageToFonts.Add(StringTable.Get(-1127022233).ToLower(), StringTable.Get(-1127022222));
        s_LanguageToFonts.Add(StringTable.Get(-1127022464).ToLower(), StringTable.Get(-1127022448));
        s_LanguageToFonts.Add(StringTable.Get(-1127022401).ToLower(), StringTable.Get(-1127022388));
        s_LanguageToFonts.Add(StringTable.Get(-1127022377).ToLower(), StringTable.Get(-1127022366));
        s_LanguageToFonts.Add(StringTable.Get(-1127022349).ToLower(), StringTable.Get(-1127022591));
        s_LanguageToFonts.Add(StringTable.Get(-1127022549).ToLower(), StringTable.Get(-1127022536));
        s_LanguageToFonts.Add(StringTable.Get(-1127022515).ToLower(), StringTable.Get(-1127022504));
        s_LanguageToFonts.Add(StringTable.Get(-1127022491).ToLower(), StringTable.Get(-1127022475));
        s_LanguageToFonts.Add(StringTable.Get(-1127020670).ToLower(), StringTable.Get(-1127020655));
        s_LanguageToFonts.Add(StringTable.Get(-1127020612).ToLower(), StringTable.Get(-1127020597));
        s_LanguageToFonts.Add(StringTable.Get(-1127020582).ToLower(), StringTable.Get(-1127020567));
        s_LanguageToFonts.Add(StringTable.Get(-1127020551).ToLower(), StringTable.Get(-1127020794));
        s_LanguageToFonts.Add(StringTable.Get(-1127020774).ToLower(), StringTable.Get(-1127020758));
        s_LanguageToFonts.Add(StringTable.Get(-1127020743).ToLower(), StringTable.Get(-1127020732));
        s_LanguageToFonts.Add(StringTable.Get(-1127020690).ToLower(), StringTable.Get(-1127020674));
        s_LanguageToFonts.Add(StringTable.Get(-1127020688).ToLower(), StringTable.Get(-1127020898));
        s_LanguageToFonts.Add(StringTable.Get(-1127020886).ToLower(), StringTable.Get(-1127020872));
        s_LanguageToFonts.Add(StringTable.Get(-1127020863).ToLower(), StringTable.Get(-1127020818));
        s_LanguageToFonts.Add(StringTable.Get(-1127020809).ToLower(), StringTable.Get(-1127021049));
        s_LanguageToFonts.Add(StringTable.Get(-1127021035).ToLower(), StringTable.Get(-1127021022));
        s_LanguageToFonts.Add(StringTable.Get(-1127021006).ToLower(), StringTable.Get(-1127020991));
        s_LanguageToFonts.Add(StringTable.Get(-1127020954).ToLower(), StringTable.Get(-1127020940));
        s_LanguageToFonts.Add(StringTable.Get(-1127021178).ToLower(), StringTable.Get(-1127021164));
        s_LanguageToFonts.Add(StringTable.Get(-1127021146).ToLower(), StringTable.Get(-1127021132));
        s_LanguageToFonts.Add(StringTable.Get(-1127021120).ToLower(), StringTable.Get(-1127021104));
        s_LanguageToFonts.Add(StringTable.Get(-1127021084).ToLower(), StringTable.Get(-1127021070));
        s_LanguageToFonts.Add(StringTable.Get(-1127021288).ToLower(), StringTable.Get(-1127021269));
        s_LanguageToFonts.Add(StringTable.Get(-1127021250).ToLower(), StringTable.Get(-1127021236));
        s_LanguageToFonts.Add(StringTable.Get(-1127021225).ToLower(), StringTable.Get(-1127021211));
        s_LanguageToFonts.Add(StringTable.Get(-1127021193).ToLower(), StringTable.Get(-1127021436));
        s_LanguageToFonts.Add(StringTable.Get(-1127021420).ToLower(), StringTable.Get(-1127021405));
        s_LanguageToFonts.Add(StringTable.Get(-1127021390).ToLower(), StringTable.Get(-1127021375));
        s_LanguageToFonts.Add(StringTable.Get(-1127021360).ToLower(), StringTable.Get(-1127021314));
        s_LanguageToFonts.Add(StringTable.Get(-1127021555).ToLower(), StringTable.Get(-1127021544));
        s_LanguageToFonts.Add(StringTable.Get(-1127021526).ToLower(), StringTable.Get(-1127021511));
        s_LanguageToFonts.Add(StringTable.Get(-1127021496).ToLower(), StringTable.Get(-1127021477));
        s_LanguageToFonts.Add(StringTable.Get(-1127021463).ToLower(), StringTable.Get(-1127021447));
        s_LanguageToFonts.Add(StringTable.Get(-1127019635).ToLower(), StringTable.Get(-1127019624));
        s_LanguageToFonts.Add(StringTable.Get(-1127019615).ToLower(), StringTable.Get(-1127019572));
        s_LanguageToFonts.Add(StringTable.Get(-1127019559).ToLower(), StringTable.Get(-1127019546));
        s_LanguageToFonts.Add(StringTable.Get(-1127019536).ToLower(), StringTable.Get(-1127019776));
        s_LanguageToFonts.Add(StringTable.Get(-1127019734).ToLower(), StringTable.Get(-1127019717));
        s_LanguageToFonts.Add(StringTable.Get(-1127019700).ToLower(), StringTable.Get(-1127019686));
        s_LanguageToFonts.Add(StringTable.Get(-1127019668).ToLower(), StringTable.Get(-1127019653));
        s_LanguageToFonts.Add(StringTable.Get(-1127019900).ToLower(), StringTable.Get(-1127019885));
        // A tag added here only has an effect for browsers that report it among their languages,
        // and its value must follow the same comma separated format.
        s_LanguageToFonts.Add(StringTable.Get(-1127019843).ToLower(), StringTable.Get(-1127019827));
    }

    /// <summary>
    /// Constructor for font fallback table class
    /// </summary>
    public FontFallbackTable()
    {
    }

    /// <summary>
    /// Adds the fallback fonts of the browser's languages to the registry, only once
    /// </summary>
    /// <param name="registry">registry to add the fonts to</param>
    public static void AddFontFallbacks(EntryRegistry registry)
    {
        // Every call after the first returns at once, whatever the first call found.
        if (s_FallbacksAdded)
        {
            return;
        }

        // The flag is set before the script runs, so a lookup that fails or finds nothing is not
        // retried by a later call.
        s_FallbacksAdded = true;
        // Stays null when anything in the try block fails, and null skips the whole loop below.
        string[] languages = null;
        try
        {
            // Any exception from the script call, the conversion of its result or the split is
            // caught below, and then no fallbacks are added.
            object value = ClientHelpers.EvalScript(StringTable.Get(-1127019815));
            string text = FrameworkExtensions.CastOrThrow<string>(value);
            // Tags are separated by single spaces, so "en-US fr" gives "en-US" and "fr"; a double
            // space yields an empty tag, which simply finds no entry in the table.
            languages = text.Split(new char[] { ' ' });
            // The second script runs only when diagnostics logging is on, and its result is
            // discarded; an exception from it also lands in the catch, which then drops the
            // languages already parsed.
            if (CloudWorkspace.AppState.LogDiagnostics)
            {
                ClientHelpers.EvalScript(StringTable.Get(-1127020123));
            }
        }
        catch
        {
            // The flag stays set, so this failure is final for the life of the type.
            languages = null;
        }

        if (languages != null)
        {
            foreach (string language in languages)
            {
                // Lowercasing matches the table keys, so a reported "en-US" looks up "en-us".
                string key = language.ToLower();
                if (s_LanguageToFonts.ContainsKey(key))
                {
                    // A value "A, B" splits into "A" and " B", and Trim below turns the second
                    // into "B"; an emptied value splits into a single empty name.
                    string[] fontNames = s_LanguageToFonts[key].Split(new char[] { ',' });
                    foreach (string fontName in fontNames)
                    {
                        // Each font becomes its own GlyphSpec built from just a FontFamily.
                        // TryAddEntry never adds a second entry with a name it already holds, so a
                        // font listed under several of the user's languages is entered once; its
                        // boolean result is ignored, so a rejected name is skipped without notice.
                        registry.TryAddEntry(new GlyphSpec(null, null,
                            new VisualKit.FontSettings(new FontFamily(fontName.Trim())), true, null));
                    }

                    // Emptying the value after its fonts are handed over keeps a tag that the
                    // browser lists twice from submitting the same fonts again; the key stays in
                    // the table, so the repeated tag still matches but finds the emptied list.
                    s_LanguageToFonts[key] = string.Empty;
                }
            }
        }
    }
}
