using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 线索检查机 . inspect the prompt is whether valid prompt.
/// </summary>
public abstract class TutorialInspector
{
    // 灯塔开关
    public enum PromptSystemType
    {
        None = 0,
        PetPromptSys = 1,
        GodPromptSys = 2
    }

    // 线索类型
    public enum PromptType
    {
        None = 0,
        GeneralAlert = 1,
        Pet_CanSummon = 2,
        Pet_CanStartUp = 3,
        Pet_CanQualityUp = 4,
        God_CanSummon = 5,
        God_CanStartUp = 6,
        God_CanLevelUp = 7,
    }
    protected List<PromptRoot> catchedPromptList = new List<PromptRoot>();  // 被含括的线索容器
    public int refreshVersion = 0;                                          // 强制刷新版本号

    protected TutorialInspector()
    {
        
    }

    protected void Start()
    {  
    }

    protected void Update()
    {  
    }

    /// <summary>
    /// The base version does nothing. Subclasses override it to recheck the prompts tied to a
    /// single key.
    /// </summary>
    public virtual void checkSpecifyPrompt( string key ) 
    {
    }

    public abstract void checkPrompts();

    /// <summary>
    /// Broadcasts to all prompt.
    /// </summary>
    protected void broadcastToAllPrompt()
    {
        // Entries that are null are dropped during the walk, so the list shrinks mid-loop and
        // Count is re-read on every pass.
        for (int i = 0; i < catchedPromptList.Count; i++)
        {
            var prompt = catchedPromptList[i];
            if ( prompt == null )
            {
                catchedPromptList.RemoveAt(i);
                // RemoveAt shifts the later entries down one slot, so stepping back keeps the
                // entry now at i from being skipped.
                i--;
                continue;
            }
            prompt.checkPrompt(true);
        }
    }

    /// <summary>
    /// Gets the type of the prompt sprite name by.
    /// </summary>
    /// <returns>The prompt sprite name by type.</returns>
    /// <param name="prompt">Prompt.</param>
    /// <param name="rootType">Root type.</param>
    /// <param name="key">Key.</param>
    /// <param name="promptType">Prompt type.</param>
    public abstract List<PromptType> getPromptSpriteNameList(
        PromptRoot prompt, 
        PromptRoot.PromptRootType rootType, string key = "", 
        PromptType promptType = PromptType.None);
}
