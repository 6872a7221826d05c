/// <summary>
/// Shop page that registers the NormalShopPage signature and sets its title.
/// </summary>
public class NormalShopPage : PageControllerBase
{
	public override void pageSignature()
	{
		signature = PageSignature.NormalShopPage;
	}

	private void Start()
	{
		base.Start();
		title = "商城";
	}

	private void Update()
	{
		base.Update();
	}
}
