using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes the launcher's AES files (util.bin, setting.bin, the warning file, ats.bin),
/// clears downloads left over from an earlier run and reads the old board's serial key.
/// </summary>
public class FileManager : MonoBehaviour
{
    public static FileManager Instance;

    public enum BinCheck
    {
        Util,
        SettingBin,
        Warning,
        ATSBin,
    }

    // The temp folder is cleared once per run, never while downloads are going on.
    private static bool tempFolderCleared;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Saves json, AES-encrypted, to the file of the given kind (read back with LibAES256.Read).
    /// </summary>
    public void SaveLocalWindowsList(BinCheck binCheck, string json)
    {
        string path = GetBinPath(binCheck);
        // The warning path is only a folder until ConfigManager has chosen the file.
        if (string.IsNullOrEmpty(path) || Directory.Exists(path))
        {
            Debug.LogError($"[FileManager] No file path for {binCheck}: {path}");
            return;
        }

        LibAES256.Instance.Write(path, json);
        Debug.Log($"[FileManager] {binCheck} saved: {path}");
    }

    /// <summary>
    /// Removes what earlier runs left in the temp folder: zips whose download or install never
    /// finished (ContentsDownloader/UtilManager write straight to foldertemp/{name}.zip) and
    /// half-extracted folders. A finished but uninstalled zip goes too, since resuming it with
    /// a Range request past its end would fail.
    /// </summary>
    public void DeleteNotFileDownload()
    {
        if (tempFolderCleared)
            return;
        tempFolderCleared = true;

        string tempFolder = PathManager.Instance.foldertemp;
        if (string.IsNullOrEmpty(tempFolder) || !Directory.Exists(tempFolder))
            return;

        foreach (string file in Directory.GetFiles(tempFolder))
        {
            try
            {
                File.Delete(file);
                Debug.Log($"[FileManager] Leftover download deleted: {file}");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[FileManager] Delete failed: {file}, {e.Message}");
            }
        }

        foreach (string dir in Directory.GetDirectories(tempFolder))
        {
            try
            {
                Directory.Delete(dir, true);
                Debug.Log($"[FileManager] Leftover folder deleted: {dir}");
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[FileManager] Delete failed: {dir}, {e.Message}");
            }
        }
    }

    /// <summary>
    /// The old board's serial key from serial.txt (copied to oldSerialKeyPath), or "" when there is none.
    /// </summary>
    public string GetOldSerialKey()
    {
        string path = PathManager.Instance.oldSerialKeyPath;
        if (!File.Exists(path))
        {
            Debug.Log($"[FileManager] Old serial key file not found: {path}");
            return "";
        }

        try
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string key = line.Trim('\0', ' ', '\t', '\r', '\n');
                if (!string.IsNullOrEmpty(key))
                {
                    return key;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[FileManager] Old serial key read failed: {e.Message}");
        }

        return "";
    }

    private string GetBinPath(BinCheck binCheck)
    {
        switch (binCheck)
        {
            case BinCheck.Util:
                return PathManager.Instance.utilBinPath;
            case BinCheck.SettingBin:
                return PathManager.Instance.settingBinPath;
            case BinCheck.Warning:
                return PathManager.Instance.warningFilePath;
            case BinCheck.ATSBin:
                return PathManager.Instance.atsBinPath;
            default:
                return null;
        }
    }
}
