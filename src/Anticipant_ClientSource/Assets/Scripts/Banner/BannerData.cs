/*
 * Plain holder for a banner's link, an optional add-on type and an untyped payload, such as the
 * pet ID string that BannerAddonLoader casts for PetAnimation.
 */
using UnityEngine;

public class BannerData
{
	private EAddon _addonType;
	private string _bannerLink;
	private object _data;

	public enum EAddon
	{
		None,
		PetAnimation,
		RewardIcon
	}

	public BannerData ()
	{
	}

	public EAddon AddonType {
		get {
			return _addonType;
		}
		set {
			_addonType = value;
		}
	}

	public string BannerLink {
		get {
			return _bannerLink;
		}
		set {
			_bannerLink = value;
		}
	}

	public object Data {
		get {
			return _data;
		}
		set {
			_data = value;
		}
	}
}
