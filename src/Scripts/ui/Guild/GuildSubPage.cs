/*
 * Serves as the base for guild pages. It gives them the guild page signature and shows the chat
 * button whenever a page appears.
 */
using SimpleJSON;
using UnityEngine;

public abstract class GuildSubPage : PageControllerBase
{
    // Method -------------------------------------
    public override void pageSignature()
    {
        this.signature = PageSignature.GuildPageCotorller;
    }
    public override void didAppear()
    {
        base.didAppear();
        NavBar.shardedNavBar.ShowChatButton(true, true);
    }
}
