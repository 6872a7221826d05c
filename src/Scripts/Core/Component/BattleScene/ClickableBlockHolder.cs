/// <summary>
/// An empty class with no members, so it holds no state and does nothing by itself.
/// </summary>
public class ClickableBlockHolder { }
