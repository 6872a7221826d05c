/// <summary>
/// Notice with no behaviour beyond the fading inherited from NoticeBasic.
/// </summary>
public class NoticeMission : NoticeBasic
{
}
