using System;
using UnityEngine;

// A small pet icon (picture and level) of a SerialPetDataContainer; a tap hands the container on.
public class SerialPetDispalyer : MonoBehaviour
{
	public UITexture icon;
	public UILabel lb_level;
	public GameObject selectedMark;

	private Action<SerialPetDataContainer> onClicked;
	private SerialPetDataContainer container;

	public void LoadWithDataContainer(Action<SerialPetDataContainer> onClicked, SerialPetDataContainer container, bool selected)
	{
		this.onClicked = onClicked;
		this.container = container;
		icon.mainTexture = AssetsManager.CreatePetIconSpriteWithPetId(container.data.pet_id, container.data.star);
		lb_level.text = container.data.lv.ToString();
		selectedMark.SetActive(selected);
	}

	void OnClick()
	{
		if (onClicked != null) onClicked(container);
	}
}
