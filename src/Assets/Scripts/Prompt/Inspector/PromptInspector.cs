/*
 * Base class for the pet and god inspectors. Subclasses fill their sets, bump refreshVersion and
 * call broadcastToAllPrompt so each registered PromptRoot rechecks.
 */
using System.Collections.Generic;

public abstract class PromptInspector
{
	public enum PromptSystemType
	{
		None,
		PetPromptSys,
		GodPromptSys
	}

	public enum PromptType
	{
		None,
		GeneralAlert,
		Pet_CanSummon,
		Pet_CanStartUp,
		Pet_CanQualityUp,
		God_CanSummon,
		God_CanStartUp,
		God_CanLevelUp
	}

	/// <summary>
	/// Roots compare this value against their stored copy to decide whether to rebuild their icons.
	/// </summary>
	public int refreshVersion;

	protected List<PromptRoot> catchedPromptList = new List<PromptRoot>();

	public abstract void checkPrompts();

	public abstract List<PromptType> getPromptSpriteNameList(PromptRoot prompt, PromptRoot.PromptRootType rootType, string key = "", PromptType promptType = PromptType.None);

	protected void Start()
	{
	}

	protected void Update()
	{
	}

	public virtual void checkSpecifyPrompt(string key)
	{
	}

	protected void broadcastToAllPrompt()
	{
		int i = 0;
		// Destroyed roots compare equal to null under Unity's equality and are removed in place;
		// the index only advances past live roots.
		while (i < catchedPromptList.Count)
		{
			PromptRoot promptRoot = catchedPromptList[i];
			if (promptRoot == null)
			{
				catchedPromptList.RemoveAt(i);
			}
			else
			{
				promptRoot.checkPrompt();
				i++;
			}
		}
	}
}
