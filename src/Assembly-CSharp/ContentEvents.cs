/*
 * A static hub connecting content producers and UI: producers call the Raise methods, which invoke
 * the matching event, and with no subscribers the null-conditional call does nothing. Static
 * events keep their subscribers alive, so subscribers should detach when destroyed, as
 * ContentUIController does in OnDestroy.
 */
using System;
using UnityEngine;

public static class ContentEvents
{
    public static event Action<string> LoadCompleteEvent;
    public static void RaiseLoadComplete(string result)
    {
        LoadCompleteEvent?.Invoke(result);
    }

    public static event Action<ContentsDataManager.ContentsInfo> ContentUpdated;
    public static event Action<float> DownloadProgressChanged;

    public static void RaiseContentUpdated(ContentsDataManager.ContentsInfo info)
    {
        ContentUpdated?.Invoke(info);
    }
    /// <summary>
    /// ContentUIController reads pct as a fraction, so 0.5 shows as 50%.
    /// </summary>
    public static void RaiseDownloadProgress(float pct)
    {
        DownloadProgressChanged?.Invoke(pct);
    }
        
    public static event Action<ContentsDataManager.ContentsInfo> InstallCompleted;
    public static void RaiseInstallCompleted(ContentsDataManager.ContentsInfo info)
    {
        InstallCompleted?.Invoke(info);
    }
    public static event Action<ContentsDataManager.ContentsInfo, string> InstallFailed;
    public static void RaiseInstallFailed(ContentsDataManager.ContentsInfo info, string reason)
    {
        InstallFailed?.Invoke(info, reason);
    }
    public static event Action<ContentsDataManager.ContentsInfo> DeleteCompleted;
    public static void RaiseDeleteCompleted(ContentsDataManager.ContentsInfo info)
    {
        DeleteCompleted?.Invoke(info);
    }
}
