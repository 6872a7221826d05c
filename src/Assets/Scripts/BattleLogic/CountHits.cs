/// <summary>
/// A Counter whose Show also writes the count into hitCount.
/// </summary>
public class CountHits : Counter
{
	public UILabel hitCount;

	public override void Show(int count)
	{
		base.Show(count);
		hitCount.text = count.ToString();
	}
}
