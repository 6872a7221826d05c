/*
 * Abstract component with a forceDownload flag, requiring a DownloadManager alongside.
 */
using UnityEngine;

using Ace;
using Ace.Solver;

[RequireComponent(typeof(DownloadManager))]
public abstract class DownloadBundle : MonoBehaviour
{
    public bool forceDownload = false;

}
