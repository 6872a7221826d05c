/// <summary>
/// Where ShowGuideText places the dialog: Top +300, Bottom −300, Center 0.
/// </summary>
public enum GuideDialogPosition
{
    Top, Center, Bottom
}
