/// <summary>
/// Which way a slot of GridSampler's walks faces.
/// </summary>
public enum TileData {
    Down,
    Up,
    Left,
    Right
}

/// <summary>
/// One cell of a walk over a grid: its row and column, its level and its direction.
/// </summary>
public struct PageSlot {
    public int Row;
    public int Column;
    public int Level;
    public TileData Data;
}
