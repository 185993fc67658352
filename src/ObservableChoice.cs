/// <summary>
/// Restricts an observable value to a fixed array of allowed choices: SetChoice and SetFromString
/// accept a value only when CompareTo finds it equal to some choice, then pass it to SetValue so
/// the base class's change tracking and events apply, while the converter turns choices to and from
/// text.
/// </summary>
public sealed class ObservableChoice<T0> : ObservableValue<T0> where T0 : System.IComparable {
    private T0[] choices;

    private IChoiceConverter converter;

    public ObservableChoice(T0 value, T0[] choices, IChoiceConverter converter) : base(value) {
        this.choices = choices;
        this.converter = converter;
    }

    public IChoiceConverter Converter() {
        return converter;
    }

    private void SetConverter(IChoiceConverter newConverter) {
        converter = newConverter;
    }

    /// <summary>
    /// Does a linear scan that uses CompareTo equality rather than Equals, so an empty choice array
    /// rejects every value.
    /// </summary>
    public bool Contains(T0 value) {
        for (int i = 0; i < choices.Length; i++) {
            if (choices[i].CompareTo(value) == 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Parsing happens before the membership check, so text that parses to a value outside the
    /// choices throws System.Exception and leaves the current value unchanged.
    /// </summary>
    public void SetFromString(string str) {
        T0 val = Converter().Parse(str);
        if (!Contains(val)) {
            throw new System.Exception();
        }
        SetValue(val);
    }

    public void SetChoice(T0 value) {
        if (!Contains(value)) {
            throw new System.Exception();
        }
        SetValue(value);
    }

    public T0[] Choices() {
        return choices;
    }

    public string FormatValue() {
        return Converter().Format(GetValue());
    }

    /// <summary>
    /// SetFromString relies on Parse and FormatValue relies on Format.
    /// </summary>
    public interface IChoiceConverter {
        bool TryParse(string text, out T0 value);

        T0 Parse(string text);

        string Format(T0 value);
    }
}
