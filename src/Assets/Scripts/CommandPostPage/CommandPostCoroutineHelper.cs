/*
 * Loads and shows the detail view for one content entry, as one persistent coroutine host.
 * LoadContentDetail re-resolves the entry against the merged content list and sets the current
 * master/slave pair. It then posts the content name and language to the item endpoint, retrying on
 * empty replies, and parses price, lead image and YouTube id from the JSON. It waits for the lead
 * image and the icon, keeps the loading screen up for at least 1.5 seconds, then sets the action
 * button. The item texture and icon sprite are owned through the _last fields and released on
 * replacement or on destroy.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Json;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

public class CommandPostCoroutineHelper : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; later copies destroy themselves, so callers always reach the
    /// surviving instance.
    /// </summary>
    public static CommandPostCoroutineHelper Instance { get; private set; }

    [SerializeField] private ContentsDetails contentDetail;
    [SerializeField] private CommandPostPage commandpostPage;
    [SerializeField] private TabController tabController;

    /// <summary>
    /// True from the start of LoadContentDetailWithFlag until the whole detail coroutine, including
    /// every nested wait, has finished.
    /// </summary>
    public bool IsLoading { get; private set; } = false;

    /// <summary>
    /// Owned objects: each is destroyed when replaced and in OnDestroy, so only one of each stays
    /// alive.
    /// </summary>
    private Sprite _lastIconSprite;
    private Texture2D _lastItemTexture;
    private const int MaxIconSize = 256;
    private const int MaxItemSize = 1024;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps the first instance alive across scene loads; any later copy is destroyed in
            // the else branch.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LoadContentDetail(ContentsDataManager.ContentsInfo info, bool isUpdate = false)
    {
        StartCoroutine(LoadContentDetailWithFlag(info, isUpdate));
    }

    private IEnumerator LoadContentDetailWithFlag(ContentsDataManager.ContentsInfo info, bool isUpdate)
    {
        IsLoading = true;
        yield return StartCoroutine(LoadContentDetailCoroutine(info, isUpdate));
        IsLoading = false;
    }

    private IEnumerator LoadContentDetailCoroutine(ContentsDataManager.ContentsInfo info, bool isUpdate)
    {
        // Started without waiting, so the coupon fetch runs alongside the rest of this coroutine.
        StartCoroutine(StartUpManager.Instance.productService.StartGetCoupon());

        Debug.Log("LoadContentDetailCoroutine StartGetCoupon");

        float startTime = Time.time;

        contentDetail.isMasterSlavePage = info.isMaster;

        // Waited on so that MergeContents holds refreshed data before the entry is matched against
        // it below.
        yield return StartCoroutine(StartUpManager.Instance.RunOnlineUpdateCheck(SerialManager.Instance.serialKey));

        Debug.Log("LoadContentDetailCoroutine RunOnlineUpdateCheck");

        var merged = ContentsManager.Instance.DataManager.MergeContents;

        // Finds the refreshed copy of an entry in the merged list by code, then exact name, then
        // name with role suffixes stripped, all ignoring case; returns null when nothing matches.
        ContentsDataManager.ContentsInfo MatchCurrent(ContentsDataManager.ContentsInfo cur)
        {
            if (cur == null) return null;

            // 1) code 우선
            if (!string.IsNullOrEmpty(cur.contentCode))
            {
                var byCode = merged.FirstOrDefault(x =>
                    x != null && string.Equals(x.contentCode, cur.contentCode, StringComparison.OrdinalIgnoreCase));
                if (byCode != null) return byCode;
            }

            // 2) name 일치
            if (!string.IsNullOrEmpty(cur.contentName))
            {
                var byName = merged.FirstOrDefault(x =>
                    x != null && string.Equals(x.contentName, cur.contentName, StringComparison.OrdinalIgnoreCase));
                if (byName != null) return byName;
            }

            // 3) 정규화 후 일치
            string normName = StripRoleSuffix(cur.contentName);
            if (!string.IsNullOrEmpty(normName))
            {
                var byNorm = merged.FirstOrDefault(x =>
                    x != null && string.Equals(StripRoleSuffix(x.contentName), normName, StringComparison.OrdinalIgnoreCase));
                if (byNorm != null) return byNorm;
            }

            return null;
        }

        var latest = MatchCurrent(info);

        // A different object was found: its missing visuals are filled from the caller's entry and
        // the caller's bookmark wins, then the refreshed object is used from here on.
        if (latest != null && !ReferenceEquals(latest, info))
        {
            if (latest.texture == null && info.texture != null) latest.texture = info.texture;
            if (latest.cpSprite == null && info.cpSprite != null) latest.cpSprite = info.cpSprite;
            if (latest.masterslaveSprite == null && info.masterslaveSprite != null) latest.masterslaveSprite = info.masterslaveSprite;

            latest.bookMark = info.bookMark;

            info = latest;
        }
        else if (latest != null)
        {
            CopyToCurrent(info, latest, preserveVisuals: true);
        }

        // -------- MASTER/SLAVE 페어/현재 설정 --------
        if (contentDetail.isMasterSlavePage && info.isMaster)
        {
            ContentsManager.Instance.currentMaster = info;

            var pair = FindCounterpartForInfo(info);
            if (pair != null)
            {
                // Lets the slave reuse the master's sprite when it has none.
                if (pair.masterslaveSprite == null && info.masterslaveSprite != null)
                    pair.masterslaveSprite = info.masterslaveSprite;

                ContentsManager.Instance.currentSlave = pair;
            }
            else
            {
                ContentsManager.Instance.currentSlave = null;
            }
        }
        else
        {
            ContentsManager.Instance.currentMaster = null;
            ContentsManager.Instance.currentSlave = null;
        }

        contentDetail.SendContentInfo(info);

        string contentName = StripRoleSuffix(info.contentName);
        Debug.Log($"LoadContentDetailCoroutine contentName = {contentName}");
        Debug.Log($"LoadContentDetailCoroutine SelectLanguage = {ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage)}");

        // Only "ko" is sent as is; any other setting, such as "zh-Hant", is sent as "en".
        string selectedLanguage =
            ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage) == "ko"
            ? "ko" : "en";

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("ContentsName", contentName),
            new MultipartFormDataSection("Language", selectedLanguage)
        };

        string itemJson = null;
        int retryCount = 0;
        int maxRetries = 3;

        // Up to three posts; an empty or failed reply counts as a miss. The log shows 1/2 and 2/2,
        // since the one-second wait is skipped after the last try.
        while (string.IsNullOrEmpty(itemJson) && retryCount < maxRetries)
        {
            yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(
                "https://api.example/callemex/device/3.0_Test/CALLEMEX.GetItem.php",
                formData,
                onSuccess: (response) => { itemJson = response; },
                onError: (error) => Debug.LogError($"[GetItem] {error}")
            ));

            if (string.IsNullOrEmpty(itemJson))
            {
                retryCount++;
                if (retryCount < maxRetries)
                {
                    Debug.LogWarning($"아이템 정보를 불러오지 못했습니다. 재시도 {retryCount}/{maxRetries - 1}");
                    yield return new WaitForSeconds(1f);
                }
            }
        }

        // After all retries failed the loading screen is closed and a localized failure text is
        // shown before the coroutine ends.
        if (string.IsNullOrEmpty(itemJson))
        {
            commandpostPage.StopLoading();
            string selectLanguage = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

            contentDetail.SetInfoText(
                LocalizationSettings.StringDatabase.GetLocalizedString(
                    "ContentDetail",
                    "FailedToLoad_key"));

            yield break;
        }

        JObject result = null;

        try
        {
            result = JObject.Parse(itemJson);
        }
        catch (Exception e)
        {
            Debug.LogError($"[GetItem] JSON 파싱 실패: {e.Message}");

            commandpostPage.StopLoading();
            string selectLanguage = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

            contentDetail.SetInfoText(
                LocalizationSettings.StringDatabase.GetLocalizedString(
                    "ContentDetail",
                    "InvalidResponse_key"));

            yield break;
        }

        // A missing Price becomes "0". A parseable value is reformatted with thousands separators,
        // so "12500" becomes "12,500"; an unparseable one is shown unchanged.
        string price = result["Price"]?.ToString() ?? "0";

        if (decimal.TryParse(
            price,
            NumberStyles.Any,
            CultureInfo.InvariantCulture,
            out decimal priceValue))
        {
            price = priceValue.ToString("N0", CultureInfo.InvariantCulture);
        }

        string language = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

        string webView = result["WebView"]?.ToString() ?? "";

        // Captures the src of an img tag, with either quote style; only the first match is used as
        // the lead image, after HTML entities such as &amp; are decoded.
        string pattern = @"<img[^>]*\s+src\s*=\s*['""]([^'""]+)['""][^>]*>";
        MatchCollection matches = Regex.Matches(webView, pattern, RegexOptions.IgnoreCase);

        if (matches.Count > 0)
        {
            string firstUrl = WebUtility.HtmlDecode(matches[0].Groups[1].Value);
            yield return StartCoroutine(InputItemPNG(firstUrl));
        }
        else
        {
            Debug.LogWarning("대표 이미지 URL을 찾지 못했습니다.");
        }

        string titleName = StripRoleSuffix(info.contentName);
        contentDetail.SetTitleText(titleName);

        // The title and icon both use the name without role suffix, and the icon is awaited before
        // the page is shown.
        yield return StartCoroutine(LoadIconCoroutine(titleName));

        // Pads the load to at least 1.5 seconds: if 0.4 seconds have passed, it waits 1.1 more.
        float elapsedTime = Time.time - startTime;
        if (elapsedTime < 1.5f)
            yield return new WaitForSeconds(1.5f - elapsedTime);

        tabController.Show(1);
        contentDetail.ShowUI();

        bool infoUpdatedLocal = false;
        {
            // If the download list holds this code with a higher version, the current entry takes
            // the remote fields but keeps its visuals, and the update button is forced below.
            var updateds = ContentsManager.Instance.CheckInfoDownloadContents();
            var remoteInfo = updateds.FirstOrDefault(x => string.Equals(x.contentCode, info.contentCode, StringComparison.OrdinalIgnoreCase));
            if (remoteInfo != null)
            {
                int remoteVer = ParseVersionToInt(remoteInfo.contentVer);
                int localVer = ParseVersionToInt(info.contentVer);
                if (remoteVer > localVer)
                {
                    infoUpdatedLocal = true;
                    CopyToCurrent(info, remoteInfo, preserveVisuals: true);
                }
            }
        }

        bool vWatched = false;
        int retryAttempt = 0;
        int maxAttempts = 3;
        // Looks for the video id first as embed/ in the WebView HTML, then in YoutubeLink as
        // embed/, ?v= or &v=, or youtu.be/; the id stops at a quote, ? or &, so "v=abc123&t=5"
        // gives "abc123". Up to three attempts with half-second waits.
        while (retryAttempt < maxAttempts)
        {
            var m = Regex.Match(webView, @"embed\/([^\""'?&]+)");
            if (!m.Success)
            {
                string ytRaw = result["YoutubeLink"]?.ToString() ?? "";
                m = Regex.Match(ytRaw, @"embed\/([^\""'?&]+)");
                if (!m.Success) m = Regex.Match(ytRaw, @"[?&]v=([^\""'?&]+)");
                if (!m.Success) m = Regex.Match(ytRaw, @"youtu\.be\/([^\""'?&]+)");
            }

            if (m.Success)
            {
                string youtubeId = m.Groups[1].Value;
                vWatched = true;
                contentDetail.SetYouTubeId(youtubeId);
                // Playback is started without waiting on it.
                StartCoroutine(contentDetail.PlayYouTubeVideoCoroutine());
                break;
            }

            retryAttempt++;
            if (retryAttempt < maxAttempts)
            {
                Debug.LogWarning($"YouTube ID를 찾지 못했습니다. 재시도 {retryAttempt}/2 …");
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                Debug.LogWarning("YouTube ID 추출 실패(최대 재시도 초과).");
            }
        }

        commandpostPage.StopLoading();

        contentDetail.InitializeVideoPlayer();

        contentDetail.UpdateButtonState();

        contentDetail.BookmarkOnOff(info.bookMark);

        contentDetail.MultiOnOff(info.isMaster);

        contentDetail.SetArcade();

        // A pending download shows its remaining count, or a plain waiting state when the count is
        // zero or less.
        if (ContentsManager.Instance.IsPending(info.contentCode))
        {
            int rem = ContentsManager.Instance.GetRemainingCount(info.contentCode);
            if (rem > 0)
                contentDetail.SetButtonWaiting(rem);
            else
                contentDetail.SetButtonWaitingSimple();

            contentDetail.SetButtonSize(false);
        }

        // Checked in order: buy and install needed shows the price; install only shows install;
        // otherwise needUpdate or a newer remote version shows update; anything else shows the
        // check-install state.
        if (info.needBuy && info.needInstall == true)
        {
            contentDetail.SetPrice(price);
        }
        else if (!info.needBuy && info.needInstall == true)
        {
            contentDetail.SetButtonToNeedInstall();
        }
        else if ((!info.needBuy && !info.needInstall && info.needUpdate == true) || infoUpdatedLocal || (info.needUpdate == true))
        {
            contentDetail.SetButtonToUpdate();
        }
        else
        {
            contentDetail.SetButtonToCheckInstall();
        }
    }

    /// <summary>
    /// Loads the lead image through a file cache named after the last URL segment under the
    /// temporary cache path. On a miss it downloads, decodes, scales to at most 1024 pixels, writes
    /// a PNG and shows it; on a hit it loads the file.
    /// </summary>
    private IEnumerator InputItemPNG(string imgUrl)
    {
        string fileName = Path.GetFileName(imgUrl);
        string filePath = Path.Combine(Application.temporaryCachePath, fileName);

        if (!File.Exists(filePath))
        {
            using (UnityWebRequest uwr = UnityWebRequest.Get(imgUrl))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError("이미지 다운로드 실패: " + uwr.error);
                    yield break;
                }

                var bytes = uwr.downloadHandler.data;
                if (bytes == null || bytes.Length == 0)
                {
                    Debug.LogError("이미지 데이터 없음");
                    yield break;
                }

                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D tempTex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                bool loaded = tempTex.LoadImage(bytes, markNonReadable: false);
                if (!loaded)
                {
                    Debug.LogError("이미지 파싱 실패");
                    Destroy(tempTex);
                    yield break;
                }

                // Kept readable because EncodeToPNG needs pixel access; the texture is made
                // non-readable only after the file is written.
                var tex = ScaleDownToMax(tempTex, MaxItemSize, keepReadable: true);

                try
                {
                    byte[] pngBytes = tex.EncodeToPNG();
                    System.IO.File.WriteAllBytes(filePath, pngBytes);
                }
                catch (Exception e)
                {
                    // A failed cache write is only logged; the image is still shown.
                    Debug.LogWarning("캐시 저장 실패: " + e.Message);
                }

                tex.Apply(false, true);
                SetItemTextureSafe(tex);
                yield break;
            }
        }
        else
        {
            bool needFallback = false;

            try
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                // A cached image needs no re-encoding, so it is made non-readable during load.
                bool loaded = tex.LoadImage(bytes, markNonReadable: true);

                if (!loaded)
                {
                    Debug.LogWarning("캐시 파싱 실패, 재다운로드 예정");
                    // The bad file is deleted first, so the recursive call below finds no cache
                    // and downloads again rather than looping on the same file.
                    File.Delete(filePath);
                    needFallback = true;
                }
                else
                {
                    SetItemTextureSafe(tex);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("캐시 읽기 실패: " + e.Message + " → 재다운로드 예정");
                try { File.Delete(filePath); } catch { }
                needFallback = true;
            }

            if (needFallback)
            {
                yield return StartCoroutine(InputItemPNG(imgUrl));
            }
        }
    }

    /// <summary>
    /// Fetches the icon from the homepage path, with a region suffix from the language: "en" gives
    /// (Eng), "zh-Hant" gives (Cht), any other (Kor), so "Foo" in English becomes
    /// /img/contents/Foo(Eng).png.
    /// </summary>
    private IEnumerator LoadIconCoroutine(string gameName)
    {
        string selectLanguage = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

        string region;

        if (selectLanguage == "en")
            region = "(Eng)";
        else if (selectLanguage == "zh-Hant")
            region = "(Cht)";
        else
            region = "(Kor)";

        string defaultIconUrl = PathManager.Instance.homepagePath + $"/img/contents/{gameName}" + $"{region}.png";

        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(defaultIconUrl))
        {
            yield return uwr.SendWebRequest();

            // Only connection and protocol errors stop here; the texture is then turned into a
            // sprite centred on its middle.
            if (uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogWarning("아이콘 다운로드 실패: " + uwr.error);
                yield break;
            }

            Texture2D texture = DownloadHandlerTexture.GetContent(uwr);
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            contentDetail.SetIconSprite(sprite);
        }
    }

    /// <summary>
    /// Returns src itself when both sides fit, otherwise a new texture with the long side at maxDim
    /// and the aspect ratio kept, and src is destroyed, so callers must use only the result.
    /// 2048x1024 at 1024 gives 1024x512; 800x1600 gives 512x1024.
    /// </summary>
    private static Texture2D ScaleDownToMax(Texture2D src, int maxDim, bool keepReadable = false)
    {
        int w = src.width;
        int h = src.height;
        if (w <= maxDim && h <= maxDim)
        {
            // Uploads and drops the CPU copy unless the caller still needs the pixels.
            if (!keepReadable) src.Apply(false, makeNoLongerReadable: true);
            return src;
        }

        float r = (float)w / h;
        int targetW, targetH;
        if (w >= h)
        {
            targetW = maxDim;
            targetH = Mathf.RoundToInt(maxDim / r);
        }
        else
        {
            targetH = maxDim;
            targetW = Mathf.RoundToInt(maxDim * r);
        }

        // The GPU resize is read back through the active render texture, so the previous one is
        // saved and restored, and the temporary one is released.
        var prevActive = RenderTexture.active;
        var rt = RenderTexture.GetTemporary(targetW, targetH, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(src, rt);

        RenderTexture.active = rt;
        var resized = new Texture2D(targetW, targetH, TextureFormat.RGBA32, false);
        resized.ReadPixels(new Rect(0, 0, targetW, targetH), 0, 0);
        resized.Apply(false, false);

        RenderTexture.active = prevActive;
        RenderTexture.ReleaseTemporary(rt);

        UnityEngine.Object.Destroy(src);
        return resized;
    }

    /// <summary>
    /// Takes ownership of tex: the previous sprite and its texture are destroyed before the new
    /// sprite is stored and shown.
    /// </summary>
    private void SetIconSpriteSafe(Texture2D tex)
    {
        if (_lastIconSprite != null)
        {
            if (_lastIconSprite.texture != null) Destroy(_lastIconSprite.texture);
            Destroy(_lastIconSprite);
            _lastIconSprite = null;
        }

        var sprite = Sprite.Create(
            tex,
            new Rect(0, 0, tex.width, tex.height),
            new Vector2(0.5f, 0.5f)
        );
        _lastIconSprite = sprite;

        contentDetail.SetIconSprite(sprite);
    }

    /// <summary>
    /// Takes ownership of tex, destroying the previously shown item texture first.
    /// </summary>
    private void SetItemTextureSafe(Texture2D tex)
    {
        if (_lastItemTexture != null)
        {
            Destroy(_lastItemTexture);
            _lastItemTexture = null;
        }

        _lastItemTexture = tex;

        contentDetail.SetItemTexture(tex);
    }

    /// <summary>
    /// Releases the owned sprite, its texture and the item texture when this object goes away.
    /// </summary>
    private void OnDestroy()
    {
        if (_lastIconSprite != null)
        {
            if (_lastIconSprite.texture != null) Destroy(_lastIconSprite.texture);
            Destroy(_lastIconSprite);
            _lastIconSprite = null;
        }
        if (_lastItemTexture != null)
        {
            Destroy(_lastItemTexture);
            _lastItemTexture = null;
        }
    }

    /// <summary>
    /// Finds the slave entry for a master. Code variants are tried in order, so "GAME_MASTER" first
    /// tries "GAME_SLAVE"; the replacements are case-sensitive but the comparison is not. Then a
    /// renamed name, then the first non-master entry with the same stripped name; null if none.
    /// </summary>
    ContentsDataManager.ContentsInfo FindCounterpartForInfo(ContentsDataManager.ContentsInfo master)
    {
        if (master == null) return null;

        var all = ContentsManager.Instance.DataManager.MergeContents;

        string code = master.contentCode ?? string.Empty;
        if (!string.IsNullOrEmpty(code))
        {
            string[] candidates =
            {
            code.Replace("MASTER", "SLAVE"),
            code.Replace("(MASTER)", "(SLAVE)"),
            code.Replace(".master", ".slave"),
            code.Replace("_master", "_slave"),
        };

            foreach (var cand in candidates)
            {
                var hit = all.FirstOrDefault(x => x != null &&
                    string.Equals(x.contentCode, cand, StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }
        }

        string name = master.contentName ?? string.Empty;

        if (!string.IsNullOrEmpty(name))
        {
            string slaveName = name.Replace("MASTER", "SLAVE").Replace("(MASTER)", "(SLAVE)");
            var byName = all.FirstOrDefault(x => x != null &&
                string.Equals(x.contentName, slaveName, StringComparison.OrdinalIgnoreCase));
            if (byName != null) return byName;
        }

        var candidatesByNorm = all.Where(x => x != null &&
            string.Equals(StripRoleSuffix(x.contentName), StripRoleSuffix(master.contentName), StringComparison.OrdinalIgnoreCase))
            .ToList();
        return candidatesByNorm.FirstOrDefault(x => !x.isMaster);
    }


    /// <summary>
    /// Removes "(MASTER)" and "(SLAVE)" anywhere in the text, case-sensitively, then trims, so
    /// "Racing (MASTER)" becomes "Racing"; null and empty come back unchanged.
    /// </summary>
    static string StripRoleSuffix(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return s.Replace("(MASTER)", "").Replace("(SLAVE)", "").Trim();
    }


    /// <summary>
    /// Copies identity, version, state flags and bookmark from source onto target; the target's
    /// texture and sprites are saved first and put back when preserveVisuals is set. Does nothing
    /// if either is null.
    /// </summary>
    static void CopyToCurrent(
        ContentsDataManager.ContentsInfo target,
        ContentsDataManager.ContentsInfo source,
        bool preserveVisuals)
    {
        if (target == null || source == null) return;

        var tex = target.texture;
        var cp = target.cpSprite;
        var mss = target.masterslaveSprite;

        target.contentName = source.contentName;
        target.contentCode = source.contentCode;
        target.contentVer = source.contentVer;
        target.contentType = source.contentType;

        target.needBuy = source.needBuy;
        target.needInstall = source.needInstall;
        target.needUpdate = source.needUpdate;
        target.isMaster = source.isMaster;

        target.bookMark = source.bookMark;

        if (preserveVisuals)
        {
            target.texture = tex;
            target.cpSprite = cp;
            target.masterslaveSprite = mss;
        }
    }
    /// <summary>
    /// Joins all digits into one number, so "v1.2.3" gives 123; null, empty, digit-free or too-long
    /// input gives 0.
    /// </summary>
    static int ParseVersionToInt(string v)
    {
        if (string.IsNullOrEmpty(v)) return 0;

        string digits = new string(v.Where(char.IsDigit).ToArray());

        return int.TryParse(digits, out int n) ? n : 0;
    }

}
