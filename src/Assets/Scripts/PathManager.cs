using System.IO;
using UnityEngine;

/// <summary>
/// Folders, files and server addresses of the launcher (and of the Updater program).
/// Everything local lives under Application.persistentDataPath, laid out like the
/// kiosk's Windows install (Launcher, Output, temp, Icon, Games, Updater, FactoryReset, Sensor, ATS).
/// </summary>
public class PathManager : MonoBehaviour
{
    public static PathManager Instance;

    #region Server
    private const string ContentsServer = "https://contents-server.example/callemex";
    private const string DeviceServer = "https://device-api.example/callemex/device";
    private const string ContentsApiServer = "https://contents.example/callemex/device";
    private const string ProductServer = "https://fentador.com/callemex/device";
    #endregion

    #region Folder
    /// <summary>Folder the launcher runs from; the Updater replaces its contents.</summary>
    public string launcherPath { get; private set; }
    public string folderOutput { get; private set; }
    public string foldertemp { get; private set; }
    public string folderIcon { get; private set; }
    /// <summary>Icon cache folder (emptied when its version marker is missing).</summary>
    public string iconPath { get; private set; }
    public string gamesPath { get; private set; }
    public string folderUpdatePath { get; private set; }
    public string folderFactoryReset { get; private set; }
    public string sensorDllPath { get; private set; }
    public string atsFolderPath { get; private set; }
    #endregion

    #region File
    public string newMathDllVerPath { get; private set; }
    public string newMathPath { get; private set; }
    public string callemexDBPath { get; private set; }
    public string atsBinPath { get; private set; }
    public string settingBinPath { get; private set; }
    public string utilBinPath { get; private set; }
    public string packageBinPath { get; private set; }
    public string contentHistoryPath { get; private set; }
    public string oldSerialKeyPath { get; private set; }

    private string warningFolderPath;
    private string warningFileName = "";

    /// <summary>
    /// The warning (sensor geometry) file in use: the warning folder until a file is chosen.
    /// ConfigManager sets it to "{warningFilePath}/{warningType}"; only the file name is kept,
    /// so setting it again picks another file in the same folder.
    /// </summary>
    public string warningFilePath
    {
        get
        {
            if (string.IsNullOrEmpty(warningFileName))
                return warningFolderPath;

            return $"{warningFolderPath}/{warningFileName}";
        }
        set
        {
            if (string.IsNullOrEmpty(value) || value.TrimEnd('/', '\\') == warningFolderPath)
            {
                warningFileName = "";
                return;
            }

            warningFileName = Path.GetFileName(value.TrimEnd('/', '\\'));
        }
    }
    #endregion

    #region URL
    public string homepagePath { get; private set; }
    public string downloadGamePath { get; private set; }
    public string netCheckPhpPath { get; private set; }
    public string getUtilVerPhpPath { get; private set; }
    public string serialCheckPhpPath { get; private set; }
    public string getSerialCheckPhpPath { get; private set; }
    #endregion

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        // The Updater program has no Global to call SetPath.
        SetPath();
    }

    public void SetPath()
    {
        string root = Application.persistentDataPath;

        launcherPath = Path.Combine(root, "Launcher");
        folderOutput = Path.Combine(root, "Output");
        foldertemp = Path.Combine(root, "temp");
        folderIcon = Path.Combine(root, "Icon");
        iconPath = folderIcon;
        gamesPath = Path.Combine(root, "Games");
        folderUpdatePath = Path.Combine(root, "Updater");
        folderFactoryReset = Path.Combine(root, "FactoryReset");
        sensorDllPath = Path.Combine(root, "Sensor");
        atsFolderPath = Path.Combine(root, "ATS");

        newMathDllVerPath = Path.Combine(sensorDllPath, "DllVer.txt");
        newMathPath = Path.Combine(sensorDllPath, "NewMath.dll");
        callemexDBPath = Path.Combine(sensorDllPath, "CallemexDB.dll");

        atsBinPath = Path.Combine(atsFolderPath, "ats.bin");
        settingBinPath = Path.Combine(atsFolderPath, "setting.bin");
        utilBinPath = Path.Combine(atsFolderPath, "util.bin");
        packageBinPath = Path.Combine(atsFolderPath, "package.bin");
        contentHistoryPath = Path.Combine(atsFolderPath, "contentHistory.bin");
        warningFolderPath = atsFolderPath;
        oldSerialKeyPath = Path.Combine(folderOutput, "serial.txt");

        homepagePath = ContentsServer;
        downloadGamePath = $"{ContentsServer}/download";
        netCheckPhpPath = $"{DeviceServer}/net_check.php";
        getUtilVerPhpPath = $"{ContentsApiServer}/CALLEMEX.GetUtilVer.php";
        serialCheckPhpPath = $"{ProductServer}/CALLEMEX.SerialCheck.php";
        getSerialCheckPhpPath = $"{ProductServer}/CALLEMEX.GetSerialCheck.php";

        Debug.Log($"[PathManager] SetPath: {root}");
    }
}
