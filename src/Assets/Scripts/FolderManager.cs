using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Makes sure the launcher's folders named by PathManager exist (called by Global after SetPath).
/// The launcher folder itself is left to the Updater, which fills it from launcher.zip.
/// </summary>
public class FolderManager : MonoBehaviour
{
    public void FolderCheck()
    {
        PathManager path = PathManager.Instance;
        if (path == null)
        {
            Debug.LogError("[FolderManager] PathManager not found");
            return;
        }

        string[] folders =
        {
            path.folderOutput,
            path.foldertemp,
            path.folderIcon,
            path.iconPath,
            path.gamesPath,
            path.folderUpdatePath,
            path.folderFactoryReset,
            path.sensorDllPath,
            path.atsFolderPath,
        };

        foreach (string folder in folders)
        {
            if (string.IsNullOrEmpty(folder) || Directory.Exists(folder))
                continue;

            try
            {
                Directory.CreateDirectory(folder);
                Debug.Log($"[FolderManager] Created: {folder}");
            }
            catch (Exception e)
            {
                Debug.LogError($"[FolderManager] Create failed: {folder}, {e.Message}");
            }
        }
    }
}
