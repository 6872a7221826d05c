/// <summary>
/// Fades a story background by pointing the inherited fade widget at its background.
/// </summary>
public class bgFade : StoryFade
{
    public bgFade()
    {
    }

    public override void SetBackground(StoryBackground background)
    {
        base.SetBackground(background);
        this.widget = background.background;
    }
}
