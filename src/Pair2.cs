/// <summary>
/// A pair of values. A struct, so it can be nullable (<c>Pair2&lt;double, double&gt;?</c>) and
/// copies are independent; <see cref="SetSecond"/> changes the variable or array element it is
/// called on.
/// </summary>
/// <remarks>
/// Callers use three spellings for each value: <c>First()</c>/<c>GetFirst()</c>/<c>bpv()</c> and
/// <c>Second()</c>/<c>GetSecond()</c>/<c>bpx()</c>; they are the same values.
/// </remarks>
public struct Pair2<T1, T2>
{
    private T1 first;
    private T2 second;

    public Pair2(T1 first, T2 second)
    {
        this.first = first;
        this.second = second;
    }

    public T1 First() { return first; }

    public T2 Second() { return second; }

    public T1 GetFirst() { return first; }

    public T2 GetSecond() { return second; }

    public T1 bpv() { return first; }

    public T2 bpx() { return second; }

    public void SetSecond(T2 value) { second = value; }

    public override string ToString()
    {
        return "(" + first + ", " + second + ")";
    }
}
