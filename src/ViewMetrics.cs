/// <summary>
/// Plain holder of view size, color and flag values
/// </summary>
internal sealed class ViewMetrics
{
    /// <summary>
    /// number of rows
    /// </summary>
    public int RowCount;

    /// <summary>
    /// number of columns
    /// </summary>
    public int ColumnCount;

    /// <summary>
    /// red channel
    /// </summary>
    public byte Red;

    /// <summary>
    /// green channel
    /// </summary>
    public byte Green;

    /// <summary>
    /// blue channel
    /// </summary>
    public byte Blue;

    /// <summary>
    /// alpha channel
    /// </summary>
    public byte Alpha;

    /// <summary>
    /// flag bits
    /// </summary>
    public byte Flags;

    /// <summary>
    /// ViewMetrics constructor
    /// </summary>
    public ViewMetrics()
    {
    }
}
