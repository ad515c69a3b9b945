/*
 * Builds and runs the update-selection screen. On enable it gathers installable items, either from
 * zip packages in an update folder on a removable drive or from the online and utility checks plus
 * the content manager's list. It spawns one row per item and lets the user choose rows by mouse
 * clicks or by arcade key strings. OnEnable starts CheckUpdateWithTimeout, which runs CheckUpdate
 * and hides the screen if 30 seconds pass first. Visible rows live in listUpdate, each named
 * "Content NNN" so a click can be mapped back to its index; hidden slave rows sit in
 * listSlaveUpdate and join the install queue right after their selected master in UpdateCheck.
 * OnDisable destroys all rows and resets the shared flags, so each enable starts from an empty
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Ionic.Zip;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class ContentsUpdateDisplay : MonoBehaviour
{
    /// <summary>
    /// Parent under which every row is instantiated; NextItem moves its anchoredPosition to scroll
    /// the list by whole blocks of rows.
    /// </summary>
    [SerializeField]
    private GameObject spawnPoint = null;
    /// <summary>
    /// Row prefab. The code fetches PrefabsContentsUpdate and ScrollRectHandler from each instance
    /// without null checks, so the prefab must carry both components.
    /// </summary>
    [SerializeField]
    private GameObject prefabsContentsUpdateObj = null;

    /// <summary>
    /// Cancel and Update buttons. Their focus highlight is switched only through
    /// ButtonEvent.OnFocusEnter and OnFocusExit, and keyboard navigation keeps at most one of them
    /// focused.
    /// </summary>
    [SerializeField]
    private GameObject cancelButtonObj = null;
    [SerializeField]
    private GameObject updateButtonObj = null;

    [SerializeField]
    private SettingPage settingPage = null;

    [SerializeField]
    private ScrollRect scrollRect = null;

    [SerializeField]
    private UpdatePage updatePage = null;
    [SerializeField]
    private CommandPostPage commandPostPage = null;

    [SerializeField] private GameObject background = null;
    [SerializeField]
    private CanvasGroup updateDisplayGroup = null;

    [SerializeField]
    private TextMeshProUGUI totalCount = null;

    /// <summary>
    /// Visible, selectable rows in creation order. Each row is named from its position plus one,
    /// and the click handler parses that number back to look the row up here. Rows must therefore
    /// only be appended, never reordered or removed, while the screen is open.
    /// </summary>
    private List<GameObject> listUpdate = new List<GameObject>();
    /// <summary>
    /// Slave rows: created inactive, left out of paging, the count text and navigation, and
    /// installed only when their paired master row is selected in UpdateCheck.
    /// </summary>
    private List<GameObject> listSlaveUpdate = new List<GameObject>();
    
    /// <summary>
    /// Vertical step used by NextItem. For example, index 25 with rowCount 11 gives numRow 2, so
    /// the offset is 130 × 11 × 2 = 2860 on the y axis.
    /// </summary>
    private Vector3 vector3Move = new Vector3(0f, 130f, 0f);
    private int rowCount = 11;

    /// <summary>
    /// Position in listUpdate of the keyboard-focused row. The arcade handlers keep it inside the
    /// current page: from (currentPage - 1) × itemsPerPage up to the page's last existing row.
    /// </summary>
    private int index = 0;
    /// <summary>
    /// Which element the arcade keys currently focus: the select-all box, a row, the cancel button,
    /// the update button, or the page arrows.
    /// </summary>
    enum Arcade
    {
        SelectAll, Contents, Close, Update, Pagination
    }

    private Arcade arcadeStatus = Arcade.Contents;

    /// <summary>
    /// Mirrors the select-all checkbox. ToggleSelectAll flips it and pushes the new value to every
    /// visible row; UpdateAllCheckState recomputes it from the rows.
    /// </summary>
    private bool allCheck = true;
    private bool loadingComplete = false;

    [SerializeField]
    private GameObject allChecked = null;

    [SerializeField]
    private GameObject notChecked = null;
    
    [SerializeField]
    private GameObject selectAllFocus = null;

    [Header("Pagination")]
    [SerializeField]
    private GameObject paginationPanel = null;

    [SerializeField]
    private Button leftArrowBtn = null;

    [SerializeField]
    private Button rightArrowBtn = null;

    [SerializeField]
    private TextMeshProUGUI currentPageText = null;

    [SerializeField]
    private TextMeshProUGUI totalPageText = null;

    /// <summary>
    /// One-based page number; UpdatePagination clamps it to the range 1..totalPages.
    /// </summary>
    private int currentPage = 1;
    private int itemsPerPage = 10;
    /// <summary>
    /// Number of pages, recomputed from listUpdate.Count each time UpdatePagination runs.
    /// </summary>
    private int totalPages = 1;
    private Color activePageColor = Color.yellow;
    private Color inactivePageColor = Color.white;

    /// <summary>
    /// Matches from the recursive drive search. They are collected into the set during the walk so
    /// duplicates collapse, and the list is then rebuilt from the set.
    /// </summary>
    private List<string> updateFilesList = new List<string>();
    private HashSet<string> updateFilesSet = new HashSet<string>();

    /// <summary>
    /// Zip chosen by USBSearchUpdaterFilesCoroutine and read by ProcessUsbUpdate and
    /// ExtractIconsFromUsb. It is set to null when nothing matched.
    /// </summary>
    private string updateUSBPath = "";
    /// <summary>
    /// Set true only when a USB processing step added at least one row. When true, CheckUpdate
    /// skips UtilVerCheck and UpdateCheck installs through the USB path.
    /// </summary>
    private bool isUsbUpdate = false;
    private string usbFolderPath = "";
    private List<string> usbApkPaths = new List<string>();
    private List<string> usbZipPaths = new List<string>();

    /// <summary>
    /// Codes of the slave contents queued automatically behind their masters. CheckUpdate clears it
    /// and fills it through an alias; OnDisable clears it again.
    /// </summary>
    private HashSet<string> autoSlavesCodes = new HashSet<string>();
    /// <summary>
    /// Guard for the install coroutine: set by UpdateCheckWrapper and cleared in its finally block,
    /// in OnEnable and in OnDisable.
    /// </summary>
    private bool _isUpdateRunning = false;
    /// <summary>
    /// Handle of the running install wrapper, so a stale run can be stopped before a new one
    /// starts.
    /// </summary>
    private Coroutine _updateCo = null;
    /// <summary>
    /// Guard that stops OnEnable from starting a second CheckUpdateWithTimeout while one is still
    /// in progress.
    /// </summary>
    private bool _isCheckingUpdate = false;

    /// <summary>
    /// Result of drive detection. None makes CheckUpdate fall back to the online check.
    /// </summary>
    private enum UsbUpdateMode { None, Folder, PcZip }
    private UsbUpdateMode usbUpdateMode = UsbUpdateMode.None;
    /// <summary>
    /// Folder-name prefixes marking update folders at the drive root. USBDetectMode uses the first
    /// one to keep its whole-drive launcher search out of such folders.
    /// </summary>
    private const string USB_UPDATE_FOLDER_PREFIX = "CALLEMEX_UPDATE_DEV_";
    private const string USB_UPDATE_FOLDER_PREFIX_PC = "CALLEMEX_UPDATE_DEVPC_";

    /// <summary>
    /// UpdateCheck declares locals with these same names, so the result flags it uses for the final
    /// notice live in those locals, not in these fields.
    /// </summary>
    private bool launcherCheck = false;
    private bool utilCheck = false;
    private bool contentCheck = false;

    /// <summary>
    /// Fills the row lists for one display. It resets the USB state first so values from an earlier
    /// run do not carry over. It then tries the drive path and after that the online path, spawns
    /// utility rows and then content rows, and finally either opens the screen with the Update
    /// button focused or closes it with a "no update items" alarm.
    /// </summary>
    private IEnumerator CheckUpdate()
    {
        isUsbUpdate = false;
        usbUpdateMode = UsbUpdateMode.None;
        usbFolderPath = "";
        usbApkPaths = new List<string>();
        usbZipPaths = new List<string>();

        // The drive branch runs only when a removable, ready drive has at least one entry at its
        // root. Without such a drive, RunOnlineUpdateCheck is not called here and control goes
        // straight to UtilVerCheck.
        if (AndroidUsbSearch())
        {
            yield return StartCoroutine(USBDetectModePC());

            // A zip folder turns the found zips into rows. Otherwise, including when a drive
            // exists but holds no update folder, the online check runs with the stored serial key.
            if (usbUpdateMode == UsbUpdateMode.PcZip && usbZipPaths.Count > 0)
            {
                yield return StartCoroutine(ProcessUsbZipListPC());
            }
            else
            {
                yield return StartCoroutine(
                    StartUpManager.Instance.RunOnlineUpdateCheck(
                        SerialManager.Instance.serialKey,
                        null
                    )
                );
            }
        }

        // After a successful drive update, the utility version check is skipped. isUsbUpdate is
        // true only if ProcessUsbZipListPC added rows.
        if (!isUsbUpdate)
        {
            yield return StartCoroutine(StartUpManager.Instance.UtilVerCheck());
        }

        // Utility rows are appended first, on both the drive and the online path, so they take the
        // lowest "Content" numbers. Their install flag is left as the prefab sets it.
        for (int a = 0; a < UtilManager.Instance.listInstallCollection.Count; a++)
        {
            UtilManager.InstallInfo info = UtilManager.Instance.listInstallCollection[a];
            GameObject spawnPrefab = Instantiate(prefabsContentsUpdateObj, spawnPoint.transform);
            spawnPrefab.transform.SetParent(spawnPoint.transform);

            PrefabsContentsUpdate component = spawnPrefab.GetComponent<PrefabsContentsUpdate>();
            component.SetUtility(info.name, info.ver);

            // The name encodes the position plus one, for example the first row becomes "Content
            // 001". OnClickEvent later parses this number to index listUpdate.
            spawnPrefab.name = $"Content {listUpdate.Count + 1:D3}";
            spawnPrefab.gameObject.GetComponent<ScrollRectHandler>().SetScrollRect(scrollRect);
            listUpdate.Add(spawnPrefab);
        }

        // Content rows are added only when the registration result string equals "Success";
        // otherwise the screen shows utility and drive rows alone.
        if (Global.Instance.CheckRegistration == "Success")
        {
            List<ContentsDataManager.ContentsInfo> customTempInfos = ContentsManager.Instance.CheckInfoDownloadContents();

            // slavesToInstall is the same set object as autoSlavesCodes, so codes added below land
            // in the field and stay there until the next clear.
            autoSlavesCodes.Clear();
            HashSet<string> slavesToInstall = autoSlavesCodes;

            List<ContentsDataManager.ContentsInfo> mastersToCheck = new List<ContentsDataManager.ContentsInfo>();
            // For each master, FindSlaveForUpdate may return a slave that still needs installing.
            // Each slave code is collected once even if several masters point to it.
            foreach (var master in customTempInfos)
            {
                if (master.isMaster)
                {
                    ContentsDataManager.ContentsInfo slave = ContentsManager.Instance.FindSlaveForUpdate(master);
                    if (slave != null && slave.needInstall && !slavesToInstall.Contains(slave.contentCode))
                    {
                        slavesToInstall.Add(slave.contentCode);
                        mastersToCheck.Add(slave);
                    }
                }
            }
            
            // Slave entries are appended to the content list only when no entry with the same code
            // is already there, so each slave gets exactly one row below.
            foreach (var slave in mastersToCheck)
            {
                if (!customTempInfos.Exists(x => x.contentCode == slave.contentCode))
                {
                    customTempInfos.Add(slave);
                }
            }
            
            // Provisional total used by the install progress. For example, 4 content entries
            // (including 1 appended slave), 2 utilities and 1 slave code give 4 + 2 + 1 = 7.
            // UpdateCheck recomputes this value from the user's selection.
            int slaveAutoCount = slavesToInstall.Count;
            Global.Instance.totalInstallCount = customTempInfos.Count + UtilManager.Instance.listInstallCollection.Count + slaveAutoCount;

            for (int b = 0; b < customTempInfos.Count; b++)
            {
                GameObject spawnPrefab2 = Instantiate(prefabsContentsUpdateObj, spawnPoint.transform);
                spawnPrefab2.transform.SetParent(spawnPoint.transform);
                
                PrefabsContentsUpdate contentScript = spawnPrefab2.gameObject.GetComponent<PrefabsContentsUpdate>();
                contentScript.SetPrefabs(customTempInfos[b]);
                
                spawnPrefab2.name = $"Content {listUpdate.Count + 1:D3}";
                spawnPrefab2.gameObject.GetComponent<ScrollRectHandler>().SetScrollRect(scrollRect);
                
                // Slave rows are deactivated and kept out of listUpdate, so they take no page
                // slot, do not appear in totalCount and cannot be reached by clicks or keys.
                if (slavesToInstall.Contains(customTempInfos[b].contentCode))
                {
                    spawnPrefab2.SetActive(false);
                    listSlaveUpdate.Add(spawnPrefab2);
                }
                else
                {
                    // Each visible content row gets SelectInstall on creation, while the utility
                    // rows above get no such call.
                    contentScript.SelectInstall();
                    listUpdate.Add(spawnPrefab2);
                }
            }
        }

        // Scroll the list to the top and reset focus before deciding whether there is anything to
        // show.
        scrollRect.verticalNormalizedPosition = 1f;
        arcadeStatus = Arcade.Contents;
        index = 0;

        FocusOff();
        AllFocusOff();

        // With at least one row: page 1 is shown, focus goes to the Update button, and the
        // select-all box is drawn checked without reading the rows' states. Then the screen
        // becomes visible and the loading indicators stop.
        if (listUpdate.Count != 0)
        {
            currentPage = 1;
            UpdatePagination();
            
            index = 0;
            arcadeStatus = Arcade.Update;
            cancelButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
            updateButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();

            allCheck = true;
            allChecked.SetActive(true);
            notChecked.SetActive(false);

            gameObject.SetActive(true);
            background.SetActive(true);
            updateDisplayGroup.alpha = 1f;
            // Counts visible rows only; hidden slave rows are not included.
            totalCount.text = listUpdate.Count.ToString();

            settingPage.StopLoading();
            if (CommandPostPage.Instance != null)
            {
                CommandPostPage.Instance.ForceStopLoading();
            }
        }
        else
        {
            settingPage.StopLoading();
            gameObject.SetActive(false);
            background.SetActive(false);
            updateDisplayGroup.alpha = 0f;
            
            if (CommandPostPage.Instance != null)
            {
                CommandPostPage.Instance.ForceStopLoading();
            }
            
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NoUpdateItems);
        }
    }

    /// <summary>
    /// Keeps the group transparent until CheckUpdate decides to show it. The error handler
    /// subscribed here is removed again in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        updateDisplayGroup.alpha = 0f;
        ContentsManager.Instance.ContentDownloadDonwloadError += Instance_ContentDownloadDonwloadError;
        _isUpdateRunning = false;

        // The early return comes after the event subscription, so that subscription still happens
        // on this path, but ClearLastInstalledCodes is skipped.
        if (_isCheckingUpdate)
        {
            Debug.Log("[ContentsUpdateDisplay] OnEnable - CheckUpdate already running, skip");
            return;
        }

        StartCoroutine(CheckUpdateWithTimeout());

        if (CommandPostPage.Instance != null)
        {
            CommandPostPage.Instance.ClearLastInstalledCodes();
        }
    }

    /// <summary>
    /// Runs CheckUpdate as a separate coroutine and polls a flag that its completion callback sets.
    /// elapsed grows by scaled frame time, so the 30-second limit follows Time.timeScale.
    /// </summary>
    private IEnumerator CheckUpdateWithTimeout()
    {
        _isCheckingUpdate = true;
        try
        {
            float timeout = 30f;
            float elapsed = 0f;
            bool isComplete = false;

            StartCoroutine(CheckUpdateAndComplete(() =>
            {
                isComplete = true;
            }));

            while (!isComplete && elapsed < timeout)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }

            // On timeout, the screen and background are deactivated. Deactivating the GameObject
            // also stops coroutines running on this behaviour, including the CheckUpdate run.
            if (!isComplete)
            {
                Debug.LogError("[ContentsUpdateDisplay] CheckUpdate timeout");
                settingPage.StopLoading();
                gameObject.SetActive(false);
                background.SetActive(false);
            }
        }
        finally
        {
            _isCheckingUpdate = false;
        }
    }

    /// <summary>
    /// Turns the end of CheckUpdate into a callback; the callback is not invoked if CheckUpdate
    /// throws.
    /// </summary>
    private IEnumerator CheckUpdateAndComplete(Action onComplete)
    {
        yield return StartCoroutine(CheckUpdate());
        onComplete?.Invoke();
    }

    /// <summary>
    /// Destroys every row from both lists and unsubscribes from download errors. It then replaces
    /// the lists with new empty ones, so no later code reaches a destroyed row, and clears the
    /// guard flags for the next enable.
    /// </summary>
    private void OnDisable()
    {
        for (int a = 0; a < listUpdate.Count; a++)
        {
            Destroy(listUpdate[a]);
        }

        for (int b = 0; b < listSlaveUpdate.Count; b++)
        {
            Destroy(listSlaveUpdate[b]);
        }

        ContentsManager.Instance.ContentDownloadDonwloadError -= Instance_ContentDownloadDonwloadError;
        listUpdate = new List<GameObject>();
        listSlaveUpdate = new List<GameObject>();
        autoSlavesCodes.Clear();
        updateDisplayGroup.alpha = 0f;
        _isCheckingUpdate = false;
        _isUpdateRunning = false;
    }

    /// <summary>
    /// Download-error handler: hides the background and the update page, raises the UpdateError
    /// alarm, and deactivates this screen, which runs the OnDisable cleanup.
    /// </summary>
    private void Instance_ContentDownloadDonwloadError()
    {
        background.gameObject.SetActive(false);
        updatePage.gameObject.SetActive(false);
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UpdateError);
        base.gameObject.SetActive(false);
    }

    /// <summary>
    /// Routes a click by substrings of the clicked object's name, and the order of the checks
    /// matters. "Update Start" is tested before "Update Button", and "Text" or "Image" before
    /// "Content ", so a click on a row's child resolves to that row. Clicks are ignored while the
    /// update page is open and are forwarded to the notice panel while it is visible.
    /// </summary>
    public void OnClickEvent(GameObject targetObj)
    {
        if (updatePage.gameObject.activeSelf) return;

        if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnClickEvent(targetObj);
            return;
        }

        if (null != targetObj)
        {
            if (targetObj.name.Contains("Cancel"))
            {
                gameObject.SetActive(false);
                background.SetActive(false);
            }
            else if (targetObj.name.Contains("Update Start"))
            {
                SafeStartUpdateCheck();
            }
            else if (targetObj.name.Contains("Back"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                gameObject.SetActive(false);
                background.SetActive(false);
            }
            else if (targetObj.name.Contains("Update Button"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                SafeStartUpdateCheck();
            }
            else if (targetObj.name.Contains("Select All"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                AllFocusOff();
                FocusOff();
                arcadeStatus = Arcade.SelectAll;
                if (selectAllFocus != null)
                {
                    selectAllFocus.SetActive(true);
                }
                ToggleSelectAll();
            }
            else if (targetObj.name.Contains("Text") || targetObj.name.Contains("Image"))
            {
                // A clicked label sits either directly under the row or under the row's "Image"
                // child, so the code climbs one or two levels. For example, Text under Image under
                // "Content 012" resolves to 12, which is listUpdate[11].
                Transform parent = targetObj.transform.parent;
                if (parent.name == "Image") parent = parent.parent;

                // A row name that does not reduce to a number makes Convert.ToInt16 throw. Numbers
                // start at 1, hence the minus one below.
                int numContent = Convert.ToInt16(parent.name.Replace("Content ", ""));
                AllFocusOff();

                PrefabsContentsUpdate prefabContent = listUpdate[numContent - 1].GetComponent<PrefabsContentsUpdate>();
                prefabContent.SetFocusOnOff(true);
                prefabContent.SelectInstall();
            }
            else if (targetObj.name.Contains("Content "))
            {
                int numContent = Convert.ToInt16(targetObj.name.Replace("Content ", ""));
                AllFocusOff();

                PrefabsContentsUpdate prefabContent = listUpdate[numContent - 1].GetComponent<PrefabsContentsUpdate>();
                prefabContent.SetFocusOnOff(true);
                prefabContent.SelectInstall();
            }
            else if (targetObj.name.Contains("Page Left") || targetObj.name.Contains("LeftArrow"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                OnPrevPageClick();
            }
            else if (targetObj.name.Contains("Page Right") || targetObj.name.Contains("RightArrow"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                OnNextPageClick();
            }
        }
    }

    /// <summary>
    /// Ignores the request while an install is running; otherwise it stops any leftover handle and
    /// starts a new wrapped run, keeping its handle.
    /// </summary>
    private void SafeStartUpdateCheck()
    {
        if (_isUpdateRunning)
        {
            Debug.Log("[ContentsUpdateDisplay] UpdateCheck already running, skip");
            return;
        }

        if (_updateCo != null)
        {
            StopCoroutine(_updateCo);
            _updateCo = null;
        }

        _updateCo = StartCoroutine(UpdateCheckWrapper());
    }

    /// <summary>
    /// Sets the running flag for the whole install. The finally block clears both the flag and the
    /// handle when UpdateCheck ends or throws.
    /// </summary>
    private IEnumerator UpdateCheckWrapper()
    {
        _isUpdateRunning = true;
        try
        {
            yield return StartCoroutine(UpdateCheck());
        }
        finally
        {
            _isUpdateRunning = false;
            _updateCo = null;
        }
    }

    /// <summary>
    /// Counts the selected rows and notes which kinds they are, adds one for each hidden slave
    /// whose master row is selected, and hands the queue to the update page. It then checks the
    /// error flags and shows the matching alarm.
    /// </summary>
    private IEnumerator UpdateCheck()
    {
        // Progress counter for the update page, starting at the first item.
        Global.Instance.nowInstallCount = 1;
        int totalInstallCount = 0;
        bool launcherCheck = false;
        bool utilCheck = false;
        bool contentCheck = false;

        for (int a = 0; a < listUpdate.Count; a++)
        {
            PrefabsContentsUpdate prefabData = listUpdate[a].GetComponent<PrefabsContentsUpdate>();
            if (prefabData.isInstall)
            {
                totalInstallCount++;
                
                // The launcher check comes first, so a row flagged as both launcher and utility
                // counts as the launcher; any other selected row counts as content.
                if (prefabData.isLauncher)
                {
                    launcherCheck = true;
                }
                else if (prefabData.isUtility)
                {
                    utilCheck = true;
                }
                else
                {
                    contentCheck = true;
                }
            }
        }
        
        int slaveAutoCount = 0;
        foreach (GameObject slaveObj in listSlaveUpdate)
        {
            PrefabsContentsUpdate slaveComp = slaveObj.GetComponent<PrefabsContentsUpdate>();
            if (slaveComp == null) continue;
            
            var slaveInfo = slaveComp.ReturnContentsInfo();
            if (slaveInfo == null) continue;
            
            // Slaves are paired with masters by name only. For example, "Game A (SLAVE)" becomes
            // "Game A (MASTER)" after Replace and Trim, and counts if a selected visible row has
            // exactly that contentName.
            string slaveName = slaveInfo.contentName?.Replace("(SLAVE)", "(MASTER)").Trim();
            
            foreach (GameObject updateObj in listUpdate)
            {
                PrefabsContentsUpdate updateComp = updateObj.GetComponent<PrefabsContentsUpdate>();
                if (updateComp == null) continue;
                
                var updateInfo = updateComp.ReturnContentsInfo();
                
                if (updateInfo?.contentName == slaveName && updateComp.isInstall)
                {
                    slaveAutoCount++;
                    break;
                }
            }
        }
        
        // For example, 3 selected rows, one of them a master with a slave, give a total of 3 + 1 =
        // 4.
        Global.Instance.totalInstallCount = totalInstallCount + slaveAutoCount;

        // Nothing selected: the alarm is raised and the selection screen stays open.
        if (totalInstallCount == 0)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NoUpdateItems);
            yield break;
        }

        // Shows the update page and waits one frame before the install starts.
        updatePage.gameObject.SetActive(true);

        yield return null;

        if (isUsbUpdate)
        {
            // Drive path: the whole listUpdate, selected or not, is passed together with the zip
            // list found during detection.
            yield return StartCoroutine(updatePage.StartUsbInstallPC(listUpdate, usbZipPaths));
        }
        else
        {
            // Online path: every row of listUpdate is queued in order, and each selected master is
            // followed at once by its slave, which is marked for install. For example, rows [Util,
            // M1 selected, C2] with slave S1 become [Util, M1, S1, C2].
            List<GameObject> itemsToInstall = new List<GameObject>();
            
            foreach (GameObject item in listUpdate)
            {
                itemsToInstall.Add(item);

                PrefabsContentsUpdate masterComp = item.GetComponent<PrefabsContentsUpdate>();
                if (masterComp == null || !masterComp.isInstall) continue;

                var masterInfo = masterComp.ReturnContentsInfo();
                if (masterInfo == null || !masterInfo.isMaster) continue;

                string slaveName = masterInfo.contentName?.Replace("(MASTER)", "(SLAVE)").Trim();

                foreach (GameObject slaveObj in listSlaveUpdate)
                {
                    PrefabsContentsUpdate slaveComp = slaveObj.GetComponent<PrefabsContentsUpdate>();
                    if (slaveComp == null) continue;

                    var slaveInfo = slaveComp.ReturnContentsInfo();
                    if (slaveInfo == null) continue;

                    if (slaveInfo.contentName == slaveName)
                    {
                        slaveComp.SetInstallState(true);
                        itemsToInstall.Add(slaveObj);
                        Debug.Log($"[TEST] SLAVE paired after MASTER: {slaveInfo.contentName}");
                        break;
                    }
                }
            }

            yield return StartCoroutine(updatePage.StartUpdate(itemsToInstall));
        }

        // A utility download error ends the routine here without changing the screens.
        if (UtilManager.Instance != null && UtilManager.Instance.LastError)
        {
            Debug.LogError("[ContentsUpdateDisplay] Util download failed, skip completion notice");
            yield break;
        }
        
        // A content download error closes the update page, this screen and the background, then
        // raises the UpdateError alarm.
        if (ContentsManager.Instance != null && ContentsManager.Instance.LastError)
        {
            Debug.LogError("[ContentsUpdateDisplay] Contents download failed, skip completion notice");
            
            background.gameObject.SetActive(false);
            updatePage.gameObject.SetActive(false);
            gameObject.SetActive(false);
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UpdateError);
            yield break;
        }
        
        // A USB install error closes only the update page; this screen stays active behind the
        // alarm.
        if (updatePage.UsbInstallError)
        {
            Debug.LogError("[ContentsUpdateDisplay] USB install failed, skip completion notice");
            
            updatePage.gameObject.SetActive(false);
            
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UpdateError);
            yield break;
        }
        
        // Refreshes the installed state before closing everything and choosing the completion
        // notice.
        yield return StartCoroutine(StartUpManager.Instance.RefreshInstall());

        updatePage.gameObject.SetActive(false);
        gameObject.SetActive(false);
        background.SetActive(false);

        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);

        // The notice priority is: launcher first, then utility-only, and everything else is
        // reported as content. For example, a utility plus a content selection shows
        // ContentsInstall.
        if (launcherCheck)
        {
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.LauncherUpdate);
        }
        else if (utilCheck && !contentCheck)
        {
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UtilInstall);
        }
        else
        {
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.ContentsInstall);
        }
    }

    /// <summary>
    /// Handles one arcade input string. Letters are tested in the order U, D, L, R, S with
    /// Contains, so only the first match acts: "UD" moves up only. Input is ignored while the
    /// update page is open, forwarded while the notice panel is visible, and dropped when there are
    /// no rows.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (updatePage.gameObject.activeSelf) return;

        if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnArcadePush(keys);
            return;
        }

        if (listUpdate == null || listUpdate.Count == 0)
        {
            Debug.Log("[ContentsUpdateDisplay] OnArcadePush - list not ready, ignore input");
            return;
        }

        if (keys.Contains("U"))
        {
            switch (arcadeStatus)
            {
                // Up from select-all wraps to the Cancel button.
                case Arcade.SelectAll:
                    arcadeStatus = Arcade.Close;
                    if (selectAllFocus != null)
                    {
                        selectAllFocus.SetActive(false);
                    }
                    cancelButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                    updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                    break;

                case Arcade.Contents:
                    {
                        index--;
                        AllFocusOff();

                        // Moving above the page's first row jumps to select-all and keeps index on
                        // that first row. For example, on page 2 index 10 drops to 9, which is
                        // below 10, so index returns to 10.
                        int pageStartIndex = (currentPage - 1) * itemsPerPage;
                        if (index < pageStartIndex)
                        {
                            index = pageStartIndex;

                            arcadeStatus = Arcade.SelectAll;
                            if (selectAllFocus != null)
                            {
                                selectAllFocus.SetActive(true);
                            }
                        }
                        else
                        {
                            listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
                        }
                        break;
                    }

                case Arcade.Close:
                case Arcade.Update:
                    {
                        arcadeStatus = Arcade.Contents;

                        // Up from either button lands on the page's last existing row. For
                        // example, page 2 with 14 rows gives min(19, 13) = 13.
                        int pageEndIndex = currentPage * itemsPerPage - 1;
                        index = Mathf.Min(pageEndIndex, listUpdate.Count - 1);

                        FocusOff();
                        AllFocusOff();

                        listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
                        break;
                    }
            }
        }
        else if (keys.Contains("D"))
        {
            switch (arcadeStatus)
            {
                case Arcade.SelectAll:
                    arcadeStatus = Arcade.Contents;
                    if (selectAllFocus != null)
                    {
                        selectAllFocus.SetActive(false);
                    }
                    // Down from select-all focuses the first row of the current page, for example
                    // index 10 on page 2.
                    index = (currentPage - 1) * itemsPerPage;

                    AllFocusOff();
                    listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
                    break;

                case Arcade.Contents:
                    {
                        index++;
                        AllFocusOff();

                        // Moving past the page's last row sends focus to Cancel and keeps index on
                        // that last row. For example, on page 1 with 7 rows, index 6 becomes 7,
                        // which is above 6, so focus goes to Cancel.
                        int pageEndIndex = Mathf.Min(currentPage * itemsPerPage - 1, listUpdate.Count - 1);
                        if (index > pageEndIndex)
                        {
                            index = pageEndIndex;

                            arcadeStatus = Arcade.Close;
                            cancelButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                            updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                        }
                        else
                        {
                            listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
                        }
                        break;
                    }

                case Arcade.Close:
                case Arcade.Update:
                    // Down from either button wraps to select-all.
                    arcadeStatus = Arcade.SelectAll;
                    if (selectAllFocus != null)
                    {
                        selectAllFocus.SetActive(true);
                    }
                    FocusOff();
                    break;
            }
        }
        else if (keys.Contains("L"))
        {
            switch (arcadeStatus)
            {
                // In the row list, Left and Right turn pages; on the buttons, both keys simply
                // swap focus between Cancel and Update.
                case Arcade.Contents:
                    if (totalPages > 1 && currentPage > 1)
                    {
                        OnPrevPageClick();
                    }
                    break;

                case Arcade.Close:
                    arcadeStatus = Arcade.Update;
                    cancelButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                    updateButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                    break;

                case Arcade.Update:
                    arcadeStatus = Arcade.Close;
                    cancelButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                    updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                    break;
            }
        }
        else if (keys.Contains("R"))
        {
            switch (arcadeStatus)
            {
                case Arcade.Contents:
                    if (totalPages > 1 && currentPage < totalPages)
                    {
                        OnNextPageClick();
                    }
                    break;

                case Arcade.Close:
                    arcadeStatus = Arcade.Update;
                    cancelButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                    updateButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                    break;

                case Arcade.Update:
                    arcadeStatus = Arcade.Close;
                    cancelButtonObj.GetComponent<ButtonEvent>().OnFocusEnter();
                    updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
                    break;
            }
        }
        else if (keys.Contains("S"))
        {
            switch (arcadeStatus)
            {
                case Arcade.Contents:
                    // Acts on the focused row, whose index the navigation keeps inside the current
                    // page.
                    listUpdate[index].GetComponent<PrefabsContentsUpdate>().SelectInstall();
                    break;

                case Arcade.Close:
                    gameObject.SetActive(false);
                    background.SetActive(false);
                    break;

                case Arcade.Update:
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    SafeStartUpdateCheck();
                    break;

                case Arcade.SelectAll:
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    ToggleSelectAll();
                    break;
            }
        }
    }

    /// <summary>
    /// Scrolls the row container to the block of rowCount rows that contains index. Both branches
    /// compute the same offset, so the up flag does not change the result, and any exception is
    /// caught and discarded.
    /// </summary>
    public void NextItem(bool up)
    {
        try
        {
            if (up)
            {
                int numRow = index / rowCount;
                spawnPoint.GetComponent<RectTransform>().anchoredPosition = vector3Move * rowCount * numRow;
            }
            else
            {
                int numRow = index / rowCount;
                RectTransform component = spawnPoint.GetComponent<RectTransform>();
                component.anchoredPosition = vector3Move * rowCount * numRow;
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Clears focus on every visible row, the select-all box and both buttons. FocusOff below
    /// clears the two buttons only.
    /// </summary>
    private void AllFocusOff()
    {
        for (int a = 0; a < listUpdate.Count; a++)
        {
            listUpdate[a].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(false);
        }
        if (selectAllFocus != null)
        {
            selectAllFocus.SetActive(false);
        }
        cancelButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
        updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
    }

    /// <summary>
    /// Focuses row 0 and so needs a non-empty listUpdate.
    /// </summary>
    private void FirstFocus()
    {
        listUpdate[0].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
    }

    private void FocusOff()
    {
        cancelButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
        updateButtonObj.GetComponent<ButtonEvent>().OnFocusExit();
    }

    public void CancelClick()
    {
        gameObject.SetActive(false);
        background.SetActive(false);
    }

    /// <summary>
    /// Clears the last installed codes before starting, unlike the click and key paths, which call
    /// SafeStartUpdateCheck directly.
    /// </summary>
    public void UpdateClick()
    {
        if (CommandPostPage.Instance != null)
        {
            CommandPostPage.Instance.ClearLastInstalledCodes();
        }
        SafeStartUpdateCheck();
    }

    /// <summary>
    /// Looks on the first removable drive for an update folder of APKs and sets the mode, folder
    /// and APK list. Failing that, it searches for launcher APKs, first inside the folder and then
    /// across the whole drive. It leaves the mode at None when nothing is found.
    /// </summary>
    private IEnumerator USBDetectMode()
    {
        string usbRoot = GetUsbRootPath();

        if (string.IsNullOrEmpty(usbRoot))
        {
            Debug.LogWarning("[USBDetect] USB root is null");
            yield break;
        }

        Debug.Log($"[USBDetect] USB root: {usbRoot}");

        string updateFolder = null;
        try
        {
            // Folders are compared as strings, newest-looking name first. Digits sort one
            // character at a time, so a name ending in 9 sorts above one ending in 10. Folders
            // with the excluded sub-prefix are skipped.
            updateFolder = Directory.GetDirectories(usbRoot, "CALLEMEX_UPDATE_DEV_*")
                .Where(d => !Path.GetFileName(d).StartsWith("CALLEMEX_UPDATE_DEV_55K_", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[USBDetect] Folder search error: {ex.Message}");
        }

        Debug.Log($"[USBDetect] Folder found: {updateFolder ?? "null"}");

        if (!string.IsNullOrEmpty(updateFolder) && Directory.Exists(updateFolder))
        {
            List<string> folderApks = Directory.GetFiles(updateFolder, "*.apk", SearchOption.TopDirectoryOnly).ToList();
            Debug.Log($"[USBDetect] APK count in folder: {folderApks.Count}");

            if (folderApks.Count > 0)
            {
                // Puts launcher APKs first. OrderBy is stable, so the other files keep their
                // listing order.
                folderApks = folderApks
                    .OrderBy(p => Path.GetFileNameWithoutExtension(p).StartsWith("launcher_", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                    .ToList();

                usbUpdateMode = UsbUpdateMode.Folder;
                usbFolderPath = updateFolder;
                usbApkPaths = folderApks;

                foreach (var apk in folderApks)
                    Debug.Log($"[USBDetect]   APK: {Path.GetFileName(apk)}");

                // Copies the name list into the output folder, overwriting any older copy; the
                // processing steps later read it from there.
                string nameListSource = Path.Combine(updateFolder, "nameList.bin");
                if (File.Exists(nameListSource))
                {
                    string nameListDest = PathManager.Instance.folderOutput;
                    if (!Directory.Exists(nameListDest))
                        Directory.CreateDirectory(nameListDest);
                    File.Copy(nameListSource, Path.Combine(nameListDest, "nameList.bin"), true);
                    Debug.Log("[USBDetect] nameList.bin copied");
                }

                string srcIconDir = Path.Combine(updateFolder, "Icon");
                string iconDstDir = PathManager.Instance.folderIcon;
                if (Directory.Exists(srcIconDir))
                {
                    if (!Directory.Exists(iconDstDir))
                        Directory.CreateDirectory(iconDstDir);

                    int copyCount = 0;
                    foreach (string srcPng in Directory.GetFiles(srcIconDir, "*.png", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            string nameNoExt = Path.GetFileNameWithoutExtension(srcPng);
                            // Icon file names have underscores replaced by spaces, for example
                            // "My_Game.png" is stored as "My Game.png".
                            string normalised = nameNoExt.Replace("_", " ") + ".png";
                            File.Copy(srcPng, Path.Combine(iconDstDir, normalised), true);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning($"[USBDetect] Icon copy failed: {ex.Message}");
                        }

                        // Yields a frame after every 10 copy attempts so a large icon folder does
                        // not stall rendering.
                        if (++copyCount % 10 == 0)
                            yield return null;
                    }
                    Debug.Log($"[USBDetect] Icon copy done: {copyCount} files");
                }

                Debug.Log("[USBDetect] Mode = Folder");
                yield break;
            }

            Debug.Log("[USBDetect] Folder exists but no APKs. Searching launcher in folder...");
            try
            {
                // With no top-level APK, subfolders of the update folder are searched for launcher
                // APKs only.
                List<string> folderLauncher = Directory.GetFiles(updateFolder, "*.apk", SearchOption.AllDirectories)
                    .Where(p => Path.GetFileNameWithoutExtension(p).StartsWith("launcher_", StringComparison.OrdinalIgnoreCase))
                    .ToList();
                Debug.Log($"[USBDetect] Launcher in folder found: {folderLauncher.Count}");

                if (folderLauncher.Count > 0)
                {
                    usbUpdateMode = UsbUpdateMode.Folder;
                    usbApkPaths = folderLauncher;
                    Debug.Log("[USBDetect] Mode = LauncherOnly (from folder)");
                    yield break;
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"[USBDetect] Launcher search in folder error: {ex.Message}");
            }
        }

        Debug.Log("[USBDetect] No folder found. Searching launcher APK in USB (AllDirectories)...");
        try
        {
            // Whole-drive launcher search. For root "E:\" and file "E:\x\launcher_1.2.apk", the
            // relative path is "x\launcher_1.2.apk" with first segment "x". Files whose first
            // segment starts with the update prefix are skipped. Any unreadable directory makes
            // GetFiles throw, and the catch below then leaves the mode at None.
            List<string> launcherApks = Directory.GetFiles(usbRoot, "*.apk", SearchOption.AllDirectories)
                .Where(p =>
                {
                    string relativePath = p.Substring(usbRoot.Length).TrimStart(Path.DirectorySeparatorChar);
                    string firstSegment = relativePath.Split(Path.DirectorySeparatorChar)[0];
                    bool isCallemexFolder = firstSegment.StartsWith(USB_UPDATE_FOLDER_PREFIX, StringComparison.OrdinalIgnoreCase);
                    if (isCallemexFolder)
                        return false;
                    return Path.GetFileNameWithoutExtension(p).StartsWith("launcher_", StringComparison.OrdinalIgnoreCase);
                })
                .ToList();
            Debug.Log($"[USBDetect] Launcher APKs found: {launcherApks.Count}");
            foreach (var apk in launcherApks)
                Debug.Log($"[USBDetect]   Launcher: {Path.GetFileName(apk)}");

            if (launcherApks.Count > 0)
            {
                usbUpdateMode = UsbUpdateMode.Folder;
                usbApkPaths = launcherApks;
                Debug.Log("[USBDetect] Mode = LauncherOnly");
                yield break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[USBDetect] Launcher search error: {ex.Message}");
        }

        Debug.Log("[USBDetect] No APK found, fallback to online update");
        yield return null;
    }

    /// <summary>
    /// Zip counterpart of USBDetectMode, which CheckUpdate uses. It picks the highest-sorting
    /// folder with the zip prefix, lists top-level zips with launchers first, copies the name list
    /// and icons, and sets PcZip mode. No launcher-only fallback exists here.
    /// </summary>
    private IEnumerator USBDetectModePC()
    {
        string usbRoot = GetUsbRootPath();

        if (string.IsNullOrEmpty(usbRoot))
        {
            Debug.LogWarning("[USBDetectPC] USB root is null");
            yield break;
        }

        Debug.Log($"[USBDetectPC] USB root: {usbRoot}");

        string updateFolder = null;
        try
        {
            updateFolder = Directory.GetDirectories(usbRoot, "CALLEMEX_UPDATE_DEVPC_*")
                .OrderByDescending(d => d)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[USBDetectPC] Folder search error: {ex.Message}");
        }

        Debug.Log($"[USBDetectPC] Folder found: {updateFolder ?? "null"}");

        if (!string.IsNullOrEmpty(updateFolder) && Directory.Exists(updateFolder))
        {
            List<string> folderZips = Directory.GetFiles(updateFolder, "*.zip", SearchOption.TopDirectoryOnly).ToList();
            Debug.Log($"[USBDetectPC] ZIP count in folder: {folderZips.Count}");

            if (folderZips.Count > 0)
            {
                folderZips = folderZips
                    .OrderBy(p => Path.GetFileNameWithoutExtension(p).StartsWith("launcher_", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                    .ToList();

                usbUpdateMode = UsbUpdateMode.PcZip;
                usbFolderPath = updateFolder;
                usbZipPaths = folderZips;

                foreach (var zip in folderZips)
                    Debug.Log($"[USBDetectPC]   ZIP: {Path.GetFileName(zip)}");

                string nameListSource = Path.Combine(updateFolder, "nameList.bin");
                if (File.Exists(nameListSource))
                {
                    string nameListDest = PathManager.Instance.folderOutput;
                    if (!Directory.Exists(nameListDest))
                        Directory.CreateDirectory(nameListDest);
                    File.Copy(nameListSource, Path.Combine(nameListDest, "nameList.bin"), true);
                    Debug.Log("[USBDetectPC] nameList.bin copied");
                }

                string srcIconDirPC = Path.Combine(updateFolder, "Icon");
                string iconDstDirPC = PathManager.Instance.folderIcon;
                if (Directory.Exists(srcIconDirPC))
                {
                    if (!Directory.Exists(iconDstDirPC))
                        Directory.CreateDirectory(iconDstDirPC);

                    foreach (string srcPng in Directory.GetFiles(srcIconDirPC, "*.png", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            string pcNameNoExt = Path.GetFileNameWithoutExtension(srcPng);
                            File.Copy(srcPng, Path.Combine(iconDstDirPC, pcNameNoExt.Replace("_", " ") + ".png"), true);
                        }
                        catch (Exception ex) { Debug.LogWarning($"[USBDetectPC] Icon copy failed: {ex.Message}"); }
                        // Yields after every icon, not every tenth as in USBDetectMode.
                        yield return null;
                    }
                }

                Debug.Log("[USBDetectPC] Mode = PcZip");
                yield break;
            }
        }

        Debug.Log("[USBDetectPC] No ZIP found, fallback to online update");
        yield return null;
    }

    /// <summary>
    /// Turns each zip named "&lt;code&gt;_&lt;version&gt;[_...]" into a row, with name and local
    /// version taken from the catalog, the name list or the installed package list. It skips a zip
    /// when the item is optional and the drive version is not newer. For example, "abc_1.2.0.zip"
    /// gives code "abc" and version "1.2.0".
    /// </summary>
    private IEnumerator ProcessUsbZipListPC()
    {
        Debug.Log($"[ProcessUsbZipPC] Start, count={usbZipPaths.Count}");

        var nameDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            string nameListPath = Path.Combine(PathManager.Instance.folderOutput, "nameList.bin");
            if (File.Exists(nameListPath))
            {
                // The name list is read through LibAES256.Instance.Read and parsed as a JSON
                // object of code to display name. Keys are lowercased, and a read or parse failure
                // leaves the table empty.
                var loaded = JsonConvert.DeserializeObject<Dictionary<string, string>>(LibAES256.Instance.Read(nameListPath));
                if (loaded != null)
                    foreach (var kv in loaded)
                        nameDict[kv.Key.ToLower()] = kv.Value;
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[ProcessUsbZipPC] nameList load failed: {ex.Message}");
        }

        var packageBinDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // Installed versions keyed by lowercase code; entries with an empty code or version
            // are left out.
            foreach (var pkg in ContentsManager.Instance.BinManager.LoadInstalledContents())
                if (!string.IsNullOrEmpty(pkg.contentCode) && !string.IsNullOrEmpty(pkg.contentVer))
                    packageBinDict[pkg.contentCode.ToLower()] = pkg.contentVer;
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[ProcessUsbZipPC] packageBin load failed: {ex.Message}");
        }

        foreach (string zipPath in usbZipPaths)
        {
            string zipFileName = Path.GetFileNameWithoutExtension(zipPath);
            string[] parts = zipFileName.Split('_');
            // A name without an underscore is skipped. So is a version part that Version.TryParse
            // rejects, such as "abc_1" (one component) or "abc_v1".
            if (parts.Length < 2) continue;

            string gameKey = parts[0].ToLower();
            string fileVer = parts[1];

            if (!Version.TryParse(fileVer, out Version usbVersion))
                continue;

            string displayName = gameKey;
            string localVer = "0.0.0";
            bool isUtil = false;
            bool isMandatory = true;

            // The launcher is compared with the running application version and is optional, so it
            // appears only when the zip carries a newer version.
            if (gameKey.Equals("launcher", StringComparison.OrdinalIgnoreCase))
            {
                displayName = "Launcher";
                localVer = Application.version;
                isUtil = true;
                isMandatory = false;
            }
            else
            {
                // Catalog match: the installed version is preferred over the catalog version, and
                // needInstall decides whether the item is shown regardless of its version.
                var matched = ContentsManager.Instance.DataManager.MergeContents
                    .FirstOrDefault(c => string.Equals(c.contentCode, gameKey, StringComparison.OrdinalIgnoreCase));

                if (matched != null)
                {
                    displayName     = matched.contentName;
                    localVer        = matched.installedVer ?? matched.contentVer ?? "0.0.0";
                    isMandatory     = matched.needInstall;
                }
                else
                {
                    // For a code unknown to the catalog, the name list supplies the display name
                    // and the installed list the version. A code that has a name but no installed
                    // version stays mandatory and is always shown.
                    if (nameDict.TryGetValue(gameKey, out string cachedName))
                    {
                        displayName = cachedName;
                        if (packageBinDict.TryGetValue(gameKey, out string binVerMatched))
                        {
                            localVer    = binVerMatched;
                            isMandatory = false;
                        }
                    }
                    else if (packageBinDict.TryGetValue(gameKey, out string binVer))
                    {
                        localVer    = binVer;
                        isMandatory = false;
                    }
                }
            }

            // The skip applies only to optional items. For example, local 1.2.0 against drive
            // 1.2.0 is skipped, while drive 1.3 is added. "1.2" counts as lower than "1.2.0"
            // because Version treats a missing build part as lower.
            if (!isMandatory && Version.TryParse(fileVer, out Version checkUsb) && Version.TryParse(localVer, out Version checkLocal) && checkUsb <= checkLocal)
            {
                Debug.Log($"[ProcessUsbZipPC] Skip {gameKey}: local({checkLocal}) >= usb({checkUsb})");
                continue;
            }

            GameObject spawnPrefab = Instantiate(prefabsContentsUpdateObj, spawnPoint.transform);
            PrefabsContentsUpdate comp = spawnPrefab.GetComponent<PrefabsContentsUpdate>();

            if (isUtil)
                comp.SetUtility(displayName, fileVer);
            else
                comp.SetUsbContent(gameKey, displayName, fileVer);

            // Named like the other rows, continuing after any rows already in listUpdate.
            spawnPrefab.name = $"Content {listUpdate.Count + 1:D3}";
            spawnPrefab.GetComponent<ScrollRectHandler>().SetScrollRect(scrollRect);
            listUpdate.Add(spawnPrefab);
            Debug.Log($"[ProcessUsbZipPC] Added: {displayName} v{fileVer}");
            yield return null;
        }

        // The total and the USB flag are set only when listUpdate holds rows. An empty result
        // leaves isUsbUpdate false, so CheckUpdate runs UtilVerCheck.
        if (listUpdate.Count > 0)
        {
            isUsbUpdate = true;
            Global.Instance.totalInstallCount = listUpdate.Count;
            Debug.Log($"[ProcessUsbZipPC] Ready: {listUpdate.Count} items");
        }
        else
        {
            Debug.LogWarning("[ProcessUsbZipPC] No update items found");
        }
    }

    /// <summary>
    /// APK counterpart of ProcessUsbZipListPC, with the same naming and version rules, plus updater
    /// and factoryreset handled as mandatory utilities. The catalog table is built with
    /// ToDictionary, which throws if two entries share a code after lowercasing.
    /// </summary>
    private IEnumerator ProcessUsbApkList()
    {
        Debug.Log($"[ProcessUsbApk] Start, count={usbApkPaths.Count}");

        var localContents = ContentsManager.Instance.DataManager.MergeContents
            .Where(c => !string.IsNullOrEmpty(c.contentCode))
            .ToDictionary(
                c => c.contentCode.ToLower(),
                c => new { Name = c.contentName, Ver = c.installedVer ?? c.contentVer ?? "0.0.0", NeedInstall = c.needInstall }
            );

        var nameDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            string nameListPath = Path.Combine(PathManager.Instance.folderOutput, "nameList.bin");
            if (File.Exists(nameListPath))
            {
                var loaded = JsonConvert.DeserializeObject<Dictionary<string, string>>(LibAES256.Instance.Read(nameListPath));
                if (loaded != null)
                {
                    foreach (var kv in loaded)
                        nameDict[kv.Key.ToLower()] = kv.Value;
                    Debug.Log($"[ProcessUsbApk] nameList loaded: {nameDict.Count} entries");
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[ProcessUsbApk] nameList load failed: {ex.Message}");
        }

        var packageBinDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            foreach (var pkg in ContentsManager.Instance.BinManager.LoadInstalledContents())
                if (!string.IsNullOrEmpty(pkg.contentCode) && !string.IsNullOrEmpty(pkg.contentVer))
                    packageBinDict[pkg.contentCode.ToLower()] = pkg.contentVer;

            Debug.Log($"[ProcessUsbApk] packageBin loaded: {packageBinDict.Count} entries");
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[ProcessUsbApk] packageBin load failed: {ex.Message}");
        }

        foreach (string apkPath in usbApkPaths)
        {
            string apkFileName = Path.GetFileName(apkPath);
            string[] parts = Path.GetFileNameWithoutExtension(apkPath).Split('_');
            if (parts.Length < 2)
            {
                Debug.LogWarning($"[ProcessUsbApk] Skip (no underscore): {apkFileName}");
                continue;
            }

            string gameKey = parts[0].ToLower();
            string fileVer = parts[1];

            if (!Version.TryParse(fileVer, out Version usbVersion))
            {
                Debug.LogWarning($"[ProcessUsbApk] Skip (bad version): {apkFileName}");
                continue;
            }

            string displayName = gameKey;
            string localVer = "0.0.0";
            bool isUtil = false;
            bool isMandatory = true;

            if (gameKey.Equals("launcher", StringComparison.OrdinalIgnoreCase))
            {
                displayName = "Launcher";
                localVer = Application.version;
                isUtil = true;
                isMandatory = false;
            }
            else if (gameKey.Equals("updater", StringComparison.OrdinalIgnoreCase))
            {
                displayName = "Updater";
                isUtil = true;
            }
            else if (gameKey.Equals("factoryreset", StringComparison.OrdinalIgnoreCase))
            {
                displayName = "FactoryReset";
                isUtil = true;
            }
            else if (localContents.TryGetValue(gameKey, out var localInfo))
            {
                displayName     = localInfo.Name;
                localVer        = localInfo.Ver;
                isMandatory     = localInfo.NeedInstall;
            }
            else if (nameDict.TryGetValue(gameKey, out string cachedName))
            {
                displayName = cachedName;
                if (packageBinDict.TryGetValue(gameKey, out string binVerMatched))
                {
                    localVer        = binVerMatched;
                    isMandatory     = false;
                }
                Debug.Log($"[ProcessUsbApk] Name from nameList.bin: {gameKey} -> {displayName}, localVer: {localVer}");
            }
            else if (packageBinDict.TryGetValue(gameKey, out string binVer2))
            {
                localVer        = binVer2;
                isMandatory     = false;
                Debug.LogWarning($"[ProcessUsbApk] Name not found: {gameKey}");
            }
            else
            {
                Debug.LogWarning($"[ProcessUsbApk] Name not found: {gameKey}");
            }

            if (!isMandatory && Version.TryParse(fileVer, out Version checkUsbVer) && Version.TryParse(localVer, out Version checkLocalVer) && checkUsbVer <= checkLocalVer)
            {
                Debug.Log($"[ProcessUsbApk] Skip {gameKey}: local({checkLocalVer}) >= usb({checkUsbVer})");
                continue;
            }

            GameObject spawnPrefab = Instantiate(prefabsContentsUpdateObj, spawnPoint.transform);
            PrefabsContentsUpdate component = spawnPrefab.GetComponent<PrefabsContentsUpdate>();

            if (isUtil)
                component.SetUtility(displayName, fileVer);
            else
                component.SetUsbContent(gameKey, displayName, fileVer);

            spawnPrefab.name = $"Content {listUpdate.Count + 1:D3}";
            spawnPrefab.GetComponent<ScrollRectHandler>().SetScrollRect(scrollRect);
            listUpdate.Add(spawnPrefab);
            Debug.Log($"[ProcessUsbApk] Added: {displayName} v{fileVer}");

            yield return null;
        }

        if (listUpdate.Count > 0)
        {
            isUsbUpdate = true;
            Global.Instance.totalInstallCount = listUpdate.Count;
            Debug.Log($"[ProcessUsbApk] Ready: {listUpdate.Count} items");
        }
        else
        {
            Debug.LogWarning("[ProcessUsbApk] No update items found");
        }
    }

    /// <summary>
    /// Reports whether the first removable, ready drive found by GetUsbRootPath has any file or
    /// folder at its root. An access error is logged and reported as false.
    /// </summary>
    public bool AndroidUsbSearch()
    {
        bool hasFile = false;
        string usbPath = GetUsbRootPath();
        
        Debug.Log($"[AndroidUsbSearch] USB path: {usbPath ?? "null"}");

        if (!string.IsNullOrEmpty(usbPath))
        {
            try
            {
                hasFile = Directory.EnumerateFileSystemEntries(usbPath).Any();
                Debug.Log($"[AndroidUsbSearch] Files found: {hasFile}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"[AndroidUsbSearch] Error: {ex.Message}");
            }
        }

        Debug.Log($"[AndroidUsbSearch] Result: {hasFile}");
        return hasFile;
    }

    /// <summary>
    /// Returns the root of the first drive that DriveInfo.GetDrives lists as removable and ready,
    /// or null when there is none or the scan throws. With several such drives, only the first is
    /// used.
    /// </summary>
    public string GetUsbRootPath()
    {
        try
        {
            Debug.Log($"[GetUsbRootPath] Scanning PC drives...");
            
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                Debug.Log($"[GetUsbRootPath] Drive: {drive.Name} Type={drive.DriveType} Ready={drive.IsReady}");
                
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    Debug.Log($"[GetUsbRootPath] USB drive found: {drive.RootDirectory.FullName}");
                    return drive.RootDirectory.FullName;
                }
            }
            
            Debug.Log($"[GetUsbRootPath] No removable drive found");
        }
        catch (Exception ex)
        {
            Debug.LogError($"[GetUsbRootPath] PC error: {ex.Message}");
        }

        return null;
    }

    /// <summary>
    /// Searches the whole drive for files matching "UpdateFile_*" and stores the highest-versioned
    /// match in updateUSBPath. If matches exist but none has a parsable version, the first entry of
    /// the set-derived list is used, and that order is not defined by HashSet.
    /// </summary>
    public IEnumerator USBSearchUpdaterFilesCoroutine()
    {
        updateFilesList = new List<string>();
        updateFilesSet = new HashSet<string>();

        string path = GetUsbRootPath();
        Debug.Log($"[USBSearch] USB Root Path: {path}");
        Debug.Log($"[USBSearch] Path exists: {!string.IsNullOrEmpty(path) && Directory.Exists(path)}");

        if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
        {
            yield return StartCoroutine(SearchForFilesCoroutine(path, "UpdateFile_*"));
        }
        else
        {
            Debug.LogWarning("[USBSearch] USB path is empty or does not exist");
        }

        updateFilesList = new List<string>(updateFilesSet);
        Debug.Log($"[USBSearch] Found files count: {updateFilesList.Count}");

        foreach (string file in updateFilesList)
        {
            Debug.Log($"[USBSearch] Found file: {file}");
        }

        // Version comes from the second underscore segment. For example, "UpdateFile_2.1.0.zip"
        // gives "UpdateFile_2.1.0" and then 2.1.0. Ascending sort followed by LastOrDefault picks
        // the maximum; among equal versions, the last one in list order wins.
        var chosen = updateFilesList
            .Select(p => new {
                OriginalPath = p,
                Version = ParseVersion(Path.GetFileNameWithoutExtension(p))
            })
            .Where(x => x.Version != null)
            .OrderBy(x => x.Version)
            .LastOrDefault();

        string choice = chosen?.OriginalPath;
        
        if (choice == null && updateFilesList.Count > 0)
        {
            choice = updateFilesList[0];
        }

        if (choice != null)
        {
            updateUSBPath = choice;
            Debug.Log($"[USBSearch] Selected update file: {updateUSBPath}");
        }
        else
        {
            updateUSBPath = null;
            Debug.LogWarning("[USBSearch] No update file found");
        }
    }

    /// <summary>
    /// Recursive, frame-spread file search that adds full paths of matching names to
    /// updateFilesSet. A failure to list a directory's files ends that directory, subfolders
    /// included, while matches already added remain.
    /// </summary>
    private IEnumerator SearchForFilesCoroutine(string directory, string searchPattern)
    {
        if (!Directory.Exists(directory))
            yield break;

        // Turns the wildcard pattern into an anchored regex. For example, "UpdateFile_*" becomes
        // "^UpdateFile_.*$"; with IgnoreCase, "updatefile_3.zip" also matches.
        string regexPattern = "^" + Regex.Escape(searchPattern)
            .Replace("\\*", ".*")
            .Replace("\\?", ".") + "$";

        Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase);

        IEnumerable<string> files;
        try
        {
            files = Directory.EnumerateFiles(directory);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[SearchForFilesCoroutine] 파일 열기 실패: {directory} – {ex.Message}");
            yield break;
        }

        int count = 0;
        foreach (var filePath in files)
        {
            string fileName = Path.GetFileName(filePath);
            if (regex.IsMatch(fileName))
            {
                updateFilesSet.Add(filePath);

                // Yields once every 50 matches in a directory; after each subfolder it yields one
                // more frame.
                if (++count % 50 == 0)
                    yield return null;
            }
        }

        IEnumerable<string> subDirs;
        try
        {
            subDirs = Directory.EnumerateDirectories(directory);
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[SearchForFilesCoroutine] 디렉터리 열기 실패: {directory} – {ex.Message}");
            yield break;
        }

        foreach (var subDir in subDirs)
        {
            yield return StartCoroutine(SearchForFilesCoroutine(subDir, searchPattern));
            yield return null;
        }
    }

    /// <summary>
    /// Returns the version in the second underscore-separated segment, or null when there is no
    /// such segment or it does not parse. For example, "UpdateFile_2.1.0_beta" gives 2.1.0.
    /// </summary>
    private Version ParseVersion(string fileNameWithoutExt)
    {
        var parts = fileNameWithoutExt.Split('_');
        if (parts.Length < 2)
            return null;

        return Version.TryParse(parts[1], out Version v) ? v : null;
    }

    /// <summary>
    /// Lists every entry name of a zip as stored, folder entries included. A missing file or a
    /// non-zip file makes this throw.
    /// </summary>
    public List<string> GetZipEntryNames(string zipPath)
    {
        var list = new List<string>();
        using (FileStream fs = File.OpenRead(zipPath))
        using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(fs))
        {
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zip)
                list.Add(entry.Name);
        }
        return list;
    }

    /// <summary>
    /// Builds rows from the APK entries inside the zip chosen by USBSearchUpdaterFilesCoroutine, so
    /// that search has to run first. A null or missing path ends the routine after logging. Unlike
    /// the folder steps, this one does not consult the name list or the installed package list.
    /// </summary>
    private IEnumerator ProcessUsbUpdate()
    {
        Debug.Log($"[ProcessUsbUpdate] Started: {updateUSBPath}");

        if (!File.Exists(updateUSBPath))
        {
            Debug.LogError($"[ProcessUsbUpdate] File not found: {updateUSBPath}");
            yield break;
        }

        Debug.Log($"[ProcessUsbUpdate] File exists: true");

        List<string> zipEntries = GetZipEntryNames(updateUSBPath);
        Debug.Log($"[ProcessUsbUpdate] ZIP entries count: {zipEntries?.Count ?? 0}");
        
        if (zipEntries != null)
        {
            foreach (var entry in zipEntries)
            {
                Debug.Log($"[ProcessUsbUpdate] ZIP Entry: {entry}");
            }
        }
        
        if (zipEntries == null || zipEntries.Count == 0)
        {
            Debug.LogWarning("[ProcessUsbUpdate] No entries in ZIP");
            yield break;
        }

        // Icons are extracted before any row is built, while the zip path is known to exist.
        ExtractIconsFromUsb(zipEntries);
        yield return null;

        var mergeDict = ContentsManager.Instance.DataManager.MergeContents
            .Where(c => !string.IsNullOrEmpty(c.contentCode))
            .ToDictionary(
                c => c.contentCode.ToLower(), 
                c => new { Name = c.contentName, Ver = c.installedVer ?? c.contentVer ?? "0.0.0", NeedInstall = c.needInstall }
            );

        Debug.Log($"[ProcessUsbUpdate] Local contents count: {mergeDict.Count}");
        Debug.Log("[ProcessUsbUpdate] Local contentCodes:");
        foreach (var kv in mergeDict)
        {
            Debug.Log($"[ProcessUsbUpdate]   - code={kv.Key}, name={kv.Value.Name}, ver={kv.Value.Ver}, needInstall={kv.Value.NeedInstall}");
        }

        foreach (var entry in zipEntries)
        {
            if (entry.EndsWith(".apk", StringComparison.OrdinalIgnoreCase))
            {
                Debug.Log($"[ProcessUsbUpdate] Processing APK: {entry}");
                
                // Entry names may carry folders; GetFileNameWithoutExtension drops them. For
                // example, "apks/abc_1.0.0.apk" gives "abc_1.0.0".
                string fileNameNoExt = Path.GetFileNameWithoutExtension(entry);
                string[] parts = fileNameNoExt.Split('_');
                
                Debug.Log($"[ProcessUsbUpdate] fileNameNoExt={fileNameNoExt}, parts.Length={parts.Length}");
                
                if (parts.Length < 2)
                {
                    Debug.LogWarning($"[ProcessUsbUpdate] Skipping {entry}: parts.Length < 2");
                    continue;
                }

                string gameKey = parts[0].ToLower();
                string usbVersionStr = parts[1];

                Debug.Log($"[ProcessUsbUpdate] gameKey={gameKey}, usbVersion={usbVersionStr}");

                string displayName;
                string localVer = "0.0.0";
                bool isUtil = false;
                bool isMandatory = true;

                if (gameKey.Equals("launcher", StringComparison.OrdinalIgnoreCase))
                {
                    displayName = "Launcher";
                    localVer = Application.version;
                    isUtil = true;
                    isMandatory = false;
                }
                else if (gameKey.Equals("updater", StringComparison.OrdinalIgnoreCase))
                {
                    displayName = "Updater";
                    isUtil = true;
                }
                else if (gameKey.Equals("factoryreset", StringComparison.OrdinalIgnoreCase))
                {
                    displayName = "FactoryReset";
                    isUtil = true;
                }
                else if (mergeDict.TryGetValue(gameKey, out var localInfo))
                {
                    displayName = localInfo.Name;
                    localVer = localInfo.Ver;
                    isMandatory = localInfo.NeedInstall;
                    Debug.Log($"[ProcessUsbUpdate] Matched local content: {gameKey} -> {displayName}, localVer={localVer}, needInstall={isMandatory}");
                }
                else
                {
                    // A code that is unknown to the catalog is shown under its raw code and always
                    // counts as a new install.
                    displayName = gameKey;
                    isMandatory = true;
                    Debug.Log($"[ProcessUsbUpdate] New content (not in MergeContents): {gameKey}");
                }

                // As in the folder paths, only optional items whose drive version is not newer are
                // skipped. A drive version that fails to parse is not skipped here; it is added as
                // is.
                if (!isMandatory && Version.TryParse(usbVersionStr, out Version usbVersion) && Version.TryParse(localVer, out Version localVersion) && usbVersion <= localVersion)
                {
                    Debug.Log($"[ProcessUsbUpdate] Skip {gameKey}: local({localVersion}) >= usb({usbVersion})");
                    continue;
                }

                GameObject spawnPrefab = Instantiate(prefabsContentsUpdateObj, spawnPoint.transform);
                PrefabsContentsUpdate component = spawnPrefab.GetComponent<PrefabsContentsUpdate>();

                if (isUtil)
                {
                    component.SetUtility(displayName, usbVersionStr);
                }
                else
                {
                    component.SetUsbContent(gameKey, displayName, usbVersionStr);
                }

                spawnPrefab.name = $"Content {listUpdate.Count + 1:D3}";
                spawnPrefab.GetComponent<ScrollRectHandler>().SetScrollRect(scrollRect);
                listUpdate.Add(spawnPrefab);

                string mode = isMandatory ? "new install" : $"update from {localVer}";
                Debug.Log($"[ProcessUsbUpdate] Added: {displayName} v{usbVersionStr} ({mode})");
            }
        }

        if (listUpdate.Count > 0)
        {
            isUsbUpdate = true;
            Global.Instance.totalInstallCount = listUpdate.Count;
            Debug.Log($"[ProcessUsbUpdate] USB Update ready: {listUpdate.Count} items");
        }
        else
        {
            Debug.LogWarning("[ProcessUsbUpdate] No items added to update list");
        }
        
        yield return null;
    }

    /// <summary>
    /// Extracts PNG entries under the zip's top-level "icons/" folder into the icon folder,
    /// flattened to their file names and overwriting existing files. Underscores are kept here,
    /// unlike the folder copies. A failing entry is logged and the others continue; a failure to
    /// open the zip stops all extraction.
    /// </summary>
    private void ExtractIconsFromUsb(List<string> zipEntries)
    {
        string iconFolder = PathManager.Instance.folderIcon;
        if (!Directory.Exists(iconFolder))
        {
            Directory.CreateDirectory(iconFolder);
        }

        var iconEntries = zipEntries.Where(e => e.StartsWith("icons/", StringComparison.OrdinalIgnoreCase) 
                                           && e.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).ToList();

        if (iconEntries.Count == 0)
        {
            Debug.Log("[ProcessUsbUpdate] No icon files in ZIP");
            return;
        }

        Debug.Log($"[ProcessUsbUpdate] Found {iconEntries.Count} icon files");

        try
        {
            using (FileStream fs = File.OpenRead(updateUSBPath))
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(fs))
            {
                foreach (var entryName in iconEntries)
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = zip.GetEntry(entryName);
                    if (entry != null)
                    {
                        string fileName = Path.GetFileName(entryName);
                        string extractPath = Path.Combine(iconFolder, fileName);
                        
                        try
                        {
                            using (System.IO.Stream stream = zip.GetInputStream(entry))
                            using (FileStream fileStream = File.Create(extractPath))
                            {
                                stream.CopyTo(fileStream);
                            }
                            Debug.Log($"[ProcessUsbUpdate] Icon extracted: {fileName}");
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning($"[ProcessUsbUpdate] Icon extract failed: {fileName}, {ex.Message}");
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"[ProcessUsbUpdate] Icon extraction error: {ex}");
        }
    }
    
    /// <summary>
    /// Recomputes the select-all box from the visible rows only: checked only if every row is
    /// marked for install, and also checked for an empty list.
    /// </summary>
    public void UpdateAllCheckState()
    {
        bool allInstalled = true;
        
        foreach (GameObject updateObj in listUpdate)
        {
            if (!updateObj.GetComponent<PrefabsContentsUpdate>().isInstall)
            {
                allInstalled = false;
                break;
            }
        }
        
        allCheck = allInstalled;
        allChecked.SetActive(allInstalled);
        notChecked.SetActive(!allInstalled);
    }
    
    /// <summary>
    /// Flips the box and then applies the new state to every visible row, so after one call all
    /// rows share the box's state. Hidden slave rows are not touched.
    /// </summary>
    public void ToggleSelectAll()
    {
        allCheck = !allCheck;
        allChecked.SetActive(allCheck);
        notChecked.SetActive(!allCheck);
        
        foreach (GameObject updateObj in listUpdate)
        {
            updateObj.GetComponent<PrefabsContentsUpdate>().SetInstallState(allCheck);
        }
    }
    
    /// <summary>
    /// Derives the page count from the row count. For example, 23 rows give ceil(2.3) = 3 pages,
    /// and 0 rows give 0, which is handled like a single page. In the single-page case, the panel
    /// is hidden and the page texts and arrows are left as they were.
    /// </summary>
    private void UpdatePagination()
    {
        int totalItems = listUpdate.Count;
        totalPages = Mathf.CeilToInt((float)totalItems / itemsPerPage);
        
        if (totalPages <= 1)
        {
            if (paginationPanel != null)
                paginationPanel.SetActive(false);

            currentPage = 1;
            ShowPageItems();
            return;
        }
        else
        {
            if (paginationPanel != null)
                paginationPanel.SetActive(true);
        }
        
        if (currentPage > totalPages) currentPage = totalPages;
        if (currentPage < 1) currentPage = 1;
        
        UpdatePageNumbersDisplay();
        UpdateArrowButtons();
        ShowPageItems();
    }
    
    private void UpdatePageNumbersDisplay()
    {
        if (currentPageText != null)
        {
            currentPageText.text = currentPage.ToString();
            currentPageText.color = activePageColor;
        }
        
        if (totalPageText != null)
        {
            totalPageText.text = totalPages.ToString();
            totalPageText.color = inactivePageColor;
        }
    }
    
    /// <summary>
    /// Activates only the current page's rows. For example, page 3 of 23 rows gives startIndex 20
    /// and endIndex min(30, 23) = 23, so rows 20 to 22 are shown. Null entries are skipped.
    /// </summary>
    private void ShowPageItems()
    {
        int startIndex = (currentPage - 1) * itemsPerPage;
        int endIndex = Mathf.Min(startIndex + itemsPerPage, listUpdate.Count);
        
        for (int i = 0; i < listUpdate.Count; i++)
        {
            if (listUpdate[i] != null)
            {
                bool shouldShow = (i >= startIndex && i < endIndex);
                listUpdate[i].SetActive(shouldShow);
            }
        }
    }
    
    /// <summary>
    /// Left is usable past page 1, right before the last page.
    /// </summary>
    private void UpdateArrowButtons()
    {
        if (leftArrowBtn != null)
        {
            leftArrowBtn.interactable = (currentPage > 1);
        }
        if (rightArrowBtn != null)
        {
            rightArrowBtn.interactable = (currentPage < totalPages);
        }
    }
    
    /// <summary>
    /// Turning a page moves the focus index to the new page's first row, but arcadeStatus is left
    /// unchanged.
    /// </summary>
    public void OnPrevPageClick()
    {
        if (currentPage > 1)
        {
            currentPage--;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();
            
            index = (currentPage - 1) * itemsPerPage;
            AllFocusOff();
            
            if (index < listUpdate.Count)
            {
                listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
            }
        }
    }
    
    public void OnNextPageClick()
    {
        if (currentPage < totalPages)
        {
            currentPage++;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();
            
            index = (currentPage - 1) * itemsPerPage;
            AllFocusOff();

            if (index < listUpdate.Count)
            {
                listUpdate[index].GetComponent<PrefabsContentsUpdate>().SetFocusOnOff(true);
            }
        }
    }
    
    /// <summary>
    /// Maps a zero-based row index to its one-based page. For example, idx 9 gives page 1 and idx
    /// 10 gives page 2.
    /// </summary>
    private int GetPageForIndex(int idx)
    {
        return (idx / itemsPerPage) + 1;
    }
}
