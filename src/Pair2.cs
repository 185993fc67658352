public struct Pair2<T0, T1> {
    private T0 first;
    private T1 second;
    public Pair2(T0 first, T1 second) {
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

    /// <summary>
    /// Pair2 is a struct, so this changes only the copy it is called on.
    /// </summary>
    public void SetSecond(T1 value) {
        second = value;
    }

    #endregion
}
