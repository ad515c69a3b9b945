/*
 * Keeps a cached JSON document whose "jtbc" array lists content packages, each with package, name,
 * ver, book, new and install fields, and stores it at PathManager's packageBinPath through
 * LibAES256. Load reconciles that array with the folders under the games path: each folder holding
 * <code>/<code>.exe is merged in with its file version, entries with no folder are marked
 * uninstalled and then pruned unless bookmarked, and the result is saved. The public edit methods
 * change the array, save it, then post a full snapshot as multipart form data. Most public readers
 * call Load first when the cache is null. The cleanup methods delete game folders and entries
 * whose code is not in checkAppList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class PackageBinManager
{
    /// <summary>
    /// Whole bin document held in memory; null until Load runs, and every Save serializes this
    /// object in full over the file.
    /// </summary>
    JObject packageBinJson;
    /// <summary>
    /// Codes kept by CleanupUninstalledByRealInstall and RemoveExceptCheckList, matched
    /// case-insensitively against folder names and the raw "package" field.
    /// </summary>
    private string[] checkAppList = new string[]
    {
        "game1", "game4", "game5", "game6", "game7", "game14", "game17", "game18",
        "game100", "game103", "game105", "game2000", "game2001", "game3000", "game3001", "game7000",
        "game51012", "game51021",
    };
    
    private string binPath => PathManager.Instance.packageBinPath;
    
    /// <summary>
    /// Static, so the boot snapshot is posted at most once per process. It is set only after a post
    /// was started while Global.Instance.isInternet was true, so a later online Load can still send
    /// it.
    /// </summary>
    private static bool _bootSnapshotSent = false;
    
    /// <summary>
    /// Reads, reconciles and saves in a fixed order: merging must come before pruning, because
    /// pruning relies on the install flags the merge has just set. Any exception is logged and not
    /// rethrown.
    /// </summary>
    public void Load()
    {
        try
        {
            // 1) BIN 파일 읽기 (없거나 파싱 실패 시 새로 생성)
            if (File.Exists(binPath))
            {
                // A file that exists but cannot be read or parsed is replaced by an empty
                // document, which the later steps fill and Save writes over the old file.
                try
                {
                    string decryptString = LibAES256.Instance.Read(binPath);
                    packageBinJson = JObject.Parse(decryptString);
                }
                catch (Exception parseEx)
                {
                    Debug.LogWarning($"package.bin 파싱 실패 → 새로 생성합니다. ({parseEx.Message})");
                    packageBinJson = new JObject();
                }
            }
            else
            {
                packageBinJson = new JObject();
            }

            // 2) 기존 JSON 구조 준비
            if (packageBinJson["NewVersion"] == null) packageBinJson["NewVersion"] = true;
            if (packageBinJson["jtbc"] == null) packageBinJson["jtbc"] = new JArray();

            // Keyed by folder name, case-insensitively, with the display name and the executable's
            // numeric version.
            Dictionary<string, (string name, string ver)> installed = BuildInstalledMap_PC();

            // 3) 파일시스템 기준 머지(ver/name/install만 갱신; book/new는 보존)
            SyncInstalledToJson(installed);

            // 4) 파일시스템 기준 프루닝(없는 항목 제거; book=true는 보존)
            PruneJsonByFilesystem(
                new HashSet<string>(installed.Keys, StringComparer.OrdinalIgnoreCase),
                strict: true
            );

            // 5) 저장
            Save();
            // The snapshot includes uninstalled entries, because onlyInstalled defaults to false.
            if (!_bootSnapshotSent && Global.Instance.isInternet)
            {
                ReportSnapshotToServer();   // 기본: 설치 + 미설치 모두
                _bootSnapshotSent = true;
            }
        }
        catch (Exception ex)
        {
            // If the document was already built before the failure, it stays in memory as it is
            // and is not saved here.
            Debug.LogError($"패키지 BIN 로드/동기화 오류: {ex}");
            // 실패해도 앱 진행에 문제 없도록 최소 JSON을 보장
            if (packageBinJson == null)
            {
                // Minimal document with the same two keys as step 2, so later code that indexes
                // "jtbc" finds an array.
                packageBinJson = new JObject { ["NewVersion"] = true, ["jtbc"] = new JArray() };
                Save();
            }
        }
    }
    
    /// <summary>
    /// Returns an empty map when the games folder does not exist; otherwise one entry per subfolder
    /// that contains its executable.
    /// </summary>
    private Dictionary<string,(string name, string ver)> BuildInstalledMap_PC()
    {
        var installed = new Dictionary<string,(string,string)>(StringComparer.OrdinalIgnoreCase);
        var gamesPath = PathManager.Instance.gamesPath;
        if (!Directory.Exists(gamesPath)) return installed;
        
        // codeMap 구축
        var codeMap = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
        var allContents = ContentsManager.Instance?.DataManager?.AllContents;
        if (allContents != null)
        {
            foreach (var c in allContents)
            {
                // The first content with a given code supplies the name. A null name falls back to
                // the code itself.
                if (!string.IsNullOrEmpty(c.contentCode) && !codeMap.ContainsKey(c.contentCode))
                    codeMap[c.contentCode] = c.contentName ?? c.contentCode;
            }
        }

        foreach (var dir in Directory.GetDirectories(gamesPath))
        {
            try
            {
                string code = Path.GetFileName(dir);

                // The executable is expected in a same-named nested folder, for example
                // games/game1/game1/game1.exe. Folders without it are left out and so end up
                // marked uninstalled.
                string exe = Path.Combine(dir, $@"{code}/{code}.exe");
                if (!File.Exists(exe))
                {
                    Debug.LogWarning($"[PC] 실행 파일 없음: {exe}");
                    continue;
                }

                // A version string that does not start with a digit yields "" here.
                string ver = GetFileVersion(exe);
                string name;
                if (!codeMap.TryGetValue(code, out name)) 
                    name = code; // 이름 없으면 코드로
                installed[code] = (name, ver);
            }
            catch (Exception e) 
            { 
                // An error in one folder, including a null FileVersion reaching the regex, skips
                // only that folder and the scan goes on.
                Debug.LogError($"[PC] 스캔 오류: {e.Message}");
            }
        }
        return installed;
    }

    /// <summary>
    /// Updates the jtbc array in place. Found codes get install=true and their current version.
    /// Indexed entries whose code is absent get install=false. Missing book/new flags default to
    /// false in both cases.
    /// </summary>
    private void SyncInstalledToJson(Dictionary<string,(string name, string ver)> installed)
    {
        var jtbcArray = packageBinJson["jtbc"] as JArray;
        if (jtbcArray == null) 
        { 
            jtbcArray = new JArray(); 
            packageBinJson["jtbc"] = jtbcArray; 
        }

        // 현재 JSON 인덱스: package → item
        var pkgIndex = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        // Only the first object per package, compared case-insensitively, is indexed. Entries with
        // an empty package and later duplicates are left untouched by both loops below.
        foreach (var tok in jtbcArray.OfType<JObject>())
        {
            var pkg = tok.Value<string>("package") ?? "";
            if (!string.IsNullOrEmpty(pkg) && !pkgIndex.ContainsKey(pkg))
                pkgIndex[pkg] = tok;
        }

        var installedCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // 설치된 것 → ver/name/install 갱신 + 없으면 추가
        foreach (var kv in installed)
        {
            string code = kv.Key;
            string name = kv.Value.name ?? "";
            string ver  = kv.Value.ver  ?? "";

            if (pkgIndex.TryGetValue(code, out var item))
            {
                // The version is always overwritten. The name is filled only when empty, so names
                // set elsewhere survive a rescan.
                item["ver"]     = ver;
                item["install"] = true;
                if (string.IsNullOrEmpty(item.Value<string>("name")))
                    item["name"] = string.IsNullOrEmpty(name) ? code : name;
                if (item["book"] == null) item["book"] = false;
                if (item["new"]  == null) item["new"]  = false;
            }
            else
            {
                // A folder with no matching entry becomes a new entry at the end of the array,
                // unbookmarked and not new.
                var newItem = new JObject
                {
                    ["package"] = code,
                    ["name"]    = string.IsNullOrEmpty(name) ? code : name,
                    ["ver"]     = ver,
                    ["book"]    = false,
                    ["new"]     = false,
                    ["install"] = true
                };
                jtbcArray.Add(newItem);
                pkgIndex[code] = newItem;
            }

            installedCodes.Add(code);
        }

        // 파일시스템에 없는 항목 → install=false (book은 건드리지 않음)
        foreach (var kv in pkgIndex)
        {
            // Entries are only flagged here, not removed. Removal is left to
            // PruneJsonByFilesystem.
            if (!installedCodes.Contains(kv.Key))
            {
                var item = kv.Value;
                item["install"] = false;
                if (item["book"] == null) item["book"] = false;
                if (item["new"]  == null) item["new"]  = false;
            }
        }
    }

    /// <summary>
    /// Returns false only when NewVersion was missing; in that case it adds the key and saves
    /// first. Otherwise returns true.
    /// </summary>
    public bool EnsureBinVersionAndCreateIfMissing()
    {
        if (packageBinJson == null) Load();   // 캐시가 없으면 읽어온다
        if (!packageBinJson.ContainsKey("NewVersion")) 
        {
            packageBinJson["NewVersion"] = true;
            Save();
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// Returns the live array from the cache, so edits to it change the cached document but reach
    /// the file only on the next Save.
    /// </summary>
    public JArray GetEntries()
    {
        if (packageBinJson == null) Load();
        return packageBinJson?["jtbc"] as JArray;
    }

    /// <summary>
    /// Loads the cache if needed, but then reads the entries from the file on disk again. With no
    /// file it returns an empty list.
    /// </summary>
    public List<ContentsDataManager.ContentsInfo> LoadInstalledContents()
    {
        if (packageBinJson == null) Load();

        List<ContentsDataManager.ContentsInfo> installedContents = new List<ContentsDataManager.ContentsInfo>();

        if (!File.Exists(binPath))
            return installedContents;

        string decryptString = LibAES256.Instance.Read(binPath);
        JObject bin_file = JObject.Parse(decryptString);

        // A file without NewVersion is treated as the old format: the cached document is converted
        // and then read in its place.
        if (!bin_file.ContainsKey("NewVersion"))
        {
            bin_file["NewVersion"] = true;
            PackageBinOldVerCheck(true, packageBinJson);
            bin_file = packageBinJson;
        }

        foreach (JObject item in (JArray)bin_file["jtbc"])
        {
            if (item["install"]?.ToObject<bool>() ?? false)
            {
                var package = item["package"].ToString();
                // Derives the code by removing ".exe" and the fixed package prefix, then taking
                // the last path segment, e.g. "games/game5.exe" gives "game5".
                var pkgName = Path.GetFileName(package.Replace(".exe", "").Replace("com.fentador.", ""));

                // Only entries with install=true reach this point, so needInstall is always false
                // here. "book" must be present, because its text goes through bool.Parse.
                ContentsDataManager.ContentsInfo tempInfo = new ContentsDataManager.ContentsInfo 
                {
                    contentCode = pkgName,
                    contentVer = item["ver"]?.ToString(),
                    contentName = item["name"]?.ToString(),
                    bookMark = bool.Parse(item["book"].ToString()),
                    newContents = false,
                    needInstall = !bool.Parse(item["install"].ToString()),
                    needBuy = false,
                };

                // History is loaded lazily before the play count is read below.
                if (!ContentHistory.Inst.loadComplete)
                    ContentHistory.Inst.Load();

                // USB 설치 플래그 복원
                bool usbInstalled = item["usbInstalled"]?.ToObject<bool>() ?? false;
                if (usbInstalled)
                {
                    // Both the bare code and its prefixed form are recorded, so lookups by either
                    // spelling match.
                    Global.Instance.usbInstalledCodes.Add(tempInfo.contentCode);
                    Global.Instance.usbInstalledCodes.Add("com.fentador." + tempInfo.contentCode);
                    Debug.Log($"[LoadInstalled] USB installed restored: {tempInfo.contentCode}");
                }

                tempInfo.playCount = ContentHistory.GetCount(tempInfo.contentCode);

                installedContents.Add(tempInfo);
            }
        }

        return installedContents;
    }

    /// <summary>
    /// Writes the document compactly through LibAES256. Errors, including a null document, are only
    /// logged, so callers go on with an in-memory state that may differ from disk.
    /// </summary>
    public void Save()
    {
        try
        {
            string jsonString = packageBinJson.ToString(Formatting.None);
            LibAES256.Instance.Write(binPath, jsonString);
        }
        catch (Exception ex)
        {
            Debug.LogError($"패키지 BIN 저장 오류: {ex}");
        }
    }

    public void ModifiedOfflineBinInfo(ContentsDataManager.ContentsInfo info, bool reportFullNow = true)
    {
        // packageBinJson이 null(예: Load 전)이면 바로 살려주고 시작
        if (packageBinJson == null) Load();

        // A missing or non-array jtbc value is replaced by a fresh array before any lookup.
        var jtbcArray = packageBinJson["jtbc"] as JArray;
        if (jtbcArray == null)
        {
            jtbcArray = new JArray();
            packageBinJson["jtbc"] = jtbcArray;
        }

        var newInfo = new JObject
        {
            ["package"] = info.contentCode,
            ["ver"] = info.contentVer,
            ["name"] = info.contentName,
            ["book"] = info.bookMark,
            ["new"] = info.newContents,
            ["install"] = false
        };

        // Matches by exact, case-sensitive name, not by package. Only the first match is updated.
        var matched = jtbcArray.FirstOrDefault(t => t["name"]?.ToString() == info.contentName) as JObject;
        if (matched != null)
        {
            // The stored install flag is kept. The new object's install=false applies only when a
            // brand-new entry is appended.
            bool installed = matched["install"]?.ToObject<bool>() ?? false;
            matched["package"] = newInfo["package"];
            matched["ver"] = newInfo["ver"];
            matched["book"] = newInfo["book"];
            matched["new"] = newInfo["new"];
            matched["install"] = installed;
        }
        else
        {
            jtbcArray.Add(newInfo);
        }

        Save();

        // 편집만 해도 보고 → 다음 부팅에 사라짐 방지
        if (reportFullNow)
        {
            // Reports every entry, installed or not, right after the edit.
            ReportFullStateFromPackageBin(onlyInstalled: false);
        }
    }

    // JSON에서 바로 스냅샷을 만들어 서버로 보냅니다.
    private void ReportFullStateFromPackageBin(bool onlyInstalled)
    {
        var payload = new JObject { ["item"] = new JArray() };
        var arr = packageBinJson?["jtbc"] as JArray;
        if (arr != null)
        {
            // Children<JObject> skips any non-object element of the array.
            foreach (var token in ((JToken)arr).Children<JObject>())
            {
                bool install = token["install"]?.ToObject<bool>() ?? false;
                if (onlyInstalled && !install) continue;

                string name = token["name"]?.ToString() ?? "";
                string ver = token["ver"]?.ToString() ?? "0.0.0.0";
                bool factoryReset = token["factoryReset"]?.ToObject<bool>() ?? false;
                string installedAt = token["installedAt"]?.ToString() ?? "";
                ((JArray)payload["item"]).Add(BuildItemRow(name, ver, install, factoryReset, installedAt));
            }
        }
        PostPayloadToServer(payload);
    }

    /// <summary>
    /// Finds the first entry with the exact same name and replaces it as a whole object at the same
    /// index; otherwise it appends. Fields not rebuilt here, such as factoryReset, are dropped on
    /// replacement.
    /// </summary>
    public void UpsertEntry(ContentsDataManager.ContentsInfo info, bool usbInstalled = false)
    {
        var arr = GetEntries();
        if (arr == null) return;

        // 기존 항목 찾기: name으로 빠르게
        var nameKey = info.contentName;
        JObject existing = null;
        foreach (var t in arr)
        {
            if (t["name"]?.ToString() == nameKey)
            {
                existing = (JObject)t;
                break;
            }
        }

        // installedAt is stamped with the current local time on every call, even when only flags
        // change.
        var newObj = new JObject
        {
            ["package"] = info.contentCode ?? "",      // 새 패키지 코드(업데이트면 갱신됨)
            ["ver"] = info.contentVer,
            ["name"] = info.contentName,
            ["book"] = info.bookMark,
            ["new"] = info.newContents,
            ["install"] = !info.needInstall,           // 설치 상태 반영
            ["installedAt"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
        };
        // The key is written only when true, so a replacement without the flag removes any earlier
        // usbInstalled mark.
        if (usbInstalled) newObj["usbInstalled"] = true;

        if (existing != null)
        {
            // 앞 번호/위치 유지한 채 내용 교체
            var idx = arr.IndexOf(existing);
            arr[idx] = newObj;
        }
        else
        {
            arr.Add(newObj); // 신규면 맨 뒤에 추가
        }

        Save();

        // 즉시 보고 → 다음 부팅에 사라지지 않음
        ReportFullStateFromPackageBin(onlyInstalled: false);
    }
    
    /// <summary>
    /// Removes only the first entry with the exact name. When nothing matches, nothing is saved or
    /// reported.
    /// </summary>
    public void RemoveEntry(string contentName)
    {
        var arr = GetEntries();
        if (arr == null) return;

        JToken target = null;
        foreach (var t in arr)
        {
            if (t["name"]?.ToString() == contentName) { target = t; break; }
        }

        if (target != null)
        {
            arr.Remove(target);
            Save();
            // 즉시 전체 보고(설치/미설치 포함)
            ReportFullStateFromPackageBin(onlyInstalled: false);
        }
    }

    /// <summary>
    /// The parameter hides the field of the same name; callers pass the cached document. The
    /// freeContents resource is parsed as an object whose property values are compared with content
    /// names.
    /// </summary>
    private void PackageBinOldVerCheck(bool isOld, JObject packageBinJson)
    {
        string txt = Global.LoadResourceTextfile("freeContents", true);
        JObject freeContentsJson = JObject.Parse(txt);
        JArray packageJtbcArray = packageBinJson["jtbc"] as JArray;
        JProperty[] propertys = freeContentsJson.Properties().ToArray();

        if (isOld)
        {
            packageBinJson["NewVersion"] = true;
            // For each entry, the first entry sharing its name gets the stripped code as package,
            // its version and book flag, and install=true. An entry with a unique name therefore
            // rewrites itself.
            for (int i = 0; i < packageJtbcArray.Count; i++)
            {
                var info = new ContentsDataManager.ContentsInfo();
                var checkItem = packageJtbcArray[i];
                var packageName = checkItem["package"].ToString();
                info.contentCode = Path.GetFileName(packageName.Replace(".exe", "").Replace("com.fentador.", ""));
                info.contentVer = checkItem["ver"].ToString();
                info.contentName = checkItem["name"].ToString();
                info.bookMark = bool.Parse(checkItem["book"].ToString());
                info.newContents = false;
                info.needInstall = false;
                info.needBuy = false;
                for (int j = 0; j < freeContentsJson.Count; j++)
                {
                    if (info.contentName == propertys[j].Value.ToString())
                    {
                        info.freeContents = true;
                        break;
                    }
                }
                

                for (int j = 0; j < packageJtbcArray.Count; j++)
                {
                    var packageItem = (JObject)packageJtbcArray[j];

                    // With duplicate names, entry i updates the earliest entry of that name, which
                    // can be an earlier one rather than itself.
                    if (packageItem["name"].ToString() == info.contentName)
                    {
                        packageItem["package"] = Path.GetFileName(packageName.Replace(".exe", "").Replace("com.fentador.", ""));
                        packageItem["ver"] = checkItem["ver"].ToString();
                        packageItem["book"] = bool.Parse(checkItem["book"].ToString());
                        packageItem["install"] = true;
                        break; // 중복 name은 첫 항목만 갱신
                    }
                }

                // Writes the whole document once per entry, directly to the bin path rather than
                // through Save, so a write error is not caught here.
                LibAES256.Instance.Write(PathManager.Instance.packageBinPath, packageBinJson.ToString(Formatting.None));
            }
        }
        else
        {
            for (int i = 0; i < packageJtbcArray.Count; i++)
            {
                var info = new ContentsDataManager.ContentsInfo();
                var checkItem = packageJtbcArray[i];
                var packageName = checkItem["package"].ToString();
                info.contentCode = Path.GetFileName(packageName.Replace(".exe", "").Replace("com.fentador.", ""));
                info.contentVer = checkItem["ver"].ToString();
                info.contentName = checkItem["name"].ToString();
                info.bookMark = bool.Parse(checkItem["book"].ToString());
                info.newContents = false;
                info.needInstall = !bool.Parse(checkItem["install"].ToString());
                
                for (int j = 0; j < freeContentsJson.Count; j++)
                {
                    if (info.contentName == propertys[j].Value.ToString())
                    {
                        info.freeContents = true;
                        break;
                    }
                }
            }
        }
    }

    string GetFileVersion(string path)
    {
        string ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
        ver = System.Text.RegularExpressions.Regex.Match(ver, @"^\d+(\.\d+)*").Value;

        return ver;
    }

    /// <summary>
    /// 허용 목록(checkAppList)에 없는 게임 폴더를 삭제하고, jtbc에서도 해당 항목을 제거한 뒤 저장
    /// </summary>
    public void CleanupUninstalledByRealInstall()
    {
        // 1) 허용 목록 수집
        var installed = new HashSet<string>(
        checkAppList,
        StringComparer.OrdinalIgnoreCase);

        var gamesPath = PathManager.Instance.gamesPath;
        
        // Each folder whose name is not in checkAppList is deleted recursively. A failed delete is
        // logged and the loop continues.
        if (Directory.Exists(gamesPath))
        {
            foreach (var dir in Directory.GetDirectories(gamesPath))
            {
                var folderName = Path.GetFileName(dir);
                if (!installed.Contains(folderName))
                {
                    try
                    {
                        Directory.Delete(dir, true);
                        LogManager.WriteLog($"[PC 삭제됨] {folderName} 폴더 제거 완료");
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"[PC 삭제 오류] {folderName}: {e.Message}");
                    }
                }
            }
        }

        // Then the JSON entries are cleaned the same way, which also saves the file.
        RemoveExceptCheckList();
    }
    
    /// <summary>
    /// Compares the raw package string, so an entry like "game1.exe" is removed even though "game1"
    /// is listed. Entries with an empty package are kept.
    /// </summary>
    public void RemoveExceptCheckList()
    {
        // JSON 상에서 jtbc 배열 가져오기
        if (packageBinJson == null)
            Load();

        var packageBinJsonArr = packageBinJson["jtbc"] as JArray;
        
        if (packageBinJsonArr == null)
            return;
        
        // 유지할 대상(패키지/폴더명) 집합
        var installed = new HashSet<string>(
            checkAppList,
            StringComparer.OrdinalIgnoreCase);

        var removalList = new List<JToken>();

        foreach (var item in packageBinJsonArr)
        {
            var packageName = item["package"]?.ToString();
            if (string.IsNullOrEmpty(packageName))
                continue;

            if (!installed.Contains(packageName))
            {
                removalList.Add(item);
                LogManager.WriteLog($"[PackageBin] JSON 제거: {packageName}");
            }
        }

        // Removal happens after the scan because changing a JArray while enumerating it throws.
        foreach (var item in removalList)
        {
            packageBinJsonArr.Remove(item);
        }

        // 최종적으로 BIN 파일에 덮어쓰기
        Save();
    }
    
    /// <param name="installedPkgs">파일시스템에 실제 존재하는 패키지 목록</param>
    /// <param name="strict">true 면 폴더는 있지만 install=false인 항목도 제거, false 면 폴더가 없는 항목만 제거</param>
    private void PruneJsonByFilesystem(HashSet<string> installedPkgs, bool strict)
    {
        // Edits only the cached array; Load saves it afterwards.
        var jtbcArray = packageBinJson["jtbc"] as JArray;
        if (jtbcArray == null) return;

        var removeList = new List<JToken>();

        foreach (var tok in jtbcArray.OfType<JObject>())
        {
            string pkg = tok.Value<string>("package") ?? "";
            // Missing book or install values count as false.
            bool book = tok.Value<bool?>("book") ?? false;
            bool install = tok.Value<bool?>("install") ?? false;
            
            // 핵심: 예약목록(북마크)은 믿고 보호한다
            if (book) continue;

            // Package names are checked case-insensitively against the set Load builds.
            if (!installedPkgs.Contains(pkg))
            {
                removeList.Add(tok);                 // 폴더 없음 → 제거
            }
            else if (strict && !install)
            {
                removeList.Add(tok);                 // 폴더는 있는데 install=false → 제거
            }
        }

        if (removeList.Count > 0)
            foreach (var tok in removeList) jtbcArray.Remove(tok);
    }
    
    //────────────── PackageBin Snapshot ─────────────────────────────────────────────

    /// <summary>{"name","ver","install","factoryReset","installedAt"} 한 줄 생성</summary>
    private JObject BuildItemRow(string name, string ver, bool install, bool factoryReset = false, string installedAt = null)
        => new JObject
        {
            ["ver"]     = ver ?? "",
            ["name"]    = name ?? "",
            ["install"] = install,
            ["factoryReset"] = factoryReset,
            ["installedAt"] = installedAt ?? ""
        };

    /// <summary>현재 BIN(payload=JSON)에서 보고용 payload 생성</summary>
    private JObject BuildSnapshotPayload(bool onlyInstalled)
    {
        // payload 형식: { "item": [ {...}, ... ] }
        var payload = new JObject();
        // The result is always an object with an "item" array, empty when there is no jtbc array.
        var items   = new JArray();
        payload["item"] = items;

        var arr = packageBinJson?["jtbc"] as JArray;
        if (arr == null) return payload;

        // Every element must be a JObject here, because the foreach casts each token.
        foreach (JObject obj in arr)
        {
            bool install = obj["install"]?.ToObject<bool>() ?? false;
            if (onlyInstalled && !install) continue;

            string name = obj["name"]?.ToString() ?? "";
            string ver  = obj["ver"]?.ToString()  ?? "";

            string installedAt = obj["installedAt"]?.ToString() ?? "";
            // factoryReset is always sent as false here, and a missing version becomes "".
            items.Add(BuildItemRow(name, ver, install, false, installedAt));
        }

        return payload;
    }

    /// <summary>단일 콘텐츠 변경만 보고(설치/복구/삭제)</summary>
    private void ReportSingleChange(string name, string ver, bool install, bool factoryReset = false)
    {
        // Same payload shape as the full snapshot, but with one row and no installedAt value.
        var payload = new JObject
        {
            ["item"] = new JArray
            {
                BuildItemRow(name, ver, install, factoryReset)
            }
        };
        PostPayloadToServer(payload);
    }

    /// <summary>스냅샷 전체 보고(부팅 시 등)</summary>
    public void ReportSnapshotToServer(bool onlyInstalled=false)
    {
        // Builds the snapshot from the cache as it stands, without calling Load first.
        var payload = BuildSnapshotPayload(onlyInstalled);
        PostPayloadToServer(payload);
    }
    
    const string INSTALL_REPORT_URL = "https://install-report.example/callemex/device/CALLEMEX.InstallCheck.php";

    /// <summary>
    /// Sends two form fields: the device serial number from ConfigManager and the compact JSON
    /// payload. The request runs as a coroutine on ContentsManager.Instance after this returns.
    /// Success is ignored, and failures, including synchronous ones, are only logged.
    /// </summary>
    private void PostPayloadToServer(JObject mb_item)
    {
        try
        {
            var sections = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("mb_pcbserial",
                    ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber)),

                new MultipartFormDataSection("mb_item", mb_item.ToString(Formatting.None))
            };

            ContentsManager.Instance.StartCoroutine(
                UnityWebRequestManager.Instance.PostRequest(INSTALL_REPORT_URL, sections,
                    onSuccess: _ =>
                    {
                    },
                    onError: err =>
                    {
                        Debug.LogWarning("[InstallReport] " + err);
                    })
            );
        }
        catch (Exception e)
        {
            Debug.LogWarning("[InstallReport Exception] " + e.Message);
        }
    }

    /// <summary>서버로 보낼 최종 JSON 문자열 생성</summary>
    public string BuildServerFormatJson(bool onlyInstalled=false, bool pretty=true)
    {
        // pretty selects indented or compact output of the same payload.
        var payload = BuildSnapshotPayload(onlyInstalled);
        return pretty ? payload.ToString(Formatting.Indented) : payload.ToString(Formatting.None);
    }

    /// <summary>서버 포맷 파일로 저장(필요 시 AES로 감싸서 저장)</summary>
    public void SaveServerFormatToFile(bool onlyInstalled=false, string outPath=null, bool pretty=true, bool encrypt=false)
    {
        if (packageBinJson == null) Load();

        if (string.IsNullOrEmpty(outPath))
        {
            // When no path is given, the snapshot goes beside the bin file as
            // package_snapshot.json.
            var dir = Path.GetDirectoryName(binPath) ?? ".";
            outPath = Path.Combine(dir, "package_snapshot.json");
        }

        var jsonText = BuildServerFormatJson(onlyInstalled, pretty);
        try
        {
            // encrypt chooses LibAES256 over plain text. Either way, errors are logged and not
            // thrown.
            if (encrypt)
                LibAES256.Instance.Write(outPath, jsonText);
            else
                File.WriteAllText(outPath, jsonText);

            Debug.Log($"[PackageBin] 서버 포맷 스냅샷 저장: {outPath}");
        }
        catch (Exception ex)
        {
            Debug.LogError($"[PackageBin] 스냅샷 저장 실패: {ex.Message}");
        }
    }

    /// <summary>
    /// Returns the live cached object, which is null if Load has not run yet.
    /// </summary>
    public JObject ReturnPackageBin()
    {
        return packageBinJson;
    }
}
