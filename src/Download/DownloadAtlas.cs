/*
 * A sealed DownloadBundle that only adds a public UIAtlas list.
 */
using System.Collections.Generic;

using UnityEngine;

using Ace;
using Ace.Solver;

public sealed class DownloadAtlas : DownloadBundle
{
	public List<UIAtlas> list = new List<UIAtlas> ();
}
