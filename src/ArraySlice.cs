/// <summary>
/// Groups an int array with an offset and count, each stored exactly as passed to the constructor.
/// </summary>
public sealed class ArraySlice
{
  public ArraySlice(int[] items, int offset, int count)
  {
    this.Offset = offset;
    this.Count = count;
    this.Items = items;
  }

  public int Offset;

  public int Count;

  public int[] Items;
}
