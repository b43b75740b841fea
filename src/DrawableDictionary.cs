/// <summary>
/// Empty abstract class with no members for subclasses to inherit.
/// </summary>
public abstract class DrawableDictionary
{
}
