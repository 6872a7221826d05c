/// <summary>
/// Choices for the page layer mask color, None first.
/// </summary>
public enum PagesManagerLayerMaskColor
{
    None, White, Black
}
