/*
 * Converts between display strings and enum values for two choice types, TextKind and
 * SaveRequest.SaveState. Each TryParse matches exact, case-sensitive names and signals failure by
 * returning false along with a fallback value. Parse turns that failure into an exception. Format
 * maps each value back to the same name, so Format output always parses back to the same value.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Messaging;

#region Parsers
public sealed class KindConverter : ObservableChoice<TextKind>.IChoiceConverter
{
    public KindConverter() { }
    public bool TryParse(string str, out TextKind ret)
    {
        if (str == "List") ret = TextKind.LIST;
        else if (str == "Series") ret = TextKind.SERIES;
        else if (str == "Quote") ret = TextKind.QUOTE;
        else if (str == "Words") ret = TextKind.WORDS;
        else
        {
            // Unmatched text falls back to LIST but returns false, so callers must check the
            // result.
            ret = TextKind.LIST;
            return false;
        }
        return true;
    }

    public TextKind Parse(string str)
    {
        TextKind ret;
        if (TryParse(str, out ret))
            return ret;
        else
            throw new Exception();
    }

    public string Format(TextKind f)
    {
        switch (f)
        {
            case TextKind.LIST: return "List";
            case TextKind.QUOTE: return "Quote";
            case TextKind.SERIES: return "Series";
            case TextKind.WORDS: return "Words";
            // Values outside the four named kinds throw.
            default: throw new Exception();
        }
    }
}
public sealed class SaveStateConverter : ObservableChoice<SaveRequest.SaveState>.IChoiceConverter
{
    public SaveStateConverter() { }
    public bool TryParse(string str, out SaveRequest.SaveState ret)
    {
        // Spaces are removed first, so "Not Attempted" parses as NOT_ATTEMPTED and "Error No
        // Parse" as ERROR_NO_PARSE.
        str = str.Replace(" ", string.Empty);
        if (str == "NotAttempted") ret = SaveRequest.SaveState.NOT_ATTEMPTED;
        else if (str == "Success") ret = SaveRequest.SaveState.SUCCESS;
        else if (str == "Error") ret = SaveRequest.SaveState.ERROR;
        else if (str == "ErrorMaxSizeLimit") ret = SaveRequest.SaveState.ERROR_MAX_SIZE_LIMIT;
        else if (str == "ErrorNoParse") ret = SaveRequest.SaveState.ERROR_NO_PARSE;
        else
        {
            // Unmatched text yields NOT_ATTEMPTED with a false result.
            ret = SaveRequest.SaveState.NOT_ATTEMPTED;
            return false;
        }
        return true;
    }

    public SaveRequest.SaveState Parse(string str)
    {
        SaveRequest.SaveState ret;
        if (TryParse(str, out ret))
            return ret;
        else
            throw new Exception();
    }

    public string Format(SaveRequest.SaveState f)
    {
        switch (f)
        {
            case SaveRequest.SaveState.NOT_ATTEMPTED: return "NotAttempted";
            case SaveRequest.SaveState.SUCCESS: return "Success";
            case SaveRequest.SaveState.ERROR: return "Error";
            case SaveRequest.SaveState.ERROR_MAX_SIZE_LIMIT: return "ErrorMaxSizeLimit";
            case SaveRequest.SaveState.ERROR_NO_PARSE: return "ErrorNoParse";
            // Values outside the five named states throw.
            default: throw new Exception();
        }
    }
}
#endregion
