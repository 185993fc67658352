/// <summary>
/// Three values, fixed when the triple is made.
/// </summary>
public class Triple<T1, T2, T3> {
    private T1 first;
    private T2 second;
    private T3 third;

    public Triple(T1 first, T2 second, T3 third) {
        this.first = first;
        this.second = second;
        this.third = third;
    }

    public T1 GetFirst() {
        return first;
    }

    public T2 GetSecond() {
        return second;
    }

    public T3 GetThird() {
        return third;
    }
}
