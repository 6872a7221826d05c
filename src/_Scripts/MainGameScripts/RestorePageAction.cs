using System.Collections;

// Where to go back to when the main scene loads again (after a battle); PageId None when there is nothing to restore.
public struct RestorePageAction
{
    public RestorePageId PageId;
    public Hashtable Info;
}
