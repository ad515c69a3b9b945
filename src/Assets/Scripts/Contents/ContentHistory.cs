/*
 * Keeps a run count and an optional display name for each content code in one persistent
 * component, saved as JSON through LibAES256. Inst creates the object on first use. Record raises
 * a count and restarts a two-second countdown that Update runs down, so a burst of records ends in
 * a single Save; pausing, quitting and ResetAll also save. PathSet sets the file path and then
 * loads it, so it must run before saves or loads can use a real file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 컨텐츠 실행 횟수/최근 실행 기록 저장.
/// - 싱글톤 + DontDestroyOnLoad
/// - 2초 디바운스 및 종료/백그라운드 시 저장
/// </summary>
public sealed class ContentHistory : MonoBehaviour
{
    static ContentHistory Instance;

    /// <summary>
    /// Counts are keyed by code with ordinal comparison; names only holds codes that were given a
    /// non-empty display name.
    /// </summary>
    private readonly Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
    private readonly Dictionary<string, string> names = new Dictionary<string, string>(StringComparer.Ordinal);

    /// <summary>
    /// Set only after a file is parsed, so later Load calls do nothing; a missing or unreadable
    /// file leaves it false.
    /// </summary>
    public bool loadComplete = false;

    string path;
    /// <summary>
    /// Seconds left before the pending save; zero or less means nothing is pending.
    /// </summary>
    float saveDebounce;              // 2초 디바운스
    const float SaveInterval = 2f;


    public static ContentHistory Inst
    {
        get
        {
            if (Instance != null) return Instance;
            var go = new GameObject("ContentHistory");
            Instance = go.AddComponent<ContentHistory>();
            DontDestroyOnLoad(go);
            return Instance;
        }
    }

    private void Awake()
    {
        // A second instance destroys itself, so the first one keeps its data.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PathSet()
    {
        path = PathManager.Instance.contentHistoryPath;
        Load();
    }

    private void Update()
    {
        if (saveDebounce > 0f)
        {
            // Unscaled time keeps the countdown running when timeScale is 0. Example: Record at 0s
            // and again at 1.5s gives one save at 3.5s.
            saveDebounce -= Time.unscaledDeltaTime;
            if (saveDebounce <= 0f) Save();
        }
    }
    private void OnApplicationPause(bool pause) { if (pause) Save(); }
    private void OnApplicationQuit() { Save(); }

    // --- API ---------------------------------------------------------

    /// <summary>
    /// code를 실행횟수 +1 (이름 기본값 = code)
    /// </summary>
    public static void Record(string code)
    {
        if (string.IsNullOrEmpty(code)) return;
        var d = Inst.counts;
        // For a new code TryGetValue leaves c at 0, so the first Record stores 1.
        d.TryGetValue(code, out var c);
        d[code] = c + 1;
        Inst.saveDebounce = SaveInterval;
    }

    /// <summary>
    /// code 실행횟수 +1, 표시용 displayName 저장
    /// </summary>
    public static void Record(string code, string displayName)
    {
        if (string.IsNullOrEmpty(code)) return;
        // An empty displayName keeps any name already stored.
        if (!string.IsNullOrEmpty(displayName)) Inst.names[code] = displayName;
        Record(code);
    }

    public static int GetCount(string code)
    {
        return Inst.counts.TryGetValue(code, out var c) ? c : 0;
    }

    public static string GetDisplayName(string code)
    {
        return (Inst.names.TryGetValue(code, out var n) && !string.IsNullOrEmpty(n)) ? n : code;
    }

    /// <summary>
    /// 상위 N개 [이름 - 횟수] 문자열 배열 (정렬: 횟수 desc → 이름 asc)
    /// </summary>
    public static string[] GetTopLines(int topN = 50, bool byCountDesc = true)
    {
        // Example: counts a=3, b=3, c=5 give c, then a and b in ordinal name order. With
        // byCountDesc false the order is by name only.
        var q = byCountDesc
            ? Inst.counts.OrderByDescending(kv => kv.Value).ThenBy(kv => GetDisplayName(kv.Key), StringComparer.Ordinal)
            : Inst.counts.OrderBy(kv => GetDisplayName(kv.Key), StringComparer.Ordinal);

        return q.Take(topN).Select(kv => $"{GetDisplayName(kv.Key)} : {kv.Value}").ToArray();
    }

    public static void ResetAll()
    {
        Inst.counts.Clear();
        Inst.names.Clear();
        Inst.Save();
    }

    // --- 저장/로드 ---------------------------------------------------

    private void Save()
    {
        try
        {
            var wrap = new DictWrap();
            foreach (var kv in counts)
            {
                // n stays null when the code has no name; Load ignores empty names.
                names.TryGetValue(kv.Key, out var n);
                wrap.items.Add(new DictKV { k = kv.Key, v = kv.Value, n = n });
            }

            string json = JsonUtility.ToJson(wrap);

            string dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir)) System.IO.Directory.CreateDirectory(dir);

            LibAES256.Instance.Write(path, json);
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ContentHistory] Save failed: " + e);
        }
    }

    public void Load()
    {
        try
        {
            if(loadComplete) return;
            if (!System.IO.File.Exists(path)) return;
            var wrap = JsonUtility.FromJson<DictWrap>(LibAES256.Instance.Read(path));
            if (wrap == null || wrap.items == null) return;

            // Counts recorded before this load are replaced by the file contents.
            counts.Clear();
            names.Clear();
            foreach (var it in wrap.items)
            {
                if (string.IsNullOrEmpty(it.k)) continue;
                counts[it.k] = it.v;
                if (!string.IsNullOrEmpty(it.n)) names[it.k] = it.n;
            }
            loadComplete = true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ContentHistory] Load failed: " + e);
        }
    }
}


/// <summary>
/// JsonUtility cannot serialize a Dictionary, so the data is stored as a list of key, count and
/// name entries.
/// </summary>
[Serializable]
class DictKV { public string k; public int v; public string n; }

[Serializable]
class DictWrap { public List<DictKV> items = new List<DictKV>(); }
