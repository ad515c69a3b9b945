/*
 * Builds the merged content catalogue by fetching four content lists from the server, or loading
 * bundled resource text when offline, then flagging installed items that no list grants and
 * overlaying everything through the merger. StartOnlineUpdateCheck and RefreshInstalled follow the
 * same path: fetch base, free, buy and all lists in that order, mark needBuy on installed items,
 * and, only if every fetch succeeded, fetch all four again and replace the saved offline code list
 * when both rounds name the same codes. Server responses are handed straight to the DataManager
 * parse methods, and later steps read the resulting shared lists rather than any returned value.
 * Thumbnail sprites are carried across each rebuild by snapshotting them from the old merged list
 * and restoring them onto the new one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ContentsUpdate
{
    /// <summary>
    /// Stateless apart from shared singletons: every method reads and writes ContentsManager,
    /// Global and ConfigManager instances, so two update coroutines running at once would
    /// interleave writes to the same DataManager lists.
    /// </summary>
    public class ContentService
    {
        public static event System.Action OnUpdateCheckCompleted;

        /// <summary>
        /// Endpoint that SendLauncherHeartbeat posts to.
        /// </summary>
        private const string LauncherPingUrl =
            "https://contents.example/callemex/device/3.0_Test/CALLEMEX.Launcher_heartbeat.php";
        /// <summary>
        /// Full startup update pass: waits briefly for a connection, reports a heartbeat, fetches
        /// or loads content lists, runs the purchase check, verifies and saves offline codes, then
        /// publishes a new merged list. Completion is reported through onCompleted only when
        /// eventPass is true.
        /// </summary>
        public System.Collections.IEnumerator StartOnlineUpdateCheck(string pcbSerialKey, System.Action<string> onCompleted, bool eventPass = true)
        {
            // Connection wait budget: at most maxTry checks spaced waitSec apart, so with no
            // connection at all the loop waits about 3 × 1 s = 3 s and then falls through to the
            // offline branch.
            var tryCount = 0;
            var maxTry = 3;
            var waitSec = 1f;

            // Taken before any fetch because the merged list is replaced at the end, and this is
            // the only place the old sprites can still be read.
            var previousThumbCache = SnapshotThumbnails(ContentsManager.Instance.DataManager.MergeContents);

            while (!Global.Instance.isInternet && tryCount < maxTry)
            {
                Debug.Log($"[StartOnlineUpdateCheck] Waiting for network...({tryCount + 1}/{maxTry})");
                yield return new WaitForSeconds(waitSec);
                tryCount++;
            }

            bool baseSuccess = false;
            bool freeSuccess = false;
            bool buySuccess = false;
            bool allSuccess = false;

            if (Global.Instance.isInternet)
            {
                // The empty third argument means the mb_id field is left out of the heartbeat
                // form; the heartbeat's outcome is only logged and does not affect the fetches
                // that follow.
                yield return SendLauncherHeartbeat(
                    pcbSerialKey,
                    Application.version,
                    ""
                );

                // Phase 1a: 첫 번째 서버 요청 (순차)
                yield return GetBaseContents(pcbSerialKey, success => baseSuccess = success);
                yield return GetFreeContents(pcbSerialKey, success => freeSuccess = success);
                yield return GetBuyContents(pcbSerialKey, success => buySuccess = success);
                // Each fetch sets its flag only through its callback, so a flag stays false if
                // that request did not succeed; the verification phase below needs all four true.
                yield return GetAllContents(pcbSerialKey, success => allSuccess = success);

                Debug.Log($"[StartOnlineUpdateCheck] Server results - Base:{baseSuccess}, Free:{freeSuccess}, Buy:{buySuccess}, All:{allSuccess}");
            }
            else
            {
                // Offline only the base and all lists are loaded, from bundled resources; the free
                // and buy lists keep whatever they held before, and the purchase check below is
                // skipped because it also requires a connection.
                var defaultContents = Global.LoadResourceTextfile("baseContents", true);
                ContentsManager.Instance.DataManager.GetDefaultContents(defaultContents);

                var allContents = Global.LoadResourceTextfile("allContents", true);
                ContentsManager.Instance.DataManager.GetAllContents(allContents);
            }

            if (Global.Instance.isInternet && Global.Instance.CheckRegistration != "Success")
            {
                for (var i = ContentsManager.Instance.DataManager.DefaultContents.Count - 1; i >= 0; i--)
                {
                    bool isHave = false;
                    var contentName = ContentsManager.Instance.DataManager.DefaultContents[i]?.contentName ?? string.Empty;
                    if (Global.Instance.defaultGame.IndexOf("'name': '" + contentName + "'", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        isHave = true;
                    }
                }
            }

            // The empty-list fallback lets the purchase loop and the merge run when nothing is
            // installed or the installed data cannot be loaded.
            var installed = ContentsManager.Instance.BinManager.LoadInstalledContents() ?? new List<ContentsDataManager.ContentsInfo>();

            if (Global.Instance.isInternet)
            {
                // Each installed item is looked up in the default, free and buy lists in turn,
                // stopping at the first match; if none matches, AllContents is searched and the
                // item passes only when its entry there is of type free or freeService. Example:
                // an installed code found only in AllContents as free passes; the same code listed
                // there with any other type is flagged needBuy.
                for (var i = 0; i < installed.Count; i++)
                {
                    var isHave = false;

                    for (var j = 0; j < ContentsManager.Instance.DataManager.DefaultContents.Count; j++)
                    {
                        if (installed[i].contentCode == ContentsManager.Instance.DataManager.DefaultContents[j].contentCode)
                        {
                            isHave = true;
                            break;
                        }
                    }

                    if (!isHave)
                    {
                        for (var j = 0; j < ContentsManager.Instance.DataManager.FreeContents.Count; j++)
                        {
                            if (installed[i].contentCode == ContentsManager.Instance.DataManager.FreeContents[j].contentCode)
                            {
                                isHave = true;
                                break;
                            }
                        }
                    }

                    if (!isHave)
                    {
                        for (var j = 0; j < ContentsManager.Instance.DataManager.BuyContents.Count; j++)
                        {
                            if (installed[i].contentCode == ContentsManager.Instance.DataManager.BuyContents[j].contentCode)
                            {
                                isHave = true;
                                break;
                            }
                        }
                    }

                    if (!isHave)
                    {
                        for (var j = 0; j < ContentsManager.Instance.DataManager.AllContents.Count; j++)
                        {
                            var content = ContentsManager.Instance.DataManager.AllContents[j];
                            if (installed[i].contentCode == content.contentCode)
                            {
                                // Finding the code in AllContents ends the search either way, so a
                                // paid-type entry stops the loop without granting the item.
                                if (content.contentType == ContentsDataManager.ContentType.free ||
                                    content.contentType == ContentsDataManager.ContentType.freeService)
                                {
                                    isHave = true;
                                }
                                break;
                            }
                        }
                    }

                    if (!isHave)
                    {
                        // needBuy is only ever set to true here; items that pass keep whatever
                        // value LoadInstalledContents gave them.
                        installed[i].needBuy = true;
                    }
                }
            }

            // Phase 1b: 모든 요청 성공 시 검증용 2차 요청
            if (Global.Instance.isInternet && baseSuccess && freeSuccess && buySuccess && allSuccess)
            {
                // 1차 요청 결과 코드 리스트 저장
                var firstRequestCodes = SnapshotAllowedCodes();

                Debug.Log($"[StartOnlineUpdateCheck] 1st request codes: {firstRequestCodes.Count}");

                // Phase 2: 검증용 2차 요청 (순차)
                bool verifyBase = false;
                bool verifyFree = false;
                bool verifyBuy = false;
                bool verifyAll = false;

                // The second round calls the same four endpoints again, so the DataManager lists
                // now hold second-round data; the first-round codes had to be copied out
                // beforehand to have anything to compare against.
                yield return GetBaseContents(pcbSerialKey, success => verifyBase = success);
                yield return GetFreeContents(pcbSerialKey, success => verifyFree = success);
                yield return GetBuyContents(pcbSerialKey, success => verifyBuy = success);
                yield return GetAllContents(pcbSerialKey, success => verifyAll = success);

                Debug.Log($"[StartOnlineUpdateCheck] 2nd verify results - Base:{verifyBase}, Free:{verifyFree}, Buy:{verifyBuy}, All:{verifyAll}");

                // 2차 요청 성공 시 검증
                if (verifyBase && verifyFree && verifyBuy && verifyAll)
                {
                    // Read after the second round, so it reflects only second-round default, free
                    // and buy lists.
                    var secondRequestCodes = SnapshotAllowedCodes();

                    Debug.Log($"[StartOnlineUpdateCheck] 2nd request codes: {secondRequestCodes.Count}");

                    // 1차와 2차 요청 비교
                    if (VerifyContentCodes(firstRequestCodes, secondRequestCodes))
                    {
                        // OfflineContent 초기화 후 2차 요청 결과만 저장
                        ConfigManager.Instance.ResetOfflineContent();

                        // When the second round names no codes, the offline content stays empty
                        // after the reset, apart from any USB codes added next.
                        if (secondRequestCodes.Count > 0)
                        {
                            ConfigManager.Instance.EnsureOfflineContent(secondRequestCodes);
                        }

                        // USB 제작 패키지 코드가 OfflineContent에 없으면 강제 추가
                        if (Global.Instance.usbInstalledCodes.Count > 0)
                        {
                            // Added after the reset and the server codes so that replacing the
                            // offline list never drops USB-installed packages.
                            ConfigManager.Instance.EnsureOfflineContent(Global.Instance.usbInstalledCodes);
                            Debug.Log($"[StartOnlineUpdateCheck] USB contents re-added to OfflineContent: {Global.Instance.usbInstalledCodes.Count}");
                        }

                        // Saving happens only in this verified branch; a code mismatch or a failed
                        // second round leaves the saved offline content as it was.
                        ConfigManager.Instance.SaveAtsBin();

                        Debug.Log($"[StartOnlineUpdateCheck] Verified - OfflineContent saved: {secondRequestCodes.Count} codes");
                    }
                    else
                    {
                        Debug.LogWarning("[StartOnlineUpdateCheck] Verify Failed - Content codes mismatch, keeping existing OfflineContent");
                    }
                }
                else
                {
                    Debug.LogWarning("[StartOnlineUpdateCheck] Verify Failed - 2nd request failed, keeping existing OfflineContent");
                }
            }
            else if (Global.Instance.isInternet)
            {
                // 서버 요청 실패 - 기존 OfflineContent 유지
                Debug.Log("[StartOnlineUpdateCheck] Server request failed - keeping existing OfflineContent");
            }

            // The merge runs on every path, including offline and failed verification, using
            // whatever lists the DataManager holds at this point, so a failed fetch merges against
            // that list's earlier contents.
            var mergedFinal = ContentsManager.Instance.Merger.MergeOverlay(
                ContentsManager.Instance.DataManager.AllContents,
                ContentsManager.Instance.DataManager.DefaultContents,
                ContentsManager.Instance.DataManager.FreeContents,
                ContentsManager.Instance.DataManager.BuyContents,
                installed,
                removeSlave: false,
                addMissing: true
            );

            // Restored before the list is published so listeners see the previous sprites instead
            // of nulls while new thumbnails are still loading.
            RestoreThumbnails(mergedFinal, previousThumbCache);
            ContentsManager.Instance.DataManager.MergeContents = mergedFinal;
            // Listeners are told about the new list before thumbnail loading starts, the reverse
            // of RefreshInstalled's order.
            ContentsManager.Instance.OnContentsMerged(mergedFinal);

            // With eventPass false the merged list is still stored and announced, but no thumbnail
            // load starts, no load-complete event is raised and onCompleted is never invoked.
            if (eventPass)
            {
                ContentsManager.Instance.ThumbnailLoader.EnsureIconVersion();
                // Started as a separate coroutine and not awaited, so "OK" is reported while
                // thumbnails may still be loading.
                ContentsManager.Instance.StartCoroutine(ContentsManager.Instance.AllContentsThumbnailLoad(mergedFinal));

                ContentEvents.RaiseLoadComplete("OK");
                onCompleted?.Invoke("OK");
            }
        }

        /// <summary>
        /// Rebuilds the merged list after an install change, with a loading indicator shown around
        /// the work; it shares the fetch and verification steps of StartOnlineUpdateCheck but has
        /// no network wait, no heartbeat, and a different purchase rule.
        /// </summary>
        public System.Collections.IEnumerator RefreshInstalled(string pcbSerialKey, System.Action<string> onCompleted)
        {
            // Records whether this run started the indicator, so the finally block stops only an
            // indicator it started itself.
            bool loadingStarted = false;

            try
            {
                Debug.Log("[RefreshInstalled] Start");

                // When the page instance is missing the refresh still runs in full, just with no
                // loading indicator.
                if (CommandPostPage.Instance != null)
                {
                    CommandPostPage.Instance.StartLoading();
                    loadingStarted = true;

                    Debug.Log("[RefreshInstalled] StartLoading complete");
                }
                else
                {
                    Debug.Log("[RefreshInstalled] StartLoading skipped - BootUpdateCheck in progress");
                }

                // Snapshotted before any fetch because MergeContents is replaced further down.
                var previousMerged = ContentsManager.Instance.DataManager.MergeContents;
                var thumbCache = SnapshotThumbnails(previousMerged);

                Debug.Log("[RefreshInstalled] Thumbnail snapshot complete");

                bool baseSuccess = false;
                bool freeSuccess = false;
                bool buySuccess = false;
                bool allSuccess = false;

                // No wait-for-network loop here: the connection state at this moment alone decides
                // between server fetches and bundled resources.
                if (Global.Instance.isInternet)
                {
                    // Step 1: Fetch All Content Types
                    yield return GetBaseContents(pcbSerialKey, success => baseSuccess = success);
                    Debug.Log($"[RefreshInstalled] GetBaseContents complete - success:{baseSuccess}");

                    yield return GetFreeContents(pcbSerialKey, success => freeSuccess = success);
                    Debug.Log($"[RefreshInstalled] GetFreeContents complete - success:{freeSuccess}");

                    yield return GetBuyContents(pcbSerialKey, success => buySuccess = success);
                    Debug.Log($"[RefreshInstalled] GetBuyContents complete - success:{buySuccess}");

                    yield return GetAllContents(pcbSerialKey, success => allSuccess = success);
                    Debug.Log($"[RefreshInstalled] GetAllContents complete - success:{allSuccess}");
                }
                else
                {
                    // As in the startup pass, offline mode loads only the base and all lists; the
                    // free and buy lists are left unchanged.
                    var defaultContents = Global.LoadResourceTextfile("baseContents", true);
                    ContentsManager.Instance.DataManager.GetDefaultContents(defaultContents);

                    var allContents = Global.LoadResourceTextfile("allContents", true);
                    ContentsManager.Instance.DataManager.GetAllContents(allContents);

                    Debug.Log("[RefreshInstalled] Offline contents load complete");
                }

                // Step 2: Load Installed + Purchase Check
                var installed = ContentsManager.Instance.BinManager.LoadInstalledContents();
                // Unlike StartOnlineUpdateCheck, installed is used without an empty-list fallback.
                Debug.Log($"[RefreshInstalled] LoadInstalledContents complete - count: {installed.Count}");

                if (Global.Instance.isInternet && Global.Instance.CheckRegistration != "Success")
                {
                    Debug.Log("[RefreshInstalled] Registration check start");

                    for (var i = ContentsManager.Instance.DataManager.DefaultContents.Count - 1; i >= 0; i--)
                    {
                        bool isHave = false;
                        var contentName = ContentsManager.Instance.DataManager.DefaultContents[i]?.contentName ?? string.Empty;
                        if (Global.Instance.defaultGame.IndexOf("'name': '" + contentName + "'", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            isHave = true;
                        }
                    }

                    Debug.Log("[RefreshInstalled] Registration check complete");
                }

                // Purchase check: only when internet connected
                // USB 설치된 콘텐츠는 서버 목록에 없으므로 purchaseCheck에서 제외
                if (Global.Instance.isInternet)
                {
                    Debug.Log("[RefreshInstalled] Purchase check start");

                    for (var i = 0; i < installed.Count; i++)
                    {
                        var isHave = false;

                        // Skipped items keep whatever needBuy value they were loaded with.
                        if (Global.Instance.usbInstalledCodes.Contains(installed[i].contentCode))
                        {
                            Debug.Log("[RefreshInstalled] USB installed - skip purchaseCheck: " + installed[i].contentCode);
                            continue;
                        }

                        // Only the default, free and buy lists are searched here; there is no
                        // AllContents fallback, so an installed code listed only as free in
                        // AllContents is still flagged needBuy.
                        for (var j = 0; j < ContentsManager.Instance.DataManager.DefaultContents.Count; j++)
                        {
                            if (installed[i].contentCode == ContentsManager.Instance.DataManager.DefaultContents[j].contentCode)
                            {
                                isHave = true;
                                break;
                            }
                        }

                        if (!isHave)
                        {
                            for (var j = 0; j < ContentsManager.Instance.DataManager.FreeContents.Count; j++)
                            {
                                if (installed[i].contentCode == ContentsManager.Instance.DataManager.FreeContents[j].contentCode)
                                {
                                    isHave = true;
                                    break;
                                }
                            }
                        }

                        if (!isHave)
                        {
                            for (var j = 0; j < ContentsManager.Instance.DataManager.BuyContents.Count; j++)
                            {
                                if (installed[i].contentCode == ContentsManager.Instance.DataManager.BuyContents[j].contentCode)
                                {
                                    isHave = true;
                                    break;
                                }
                            }
                        }

                        if (!isHave)
                        {
                            installed[i].needBuy = true;
                        }
                    }

                    Debug.Log("[RefreshInstalled] Purchase check complete");
                }

                // Verification Sequence: Compare content codes if all requests succeeded
                // This ensures server response is consistent before saving to OfflineContent
                if (Global.Instance.isInternet && baseSuccess && freeSuccess && buySuccess && allSuccess)
                {
                    // Store first request content codes
                    var firstRequestCodes = SnapshotAllowedCodes();

                    Debug.Log($"[RefreshInstalled] 1st request codes: {firstRequestCodes.Count}");

                    // Execute second verification requests
                    bool verifyBase = false;
                    bool verifyFree = false;
                    bool verifyBuy = false;
                    bool verifyAll = false;

                    // Same second-round re-fetch as in StartOnlineUpdateCheck; the four lists are
                    // overwritten before the second snapshot is taken.
                    yield return GetBaseContents(pcbSerialKey, success => verifyBase = success);
                    yield return GetFreeContents(pcbSerialKey, success => verifyFree = success);
                    yield return GetBuyContents(pcbSerialKey, success => verifyBuy = success);
                    yield return GetAllContents(pcbSerialKey, success => verifyAll = success);

                    Debug.Log($"[RefreshInstalled] 2nd verify results - Base:{verifyBase}, Free:{verifyFree}, Buy:{verifyBuy}, All:{verifyAll}");

                    // Only proceed if all verification requests succeeded
                    if (verifyBase && verifyFree && verifyBuy && verifyAll)
                    {
                        var secondRequestCodes = SnapshotAllowedCodes();

                        Debug.Log($"[RefreshInstalled] 2nd request codes: {secondRequestCodes.Count}");

                        // Compare first and second request results
                        if (VerifyContentCodes(firstRequestCodes, secondRequestCodes))
                        {
                            // Verification passed: Reset OfflineContent and save new content codes
                            ConfigManager.Instance.ResetOfflineContent();

                            // An empty second snapshot leaves offline content reset to empty,
                            // apart from USB codes.
                            if (secondRequestCodes.Count > 0)
                            {
                                ConfigManager.Instance.EnsureOfflineContent(secondRequestCodes);
                            }

                            // USB 제작 패키지 코드가 OfflineContent에 없으면 강제 추가
                            if (Global.Instance.usbInstalledCodes.Count > 0)
                            {
                                // Runs after the server codes so USB packages survive the reset.
                                ConfigManager.Instance.EnsureOfflineContent(Global.Instance.usbInstalledCodes);
                                Debug.Log($"[RefreshInstalled] USB contents re-added to OfflineContent: {Global.Instance.usbInstalledCodes.Count}");
                            }

                            // Only reached when both rounds agree; every other path keeps the
                            // existing saved offline content.
                            ConfigManager.Instance.SaveAtsBin();

                            Debug.Log($"[RefreshInstalled] Verified - OfflineContent saved: {secondRequestCodes.Count} codes");
                        }
                        else
                        {
                            Debug.LogWarning("[RefreshInstalled] Verify Failed - Content codes mismatch, keeping existing OfflineContent");
                        }
                    }
                    else
                    {
                        Debug.LogWarning("[RefreshInstalled] Verify Failed - 2nd request failed, keeping existing OfflineContent");
                    }
                }
                else if (Global.Instance.isInternet)
                {
                    // Server request failed - keep existing OfflineContent
                    Debug.Log("[RefreshInstalled] Server request failed - keeping existing OfflineContent");
                }

                // Step 3: Merge
                Debug.Log("[RefreshInstalled] MergeOverlay start");

                // Same merge call and flags as the startup pass, so both entry points produce
                // lists built the same way.
                var list = ContentsManager.Instance.Merger.MergeOverlay(
                    ContentsManager.Instance.DataManager.AllContents,
                    ContentsManager.Instance.DataManager.DefaultContents,
                    ContentsManager.Instance.DataManager.FreeContents,
                    ContentsManager.Instance.DataManager.BuyContents,
                    installed,
                    removeSlave: false,
                    addMissing: true
                );

                Debug.Log($"[RefreshInstalled] MergeOverlay complete - count: {list.Count}");

                // Must run before MergeContents is replaced, so nothing reads entries with null
                // sprites that the cache could have filled.
                RestoreThumbnails(list, thumbCache);

                Debug.Log("[RefreshInstalled] RestoreThumbnails complete");

                ContentsManager.Instance.DataManager.MergeContents = list;

                // Runs before the thumbnail load starts.
                ContentsManager.Instance.ThumbnailLoader.EnsureIconVersion();

                Debug.Log("[RefreshInstalled] EnsureIconVersion complete");

                Debug.Log("[RefreshInstalled] AllContentsThumbnailLoad start");

                // Awaited here, so OnContentsMerged and the completion callbacks fire only after
                // thumbnails finish loading.
                yield return ContentsManager.Instance.StartCoroutine(
                    ContentsManager.Instance.AllContentsThumbnailLoad(list)
                );

                Debug.Log("[RefreshInstalled] AllContentsThumbnailLoad complete");

                // MergeContents was assigned list above, so this announces the same list just
                // built and thumbnailed.
                ContentsManager.Instance.OnContentsMerged(ContentsManager.Instance.DataManager.MergeContents);

                Debug.Log("[RefreshInstalled] OnContentsMerged complete");

                // The result string "Refresh" distinguishes this completion from the startup pass,
                // which reports "OK".
                ContentEvents.RaiseLoadComplete("Refresh");
                onCompleted?.Invoke("Refresh");

                Debug.Log("[RefreshInstalled] RaiseLoadComplete complete");
            }
            finally
            {
                // The finally block runs when the iterator finishes or is disposed, and re-checks
                // the page instance because it may have gone away during the yields.
                if (loadingStarted && CommandPostPage.Instance != null)
                {
                    CommandPostPage.Instance.StopLoading();
                }

                Debug.Log("[RefreshInstalled] StopLoading - complete");
            }
        }

        /// <summary>
        /// Posts the selected OS to the utility version endpoint and hands the response, parsed as
        /// a JSON object, to UtilManager; request errors are only logged.
        /// </summary>
        public System.Collections.IEnumerator CheckUtilVersion()
        {
            var url = PathManager.Instance.getUtilVerPhpPath;
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>()
            {
                new MultipartFormDataSection("OS", Global.Instance.selectOS.ToString())
            };

            yield return UnityWebRequestManager.Instance.PostRequest(url, formData, value =>
            {
                UtilManager.Instance.GetDataFromServer(JObject.Parse(value));
            }, error =>
            {
                Debug.Log(error);
            });
        }

        /// <summary>
        /// Refreshes the base list and, only for registered devices, the free and buy lists; no
        /// success flags are collected, and the results reach the DataManager only through the
        /// parse callbacks.
        /// </summary>
        public IEnumerator NoticeVersionCheck(string pcbSerialKey)
        {
            yield return GetBaseContents(pcbSerialKey);

            // Registration is read after the base fetch has finished, so any change that fetch
            // makes to the status applies to this check.
            if (Global.Instance.CheckRegistration == "Success")
            {
                yield return GetFreeContents(pcbSerialKey);
                yield return GetBuyContents(pcbSerialKey);
            }
        }

        /// <summary>
        /// Each Get*Contents helper pairs one endpoint with the DataManager method that parses its
        /// response, then delegates to Post.
        /// </summary>
        IEnumerator GetBaseContents(string serialKey, System.Action<bool> onComplete = null)
        {
            var url = "https://contents.example/callemex/device/CALLEMEX.DefaultCheck.php";
            // The parse method is bound to the DataManager instance that exists when this helper
            // is called, not when the request completes.
            return Post(serialKey, url, ContentsManager.Instance.DataManager.GetDefaultContents, onComplete);
        }

        IEnumerator GetFreeContents(string serialKey, System.Action<bool> onComplete = null)
        {
            var url = "https://contents.example/callemex/device/3.0_Test/CALLEMEX.FreeItemCheck.php";
            return Post(serialKey, url, ContentsManager.Instance.DataManager.GetFreeContents, onComplete);
        }

        IEnumerator GetBuyContents(string serialKey, System.Action<bool> onComplete = null)
        {
            var url = "https://contents.example/callemex/device/CALLEMEX.BuyCheck.php";
            return Post(serialKey, url, ContentsManager.Instance.DataManager.GetBuyContents, onComplete);
        }

        IEnumerator GetAllContents(string serialKey, System.Action<bool> onComplete = null)
        {
            var url = "https://contents.example/callemex/device/CALLEMEX.GetAllContents.php";
            return Post(serialKey, url, ContentsManager.Instance.DataManager.GetAllContents, onComplete);
        }

        /// <summary>
        /// Sends the serial key and selected OS as multipart form fields, passes the response text
        /// to onSuccess, and reports whether the success callback ran through onComplete once the
        /// request coroutine has finished.
        /// </summary>
        IEnumerator Post(string serialKey, string uri, System.Action<string> onSuccess, System.Action<bool> onComplete = null)
        {
            List<IMultipartFormSection> formData = new List<IMultipartFormSection>()
            {
                new MultipartFormDataSection("mb_pcbserial", serialKey),
                new MultipartFormDataSection("mb_os", Global.Instance.selectOS.ToString())
            };

            // Stays false unless the success callback runs before the request coroutine finishes,
            // so onComplete receives false on error.
            bool success = false;

            yield return UnityWebRequestManager.Instance.PostRequest(uri, formData, result =>
            {
                success = true;
                onSuccess?.Invoke(result);
            }, err =>
            {
                success = false;
                Debug.LogWarning("NetworkError: " + err);
            });

            // Invoked after the request is yielded, so callers see the flag only once the request
            // has been awaited and the response already handed to onSuccess.
            onComplete?.Invoke(success);
        }
        /// <summary>
        /// Reports the serial key and launcher version to the heartbeat endpoint; the outcome is
        /// only logged.
        /// </summary>
        public System.Collections.IEnumerator SendLauncherHeartbeat(string pcbSerialKey, string launcherVersion, string mbId = "")
        {
            // Ends without sending anything when either required field is null or empty.
            if (string.IsNullOrEmpty(pcbSerialKey) || string.IsNullOrEmpty(launcherVersion)) yield break;

            var form = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("mb_pcbserial", pcbSerialKey),
                new MultipartFormDataSection("version",      launcherVersion),
            };

            // mb_id is sent only when non-empty; StartOnlineUpdateCheck passes an empty string, so
            // its heartbeats omit the field.
            if (!string.IsNullOrEmpty(mbId))
                form.Add(new MultipartFormDataSection("mb_id", mbId));

            yield return UnityWebRequestManager.Instance.PostRequest(
                LauncherPingUrl,
                form,
                onSuccess: ok => Debug.Log("[Heartbeat] OK: " + ok),
                onError:   err => Debug.LogWarning("[Heartbeat] FAIL: " + err)
            );
        }

        /// <summary>
        /// Maps each content code to its two current sprites so they can be put back after the list
        /// is rebuilt. A null list gives an empty cache.
        /// </summary>
        private static Dictionary<string, (Sprite cp, Sprite ms)> SnapshotThumbnails(
            IEnumerable<ContentsDataManager.ContentsInfo> list)
        {
            // Ordinal comparison, so codes that differ only in case get separate entries; for
            // duplicate codes the last entry in the list wins.
            var cache = new Dictionary<string, (Sprite, Sprite)>(System.StringComparer.Ordinal);
            if (list == null) return cache;

            foreach (var c in list)
            {
                if (c != null && !string.IsNullOrEmpty(c.contentCode))
                    cache[c.contentCode] = (c.cpSprite, c.masterslaveSprite);
            }
            return cache;
        }

        /// <summary>
        /// Copies cached sprites onto entries in the new list that share a content code, filling
        /// only sprites that are still null.
        /// </summary>
        private static void RestoreThumbnails(
            IEnumerable<ContentsDataManager.ContentsInfo> list,
            Dictionary<string, (Sprite cp, Sprite ms)> cache)
        {
            // With a null list or cache nothing is restored and every entry keeps its current
            // sprites.
            if (list == null || cache == null) return;

            foreach (var c in list)
            {
                if (c == null || string.IsNullOrEmpty(c.contentCode)) continue;
                // Entries whose code was not in the old list keep null sprites until the thumbnail
                // load assigns them.
                if (!cache.TryGetValue(c.contentCode, out var prev)) continue;

                // Example: a new entry with cpSprite set and masterslaveSprite null keeps its own
                // cpSprite and takes only the cached masterslave sprite.
                if (c.cpSprite == null) c.cpSprite = prev.cp; // 새로 로드되면 덮어씀
                if (c.masterslaveSprite == null) c.masterslaveSprite = prev.ms;
            }
        }

        // 허용 목록의 contentCode 식별
        private List<string> SnapshotAllowedCodes()
        {
            // Duplicates are kept, so a code present in both the free and buy lists appears twice;
            // the count comparison in VerifyContentCodes depends on this.
            var codes = new List<string>();

            // Default, Free, Buy만 사용
            foreach (var c in ContentsManager.Instance.DataManager.DefaultContents)
                if (!string.IsNullOrEmpty(c?.contentCode)) codes.Add(c.contentCode);

            foreach (var c in ContentsManager.Instance.DataManager.FreeContents)
                if (!string.IsNullOrEmpty(c?.contentCode)) codes.Add(c.contentCode);

            foreach (var c in ContentsManager.Instance.DataManager.BuyContents)
                if (!string.IsNullOrEmpty(c?.contentCode)) codes.Add(c.contentCode);

            return codes;
        }

        // 1차/2차 ContentCode 비교 - 테이블 변경 확인
        private bool VerifyContentCodes(List<string> first, List<string> second)
        {
            // Lists of different length, duplicates included, never verify, which skips building
            // the sets.
            if (first.Count != second.Count)
            {
                return false;
            }

            // Case-insensitive sets, unlike the ordinal thumbnail cache.
            var hashFirst = new HashSet<string>(first, System.StringComparer.OrdinalIgnoreCase);
            var hashSecond = new HashSet<string>(second, System.StringComparer.OrdinalIgnoreCase);
            // Example: ["a","B"] and ["A","b"] verify as equal; ["A","B","B"] and ["A","B","C"]
            // have the same count of 3 but sets {A,B} and {A,B,C} differ, so the result is false.
            return hashFirst.SetEquals(hashSecond);
        }
    }
}
