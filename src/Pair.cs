public struct Pair<T0, T1> {
    private T0 first;
    private T1 second;
    public Pair(T0 first, T1 second) {
        this.first = first;
        this.second = second;
    }
    #region Methods

    public T0 GetFirst() {
        return first;
    }

    public T1 GetSecond() {
        return second;
    }

    #endregion
}
