using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows.Messaging;

#region Parsers
public sealed class KindConverter : ObservableChoice<EntryRegistry.SelectionMode>.IChoiceConverter
{
    public KindConverter() { }
    public bool TryParse(string str, out EntryRegistry.SelectionMode ret)
    {
        if (str == "List") ret = EntryRegistry.SelectionMode.LIST;
        else if (str == "Series") ret = EntryRegistry.SelectionMode.SERIES;
        else if (str == "Quote") ret = EntryRegistry.SelectionMode.QUOTE;
        else if (str == "Words") ret = EntryRegistry.SelectionMode.WORDS;
        else
        {
            ret = EntryRegistry.SelectionMode.LIST;
            return false;
        }
        return true;
    }

    public EntryRegistry.SelectionMode Parse(string str)
    {
        EntryRegistry.SelectionMode ret;
        if (TryParse(str, out ret))
            return ret;
        else
            throw new Exception();
    }

    public string ToString(EntryRegistry.SelectionMode f)
    {
        switch (f)
        {
            case EntryRegistry.SelectionMode.LIST: return "List";
            case EntryRegistry.SelectionMode.QUOTE: return "Quote";
            case EntryRegistry.SelectionMode.SERIES: return "Series";
            case EntryRegistry.SelectionMode.WORDS: return "Words";
            default: throw new Exception();
        }
    }
}
public sealed class ModeConverter : ObservableChoice<PaletteStore.ColorFilter>.IChoiceConverter
{
    public ModeConverter() { }
    public bool TryParse(string str, out PaletteStore.ColorFilter ret)
    {
        str = str.Replace(" ", string.Empty);
        if (str == "NotAttempted") ret = PaletteStore.ColorFilter.NOT_ATTEMPTED;
        else if (str == "Success") ret = PaletteStore.ColorFilter.SUCCESS;
        else if (str == "Error") ret = PaletteStore.ColorFilter.ERROR;
        else if (str == "ErrorMaxSizeLimit") ret = PaletteStore.ColorFilter.ERROR_MAX_SIZE_LIMIT;
        else if (str == "ErrorNoParse") ret = PaletteStore.ColorFilter.ERROR_NO_PARSE;
        else
        {
            ret = PaletteStore.ColorFilter.NOT_ATTEMPTED;
            return false;
        }
        return true;
    }

    public PaletteStore.ColorFilter Parse(string str)
    {
        PaletteStore.ColorFilter ret;
        if (TryParse(str, out ret))
            return ret;
        else
            throw new Exception();
    }

    public string ToString(PaletteStore.ColorFilter f)
    {
        switch (f)
        {
            case PaletteStore.ColorFilter.NOT_ATTEMPTED: return "NotAttempted";
            case PaletteStore.ColorFilter.SUCCESS: return "Success";
            case PaletteStore.ColorFilter.ERROR: return "Error";
            case PaletteStore.ColorFilter.ERROR_MAX_SIZE_LIMIT: return "ErrorMaxSizeLimit";
            case PaletteStore.ColorFilter.ERROR_NO_PARSE: return "ErrorNoParse";
            default: throw new Exception();
        }
    }
}
#endregion
