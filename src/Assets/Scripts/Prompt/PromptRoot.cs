/*
 * Hosts badge icons in a UITable for one spot in the UI. checkPrompt asks each configured
 * inspector for its prompt types and rebuilds that system's icons only when the inspector's
 * refreshVersion has moved or an update is forced. The inspector registers the root during that
 * call and later calls checkPrompt itself after a full recheck. setupProperty supplies the key and
 * prompt type used by single-target and owned roots.
 */
using System.Collections.Generic;
using UnityEngine;

public class PromptRoot : MonoBehaviour
{
	public enum PromptRootType
	{
		NavBarPrompt,
		MultiTargetPrompt,
		SingleTargetPrompt,
		OwnedPrompt
	}

	[SerializeField]
	protected PromptRootType promptRootType;

	[SerializeField]
	protected GameObject promptIconPrefab;

	[SerializeField]
	protected List<PromptInspector.PromptSystemType> promptSystemTypeList;

	[SerializeField]
	protected UITable promptTable;

	/// <summary>
	/// Only OwnedPrompt roots use this, to choose which set to test.
	/// </summary>
	protected PromptInspector.PromptType promptType;

	[SerializeField]
	protected bool isCheckPromptWhenStart = true;

	protected string key = string.Empty;

	/// <summary>
	/// Runs parallel to currentRefreshVersionList: one icon list and one last-seen version per
	/// configured system, in list order.
	/// </summary>
	protected List<List<Prompt>> promptSystemList = new List<List<Prompt>>();

	protected List<int> currentRefreshVersionList = new List<int>();

	private void Start()
	{
		if (isCheckPromptWhenStart)
		{
			checkPrompt();
		}
	}

	private void Update()
	{
	}

	public void setupProperty(string key, PromptInspector.PromptType promptType = PromptInspector.PromptType.None)
	{
		// Takes effect on the next checkPrompt, so set it before Start when isCheckPromptWhenStart
		// is on.
		this.key = key;
		this.promptType = promptType;
	}

	public void checkPrompt(bool isForcedUpdate = false)
	{
		// num indexes the per-system slots, while num2 counts icons across all systems and sets
		// each icon's x position.
		int num = 0;
		int num2 = 0;
		foreach (PromptInspector.PromptSystemType promptSystemType in promptSystemTypeList)
		{
			PromptInspector promptInspector = null;
			switch (promptSystemType)
			{
			case PromptInspector.PromptSystemType.PetPromptSys:
				promptInspector = MainGameController.RunningGame.petInspector;
				break;
			case PromptInspector.PromptSystemType.GodPromptSys:
				promptInspector = MainGameController.RunningGame.godInspector;
				break;
			}
			if (promptInspector != null)
			{
				List<Prompt> list = null;
				// Slots are added lazily with version -1, which no bumped version can match, so
				// the first check always builds icons.
				if (promptSystemList.Count < promptSystemTypeList.Count)
				{
					list = new List<Prompt>();
					promptSystemList.Add(list);
					currentRefreshVersionList.Add(-1);
				}
				else
				{
					list = promptSystemList[num];
				}
				if (currentRefreshVersionList[num] != promptInspector.refreshVersion || isForcedUpdate)
				{
					currentRefreshVersionList[num] = promptInspector.refreshVersion;
					if (isForcedUpdate)
					{
						// A forced update rechecks just this key first, which also bumps the
						// version.
						promptInspector.checkSpecifyPrompt(key);
					}
					List<PromptInspector.PromptType> promptSpriteNameList = promptInspector.getPromptSpriteNameList(this, promptRootType, key, promptType);
					if (promptIconPrefab != null)
					{
						foreach (Prompt item in list)
						{
							// Destroy is deferred to the end of the frame, so unparenting keeps
							// the old icon out of the Reposition call below.
							Object.Destroy(item.gameObject);
							item.transform.parent = null;
						}
						list.Clear();
						foreach (PromptInspector.PromptType item2 in promptSpriteNameList)
						{
							GameObject gameObject = Object.Instantiate(promptIconPrefab);
							Prompt component = gameObject.GetComponent<Prompt>();
							if (component != null)
							{
								component.transform.parent = promptTable.transform;
								component.transform.localScale = Vector3.one;
								component.transform.localPosition = new Vector3(num2, 0f, 0f);
								component.setupPromptType(item2);
								list.Add(component);
							}
							num2++;
						}
					}
				}
				num++;
			}
			else if (num <= promptSystemList.Count)
			{
				List<Prompt> item3 = new List<Prompt>();
				promptSystemList.Add(item3);
				currentRefreshVersionList.Add(-1);
			}
		}
		// The nav bar keeps only the first general alert across all systems and destroys every
		// other icon; if pet and god both report alerts, one badge is left.
		if (promptRootType == PromptRootType.NavBarPrompt)
		{
			bool flag = false;
			foreach (List<Prompt> promptSystem in promptSystemList)
			{
				int i = 0;
				while (i < promptSystem.Count)
				{
					Prompt prompt = promptSystem[i];
					if (prompt.type == PromptInspector.PromptType.GeneralAlert)
					{
						if (flag)
						{
							promptSystem.RemoveAt(i);
							prompt.transform.parent = null;
							Object.Destroy(prompt.gameObject);
						}
						else
						{
							flag = true;
							i++;
						}
					}
					else
					{
						promptSystem.RemoveAt(i);
						prompt.transform.parent = null;
						Object.Destroy(prompt.gameObject);
					}
				}
			}
		}
		// Repositions immediately so new icons are laid out this frame.
		promptTable.repositionNow = true;
		promptTable.Reposition();
	}
}
