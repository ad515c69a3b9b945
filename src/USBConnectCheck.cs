/*
 * Finds update packages ending in .update on removable drives and decides whether one is newer
 * than the running app, recording the result in Global flags. Searches run on background threads:
 * BackgroundUSBCheck polls the drives once a second, PCUsbCheck runs one check, and the attach
 * callback waits four seconds before searching. All of them share USBSearchUpdaterFilesCoroutine,
 * which collects the paths, keeps those for the device type in SettingManager.setting.type, picks
 * the highest version and compares it with Application.version. The outcome is held in
 * updateFilePath, isNeedUSBUdpate and usbUpdateThreadFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

public class USBConnectCheck : MonoBehaviour
{
    public static USBConnectCheck Instance;
    /// <summary>
    /// Collects paths during a search so that a file found twice counts once; updateFilesList is
    /// rebuilt from this set.
    /// </summary>
    public HashSet<string> updateFilesSet = new HashSet<string>();
    public List<string> updateFilesList = new List<string>();

    private Thread usbSearch;
    private bool isUsbDetec;

    public bool usbUpdateThreadFinished = false;
    public string updateFilePath;
    public bool windowsUsbCheckFinished;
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
    public void BackgroundUSBCheck()
    {
        usbSearch = new Thread(LoopPCUsbcheck);
        usbSearch.Start();
    }
    private void LoopPCUsbcheck()
    {
        bool isUpdateSearch = false;
        int driveCount = 0;
        while (true)
        {
            string[] drives = System.IO.Directory.GetLogicalDrives();
            // A rescan happens only when the number of logical drives changes; the first pass
            // always rescans because driveCount starts at zero.
            if (drives.Length != driveCount)
            {
                Global.Instance.isNeedUSBUdpate = false;
                isUpdateSearch = false;
                driveCount = drives.Length;
                for (int i = 0; i < drives.Length; i++)
                {
                    if (IsRemovableDrive(drives[i]))
                    {
                        if (isUpdateSearch) break;
                        // Only the first removable drive triggers a search, but the search covers
                        // every removable drive. isUSBConnect becomes true here;
                        // OnUsbDeviceDetached is what clears it.
                        Global.Instance.isUSBConnect = IsRemovableDrive(drives[i]);
                        USBSearchUpdaterFilesCoroutine();
                        isUpdateSearch = true;
                        break;
                    }
                }
            }
            // The flag is checked after each scan, so the loop ends within about a second of being
            // set.
            if (windowsUsbCheckFinished)
            {
                break;
            }
            Thread.Sleep(1000);
        }
    }
    public void PCUsbCheck()
    {
        updateFilePath = "";
        updateFilesList = new List<string>();
        // This is set true first, so a check with no connected drive reads as finished at once.
        // The worker sets it false only when it actually searches, and the search sets it true
        // again when done.
        usbUpdateThreadFinished = true;
        Thread thread = new Thread(ThreadPCUsbUpdateCheck);

        thread.Start();
    }

    private void ThreadPCUsbUpdateCheck()
    {
        if (Global.Instance.isUSBConnect)
        {
            usbUpdateThreadFinished = false;
            USBSearchUpdaterFilesCoroutine();
        }
    }
    private bool IsRemovableDrive(string drive)
    {
        DriveInfo di = new DriveInfo(drive);
        return di.DriveType == DriveType.Removable;
    }
    private int USBUpdaterGetVersion(string fileName)
    {
        try
        {
            string lowerFIleName = fileName.ToLower();
            // The device-type tag is removed before parsing. For example, type 0 turns
            // launcher_32_1.2.3 into launcher_1.2.3, and dropping the prefix and the dots leaves
            // 123. A name that does not reduce to digits returns -1.
            switch (SettingManager.setting.type)
            {
                case 0: lowerFIleName = lowerFIleName.Replace("_32", ""); break;
                case 1: lowerFIleName = lowerFIleName.Replace("_49", ""); break;
                case 2: lowerFIleName = lowerFIleName.Replace("_20", ""); break;
                case 3: lowerFIleName = lowerFIleName.Replace("_24", ""); break;
                case 4: lowerFIleName = lowerFIleName.Replace("_27", ""); break;
                case 5: lowerFIleName = lowerFIleName.Replace("_32a", ""); break;
                case 6: lowerFIleName = lowerFIleName.Replace("_55", ""); break;
            }
            return int.Parse(lowerFIleName.Replace("launcher_", "").Replace(".", ""));
        }
        catch (System.Exception)
        {
            return -1;

        }
    }
    public void USBSearchUpdaterFilesCoroutine()
    {
        Global.Instance.isNeedUSBUdpate = false;
        updateFilesList = new List<string>();
        updateFilesSet = new HashSet<string>();
        string[] drives = System.IO.Directory.GetLogicalDrives();
        foreach (string drive in drives)
        {
            if (IsRemovableDrive(drive))
            {
                SearchForFilesCoroutine(drive, "*.update");
            }
        }
        updateFilesList = new List<string>(updateFilesSet);
        for (int i = 0; i < updateFilesList.Count; i++)
        {
            LogManager.WriteLog("UpdateFileList : " + updateFilesList[i]);
        }
        if (updateFilesList.Count > 0)
        {
            SelectUpdateFile();
            LogManager.WriteLog("UpdateFilePath : " + updateFilePath);
        }
        if (updateFilePath != "")
        {
            int usbUpdatePath = USBUpdaterGetVersion(Path.GetFileNameWithoutExtension(updateFilePath));
            LogManager.WriteLog("Update Usb Version : " + usbUpdatePath);
            // Versions are compared as integers without dots, so a file version of 123 beats an
            // app version of 1.2.2, which becomes 122, and marks an update as needed.
            if (usbUpdatePath > int.Parse(Application.version.Replace(".", "")))
            {
                Global.Instance.isNeedUSBUdpate = true;
            }
        }
        usbUpdateThreadFinished = true;
    }
    // 버전 두자리 이상, 장비 종류까지 인식함
    private void SelectUpdateFile()
    {
        int type = SettingManager.setting.type;
        switch (type)
        {
            case 0:
                updateFilesList = updateFilesList.Where(file => file.Contains("_32")).ToList();
                // "_32"
                for (int i = updateFilesList.Count - 1; i >= 0; i--)
                {
                    // Drops any path that still contains an uppercase A once UpdateFile_ is
                    // removed, which keeps _32A packages out of type 0.
                    if (updateFilesList[i].Replace("UpdateFile_", "").Contains("A"))
                    {
                        updateFilesList.RemoveAt(i);
                    }
                }
                break;
            case 1:
                updateFilesList = updateFilesList.Where(file => file.Contains("_49")).ToList();
                // "_49"
                break;
            case 2:
                updateFilesList = updateFilesList.Where(file => file.Contains("_20")).ToList();
                // "_20"
                break;
            case 3:
                updateFilesList = updateFilesList.Where(file => file.Contains("_24")).ToList();
                // "_24"
                break;
            case 4:
                updateFilesList = updateFilesList.Where(file => file.Contains("_27")).ToList();
                // "_27"
                break;
            case 5:
                updateFilesList = updateFilesList.Where(file => file.Contains("_32A")).ToList();
                // "_32A"
                break;
            case 6:
                updateFilesList = updateFilesList.Where(file => file.Contains("_55")).ToList();
                // "_55"
                break;
        }
        try
        {
            // Takes the first dotted number in each path; for example,
            // E:\UpdateFile_32_1.10.2.update gives 1.10.2 and then 1102. The highest value is
            // chosen, and its index is mapped back to the path.
            List<string> strVersion = updateFilesList.Select(filename => ExtractVersionFromFilename(filename).Replace(".", "")).ToList();
            int max = strVersion.Select(version => Convert.ToInt32(version)).Max();
            int maxIndex = strVersion.IndexOf(max + "");
            updateFilePath = updateFilesList[maxIndex];
        }
        catch (Exception)
        {
            // An empty list (Max throws), a path with no dotted number (Replace on null throws) or
            // any other failure leaves the path empty.
            updateFilePath = "";

        }
    }
    private string ExtractVersionFromFilename(string filename)
    {
        // At least one dot must sit between digit groups, so a bare 32 does not match.
        string pattern = @"\d+(\.\d+)+";
        Match match = Regex.Match(filename, pattern);
        if (match.Success)
        {
            return match.Value;
        }
        else
        {
            return null;
        }
    }
    private void SearchForFilesCoroutine(string directory, string fileName)
    {
        string[] files = null;
        try
        {
            // A folder that cannot be listed is skipped, along with everything under it.
            files = Directory.GetFiles(directory, fileName);

        }
        catch (System.Exception)
        {

        }
        if (files == null)
            return;
        foreach (string file in files)
        {
            updateFilesSet.Add(file);
        }
        string[] subdirs = System.IO.Directory.GetDirectories(directory);
        foreach (string subdir in subdirs)
        {
            SearchForFilesCoroutine(subdir, fileName);
        }
    }
    public void OnUsbDeviceAttached(string deviceName)
    {
        StartCoroutine(StartSearchUsbFileCor());
    }
    private IEnumerator StartSearchUsbFileCor()
    {
        // Gives the attached drive time to become readable, then runs the search off the main
        // thread.
        yield return new WaitForSeconds(4f);
        Global.Instance.isUSBConnect = true;
        LogManager.WriteLog("Android USB Connect");
        new Thread(USBSearchUpdaterFilesCoroutine).Start();
    }

    public void OnUsbDeviceDetached(string deviceName)
    {
        LogManager.WriteLog("Android USB Disconnect");
        Global.Instance.isUSBConnect = false;
        Global.Instance.isNeedUSBUdpate = false;
    }
}
