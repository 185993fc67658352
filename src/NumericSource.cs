using System;

/// <summary>
/// A numeric setting with the range that its slider offers.
/// </summary>
public sealed class NumericSource<T> : ObservableValue<T> where T : IComparable {
    private T minimum;
    private T maximum;

    public NumericSource(T value, T minimum, T maximum) : base(value) {
        this.minimum = minimum;
        this.maximum = maximum;
    }

    public T Minimum() {
        return minimum;
    }

    public T Maximum() {
        return maximum;
    }
}
