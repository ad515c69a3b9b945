/*
 * Collects storage figures into public string fields for display. On start it reads the total and
 * used space of the C: drive in GB. It also counts the top-level folders and total size of the
 * games folder taken from PathManager. GetStorageData instead asks an Android Java class for the
 * same values and waits until OnCalculationComplete supplies the content usage. Filesystem helpers
 * catch errors, log them and fall back to zero values.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class StorageManager : MonoBehaviour
{
    public static StorageManager Instance;
    private AndroidJavaClass storageManager;
    private AndroidJavaObject context;
    private AndroidJavaClass unityPlayer;

    /// <summary>
    /// Hold GB values formatted with one decimal place on the drive path.
    /// </summary>
    public string totalStorage;
    public string usingStorage;

    /// <summary>
    /// Count of top-level subfolders and their GB total with two decimals; on failure they are set
    /// to "0" and "0.00".
    /// </summary>
    public string totalContentsCount;
    public string contentsUseStorage;

    [SerializeField] private Text logtext;
    private bool isGetInstallPackagesUseComplete;

    private void Awake()
    {
        // The first instance keeps itself; later ones destroy their GameObject.
        if (Instance == null)
        {
            Instance = this;
            return;
        }

        if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        GetDriveSpace("C:\\");
        // Requires PathManager.Instance to exist when this Start runs.
        string gamesFolder = PathManager.Instance.gamesPath;
        AssignGamesFolderInfoToFields(gamesFolder);
    }

    private void Init()
    {
    }
    public IEnumerator GetStorageData()
    {
        usingStorage = GetUseStorageSize();
        totalStorage = GetTotalStorageSize();
        totalContentsCount = GetCountPackages().ToString();
        
        GetInstallPackagesUse();
        // Waits for OnCalculationComplete. The flag is never cleared, so once it is set, later
        // calls finish without waiting.
        while (!isGetInstallPackagesUseComplete)
        {
            yield return null;
        }
    }
    private string GetUseStorageSize()
    {
        return storageManager.CallStatic<string>("getUsedInternalMemorySize");
    }

    private string GetTotalStorageSize()
    {
        return storageManager.CallStatic<string>("getTotalInternalMemorySize");
    }

    private int GetCountPackages()
    {
        return storageManager.CallStatic<int>("countFentadorGamesPackages");
    }

    private void GetInstallPackagesUse()
    {
        storageManager.CallStatic("GetInstallContents");
    }
    /// <summary>
    /// Stores the value as given and releases the wait in GetStorageData.
    /// </summary>
    public void OnCalculationComplete(string value)
    {
        contentsUseStorage = value;
        isGetInstallPackagesUseComplete = true;
    }

    public void Test(string value)
    {
    }

    // Win&Mac 환경에서 콘텐츠 관련 스토리지 정보 획득 함수들 
    private void GetDriveSpace(string driveName)
    {
        try
        {
            DriveInfo drive = new DriveInfo(driveName);
            // When the drive is not ready the fields keep their previous values.
            if (drive.IsReady)
            {
                long total = drive.TotalSize;       // 전체 용량 (바이트)
                long free = drive.TotalFreeSpace;   // 남은 용량 (바이트)
                long used = total - free;           // 사용 중인 용량 계산

                // 바이트를 GB 단위로 변환
                totalStorage = ConvertBytesToGB(total).ToString("F1");
                usingStorage = ConvertBytesToGB(used).ToString("F1");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to get drive space for {driveName}. Error: {e.Message}");
        }
    }
    /// <summary>
    /// Divides by 1073741824 and rounds to one decimal; e.g. 500,107,862,016 bytes gives 465.76,
    /// stored as 465.8.
    /// </summary>
    private double ConvertBytesToGB(long bytes)
    {
        return System.Math.Round((double)bytes / (1024 * 1024 * 1024), 1);
    }
    private void AssignGamesFolderInfoToFields(string rootFolderPath)
    {
        if (string.IsNullOrEmpty(rootFolderPath) || !Directory.Exists(rootFolderPath))
        {
            Debug.LogError($"AssignGamesFolderInfoToFields: 경로가 없거나 잘못되었습니다: {rootFolderPath}");
            totalContentsCount = "0";
            contentsUseStorage = "0.00";
            return;
        }

        try
        {
            // Only immediate subfolders are counted, while the size below includes all nested
            // files and the root's own files.
            int subfolderCount = Directory.GetDirectories(rootFolderPath).Length;
            double sizeInGB = System.Math.Round((double)GetFolderSizeInBytes(rootFolderPath) / (1024.0 * 1024.0 * 1024.0), 2);

            totalContentsCount = subfolderCount.ToString();
            contentsUseStorage = sizeInGB.ToString("F2");
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"AssignGamesFolderInfoToFields 실패: {rootFolderPath} / {e.Message}");
            totalContentsCount = "0";
            contentsUseStorage = "0.00";
        }
    }

    /// <summary>
    /// Sums file lengths recursively. An unreadable file is skipped. If listing a folder fails,
    /// whatever was summed for it before the failure is kept, so the result can fall short. Errors
    /// are logged rather than thrown.
    /// </summary>
    private long GetFolderSizeInBytes(string folderPath)
    {
        long totalSize = 0;

        try
        {
            // 파일 먼저 처리
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                try
                {
                    FileInfo fi = new FileInfo(file);
                    totalSize += fi.Length;
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("파일 크기 읽기 실패: " + file + " / " + e.Message);
                }
            }

            // 하위 폴더도 재귀적으로 처리
            string[] subDirs = Directory.GetDirectories(folderPath);
            foreach (string subDir in subDirs)
            {
                totalSize += GetFolderSizeInBytes(subDir);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("GetFolderSizeInBytes 실패: " + folderPath + " / " + e.Message);
        }

        return totalSize;
    }
    /// <summary>
    /// Returns 0 alike for a missing path, an error and an empty folder.
    /// </summary>
    public int GetSubfolderCount(string rootFolderPath)
    {
        if (string.IsNullOrEmpty(rootFolderPath) || !Directory.Exists(rootFolderPath))
        {
            Debug.LogError($"GetSubfolderCount: 경로가 없거나 잘못되었습니다: {rootFolderPath}");
            return 0;
        }

        try
        {
            string[] subDirs = Directory.GetDirectories(rootFolderPath);
            return subDirs.Length;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"GetSubfolderCount 실패: {rootFolderPath} / {e.Message}");
            return 0;
        }
    }
    /// <summary>
    /// Has no path check: a missing folder fails inside GetFolderSizeInBytes and yields 0.
    /// </summary>
    public double GetFolderSizeInGB(string folderPath)
    {
        long sizeInBytes = GetFolderSizeInBytes(folderPath);
        return System.Math.Round((double)sizeInBytes / (1024.0 * 1024.0 * 1024.0), 2);
    }
    /// <summary>
    /// Picks the largest unit the value reaches; e.g. 1536 bytes gives "1.50 KB", and 512 gives
    /// "512 B".
    /// </summary>
    private string FormatBytes(long bytes)
    {
        if (bytes >= 1073741824)
            return string.Format("{0:F2} GB", bytes / 1073741824.0f);
        else if (bytes >= 1048576)
            return string.Format("{0:F2} MB", bytes / 1048576.0f);
        else if (bytes >= 1024)
            return string.Format("{0:F2} KB", bytes / 1024.0f);
        else
            return string.Format("{0} B", bytes);
    }
}
