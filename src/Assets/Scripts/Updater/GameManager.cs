using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// State of the Updater program. UpdateStartPage sets END (and isUpdateFailed) when it has
/// replaced the launcher or put the old one back; the Updater then starts the launcher and quits.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public enum UpdaterState
    {
        UPDATING,
        END,
    }

    public bool isUpdateFailed;
    public UpdaterState updaterState = UpdaterState.UPDATING;

    [SerializeField] private float quitDelay = 3f;

    private bool isEnding;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (isEnding || updaterState != UpdaterState.END)
            return;

        isEnding = true;
        StartCoroutine(EndUpdater());
    }

    private IEnumerator EndUpdater()
    {
        Debug.Log(isUpdateFailed
            ? "[GameManager] Update failed, the previous launcher is kept"
            : "[GameManager] Update complete");

        yield return new WaitForSeconds(quitDelay);

        StartLauncher();
        Application.Quit();
    }

    private void StartLauncher()
    {
        string launcherExe = Path.Combine(PathManager.Instance.launcherPath, "launcher.exe");

        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            Debug.Log($"[GameManager] Starting {launcherExe} is Windows-only, not started on this OS");
            return;
        }

        if (!File.Exists(launcherExe))
        {
            Debug.Log($"[GameManager] Launcher not found: {launcherExe}");
            return;
        }

        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = launcherExe,
                WorkingDirectory = PathManager.Instance.launcherPath,
            };
            System.Diagnostics.Process.Start(psi);
            Debug.Log($"[GameManager] Launcher started: {launcherExe}");
        }
        catch (Exception e)
        {
            Debug.Log($"[GameManager] Launcher start failed: {e.Message}");
        }
    }
}
