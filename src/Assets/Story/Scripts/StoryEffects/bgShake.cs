/// <summary>
/// Shakes exactly as StoryShake does, adding only a public Infinity flag.
/// </summary>
public class bgShake : StoryShake
{
    public bool Infinity;

    public bgShake()
    {
    }
}
