/// <summary>
/// A tuple read and written by position.
/// </summary>
public interface ITuple {
    int Size { get; }
    object this[int pos] { get; set; }
}
