/// <summary>
/// Marks a class that hosts rendering; nothing is called through it.
/// </summary>
public interface IRenderHost {
}
