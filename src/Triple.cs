/// <summary>
/// Three values, fixed when the triple is made. Callers read them either as the properties
/// <c>First</c>/<c>Second</c>/<c>Third</c> or through <c>GetFirst()</c>/<c>GetSecond()</c>/<c>GetThird()</c>.
/// </summary>
public class Triple<T1, T2, T3>
{
    public Triple(T1 first, T2 second, T3 third)
    {
        First = first;
        Second = second;
        Third = third;
    }

    public T1 First { get; }

    public T2 Second { get; }

    public T3 Third { get; }

    public T1 GetFirst() { return First; }

    public T2 GetSecond() { return Second; }

    public T3 GetThird() { return Third; }

    public override string ToString()
    {
        return "(" + First + ", " + Second + ", " + Third + ")";
    }
}
