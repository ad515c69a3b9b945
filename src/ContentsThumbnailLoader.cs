/*
 * Resolves the thumbnail sprite for a content entry by trying four sources in order: the final
 * icon file on disk, a leftover temp download moved into place, a sprite bundled under Resources
 * (also written to disk as PNG), and finally the server. LoadThumbnail is a coroutine that expands
 * one content name into one or two icon names: master entries give a network icon and a NET icon,
 * and slave entries give only a NET icon. It assigns each result into cpSprite or
 * masterslaveSprite and calls onLoaded for each name, with null when nothing is found. Once per
 * local calendar day, tracked in PlayerPrefs, local lookups are skipped and the server is tried
 * first, while a static cooldown shared by all instances stops server calls for a while after a
 * request times out. EnsureIconVersion empties the icon folder when its marker file is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class ContentsThumbnailLoader
{
    /// <summary>
    /// Name of a marker file in the icon folder; EnsureIconVersion deletes the folder's files when
    /// it is absent and then creates it, so a new value clears every existing cache once.
    /// </summary>
    private const string IconVersionFile = "NewVersion_3";
    /// <summary>
    /// PlayerPrefs key holding the yyyy-MM-dd date of the last LoadThumbnail pass that ran in
    /// server-first mode.
    /// </summary>
    private const string LAST_THUMBNAIL_SYNC_KEY = "LastThumbnailSyncDate";

    private const float NETWORK_DOWN_COOLDOWN = 30f;       // 인터넷 죽었다 판단 후 서버 끊김을 막아주는 쿨다운 시간, 이 시간동안은 서버에 아이콘파일이 존재해도 받아오지 않고 그대로 Resources에 기본으로 포함된 아이콘 또는 임시아이콘으로 출력
    /// <summary>
    /// Static, so one timeout suppresses server requests for every loader instance; it starts at
    /// zero, so the network counts as up until the first timeout.
    /// </summary>
    private static float s_networkDownUntil;   // 끊김 쿨다운

    private const int MaxThumbSize = 512;                  // 리스트 썸네일은 작게 표시되므로 디스크엔 512로만 저장

     #region 경로 정의
    private string LocalFolder => PathManager.Instance.folderIcon;
    /// <summary>
    /// Base URL; icon requests append /img/apkicons_Ver3/ and the file name.
    /// </summary>
    private string ServerUrl   => PathManager.Instance.homepagePath;
    #endregion


    // =========================================================
    // 서버 끊김 쿨다운
    // =========================================================
    private static bool NetworkLooksDown => Time.realtimeSinceStartup < s_networkDownUntil;

    /// <summary>
    /// Pushes the cutoff 30 seconds past now in unscaled real time, e.g. a timeout at 100s keeps
    /// NetworkLooksDown true until 130s, even while timeScale is zero.
    /// </summary>
    private static void MarkNetworkDown()
    {
        s_networkDownUntil = Time.realtimeSinceStartup + NETWORK_DOWN_COOLDOWN;
        Debug.LogWarning($"[LoadThumbnail] request timed out - skipping server for {NETWORK_DOWN_COOLDOWN}s");
    }
    /// <summary>
    /// True only when the device reports internet and the stored date differs from today's local
    /// date, so the first pass of each day, or any pass with no stored date, goes to the server
    /// first.
    /// </summary>
    private bool ShouldDownloadFromServer()
    {
        if (!Global.Instance.isInternet) return false;

        string last = PlayerPrefs.GetString(LAST_THUMBNAIL_SYNC_KEY, "");
        string today = DateTime.Now.ToString("yyyy-MM-dd");

        return last != today;
    }

    /// <summary>
    /// Saves prefs immediately so the daily server-first decision survives a restart.
    /// </summary>
    private void MarkThumbnailSynced()
    {
        PlayerPrefs.SetString(LAST_THUMBNAIL_SYNC_KEY,
            DateTime.Now.ToString("yyyy-MM-dd"));
        PlayerPrefs.Save();
    }

    // =========================================================
    // 콘솔 호출
    // =========================================================
    public IEnumerator LoadThumbnail(ContentsDataManager.ContentsInfo info, Action<Sprite> onLoaded)
    {
        // Decided once before the loop, so every name in this call uses the same mode; the date is
        // written only after the loop ends, and an early exit leaves it unchanged.
        bool forceServer = ShouldDownloadFromServer();

        List<string> namesToProcess = new List<string>();

        // Master detection needs the exact (MASTER) tag, while slave detection matches "slave"
        // anywhere in any case; master wins when both match.
        bool isMaster = info.contentName.Contains("(MASTER)");
        bool isSlave = info.contentName.ToLower().Contains("slave");

        // isMaster의 경우 cpSprite ContentsName + " Network"
        // isMaster의 경우 masterslaveSprite contentName + "(MASTER) NET"
        // isSlave의 경우 masterslaveSprite contentName + "(SLAVE) NET"
        string cpName = info.contentName;
        // Stays null for plain entries, so the displayName == netName checks below never match
        // them.
        string netName = null;
        
        // 마스터 또는 슬레이브 체크 
        if (isMaster)
        {   // 마스터 이름에서 접미사 제거하여 base 이름 추출
            // Example: "Foo(MASTER)" gives base "Foo", producing "Foo Network" for cpSprite and
            // "Foo(MASTER) NET" for masterslaveSprite, processed in that order.
            string baseName = info.contentName.Replace("(MASTER)", "").Trim();

            cpName = baseName + " Network";
            netName = baseName + "(MASTER) NET";

            namesToProcess.Add(cpName);
            namesToProcess.Add(netName);
        }
        else if (isSlave)
        {   // 슬레이브 이름에서 접미사 제거
            // Both casings of the tag are stripped, so "Foo(slave)" yields "Foo(SLAVE) NET"; a
            // name that only contains "slave" without the tag keeps its full text as the base.
            string baseName = info.contentName.Replace("(SLAVE)", "").Trim();
            baseName = baseName.Replace("(slave)", "").Trim();

            netName = baseName + "(SLAVE) NET";
            namesToProcess.Add(netName);
        }
        else   // 일반 프로그램일 경우
        {
            namesToProcess.Add(info.contentName);
        }

        foreach (var displayName in namesToProcess)
        {
            // Captured by the download callback to decide which sprite field receives the result.
            string currentDisplayName = displayName;

            if (!Application.isPlaying || info == null)
                yield break;

            // Two candidate file names: "Foo Network" becomes "Foo_Network.png" and "Foo
            // Network.png"; they are the same when the name has no spaces.
            string pngWithUnderscore = displayName.Replace(' ', '_') + ".png"; 
            string pngWithSpace = displayName + ".png";

            // 언더스코어 포함 아이콘파일 경로
            string uploadUri1 = ServerUrl + "/img/apkicons_Ver3/" + pngWithUnderscore;
            // Window 아이콘 셋업에서 만들어진 공백 포함 아이콘파일 경로
            string uploadUri2 = ServerUrl + "/img/apkicons_Ver3/" + pngWithSpace;

            string tempPath = info.GetIconTempPath(displayName);   // 다운로드 전용 경로 (대시보드 등록 계기)
            string finalPath = info.GetIconFinalPath(displayName); // 실사용 경로 (다운로드 → 실사용 경로로 이동)

            // In server-first mode all three local sources are skipped and control goes straight
            // to the cooldown check and download.
            if (!forceServer)
            {
                // 로컬에 실사용 경로가 이미 존재할 경우 제일 먼저 확인
                if (File.Exists(finalPath))
                {
                    // LoadFromDisk reports its own failures by calling onLoaded with null, and
                    // continue moves to the next name.
                    try { LoadFromDisk(finalPath, info, displayName, onLoaded); }
                    catch (Exception e) { Debug.LogError($"[LoadThumbnail] LoadFromDisk(final) failed: {e}"); }
                    continue;
                }

                // 실사용 경로가 없을 경우 다운로드 된 임시경로일 경우 실사용 경로로 이동시 삭제된 경로일 수 있으므로
                if (File.Exists(tempPath))
                {
                    // If the move fails the final file still does not exist, so LoadFromDisk below
                    // fails to read it and reports null.
                    try
                    {
                        string dir = Path.GetDirectoryName(finalPath);
                        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                        // File.Move does not overwrite an existing destination, hence the delete
                        // first.
                        if (File.Exists(finalPath)) File.Delete(finalPath);
                        File.Move(tempPath, finalPath);
                    }
                    catch (Exception e) { Debug.LogError($"[LoadThumbnail] Move temp→final failed: {e}"); }

                    try { LoadFromDisk(finalPath, info, displayName, onLoaded); }
                    catch (Exception e) { Debug.LogError($"[LoadThumbnail] LoadFromDisk(moved) failed: {e}"); }
                    continue;
                }

                // 로컬(USB)에 실사용 경로가 없을 경우 Resources에 기본으로 포함된 아이콘 확인
                string resourcePath1 = "Image/thumbnail/" + displayName;
                // Tries the name as-is, then with underscores; Resources.Load takes a path without
                // extension, relative to a Resources folder.
                string resourcePath2 = "Image/thumbnail/" + displayName.Replace(' ', '_');
                Sprite resourceSprite = Resources.Load<Sprite>(resourcePath1);

                if (resourceSprite == null)
                    resourceSprite = Resources.Load<Sprite>(resourcePath2);

                // Resources에 Sprite가 없으면 다음 단계
                if (resourceSprite != null)
                {
                    // 정확한 필드 매칭
                    if (isMaster)
                    {
                        // For master entries only the two expected names set a field; plain
                        // entries always set cpSprite.
                        if (displayName == cpName)
                            info.cpSprite = resourceSprite;
                        else if (displayName == netName)
                            info.masterslaveSprite = resourceSprite;
                    }
                    else if (isSlave)
                    {
                        // 슬레이브는 masterslaveSprite에만 저장
                        if (displayName == netName)
                            info.masterslaveSprite = resourceSprite;
                    }
                    else
                    {
                        info.cpSprite = resourceSprite;
                    }

                    // Resource 이미지를 실사용 경로에도 저장해서 캐시
                    // 다운로드/네트워크 실패 시에도 항상 같은 아이콘 보장
                    try
                    {
                        string saveDir = Path.GetDirectoryName(finalPath);
                        if (!Directory.Exists(saveDir)) Directory.CreateDirectory(saveDir);

                        // Sprite의 텍스처 가져오기
                        Texture2D sourceTexture = resourceSprite.texture;
                        // The sprite may occupy only part of an atlas texture, so its rect is used
                        // to cut out just that region before encoding.
                        Rect spriteRect = resourceSprite.rect;

                        // Texture2D가 Read/Write 가능 여부 확인
                        Texture2D readableTexture = null;
                        bool needDestroyReadable = false;
                        // GetPixels needs CPU-readable data, so a non-readable texture is rendered
                        // into a temporary RenderTexture and read back into a new Texture2D.
                        if (sourceTexture.isReadable)
                        {
                            readableTexture = sourceTexture;
                        }
                        else
                        {
                            // RenderTexture로 복사해서 Read 가능하게 만들기
                            RenderTexture rt = RenderTexture.GetTemporary(
                                sourceTexture.width, sourceTexture.height, 0,
                                RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
                            Graphics.Blit(sourceTexture, rt);

                            // ReadPixels reads from whatever target is active, so the previous
                            // active RenderTexture is saved here and restored afterwards.
                            RenderTexture previousRT = RenderTexture.active;
                            RenderTexture.active = rt;

                            readableTexture = new Texture2D(sourceTexture.width, sourceTexture.height,
                                TextureFormat.RGBA32, false);
                            readableTexture.ReadPixels(new Rect(0, 0, sourceTexture.width, sourceTexture.height), 0, 0);
                            readableTexture.Apply();

                            RenderTexture.active = previousRT;
                            RenderTexture.ReleaseTemporary(rt);
                            // Only the copy made here is destroyed later; a readable source
                            // texture still belongs to the loaded sprite.
                            needDestroyReadable = true;
                        }

                        // Sprite의 rect 영역만 잘라서 새 텍스처 생성
                        Texture2D croppedTexture = new Texture2D((int)spriteRect.width, (int)spriteRect.height,
                            TextureFormat.RGBA32, false);

                        // Rect values are truncated to ints; a 100x100 sprite at (256,0) in an
                        // atlas reads a 100x100 block starting at x=256.
                        Color[] pixels = readableTexture.GetPixels((int)spriteRect.x, (int)spriteRect.y,
                            (int)spriteRect.width, (int)spriteRect.height);
                        croppedTexture.SetPixels(pixels);
                        croppedTexture.Apply();

                        // PNG로 인코딩해서 저장
                        byte[] pngData = croppedTexture.EncodeToPNG();
                        // With the PNG at the final path, later calls find it in the first disk
                        // check and skip Resources.
                        File.WriteAllBytes(finalPath, pngData);

                        // 메모리 정리
                        UnityEngine.Object.Destroy(croppedTexture);
                        if (needDestroyReadable)
                            UnityEngine.Object.Destroy(readableTexture);
                    }
                    catch (Exception e) { Debug.LogWarning($"[LoadThumbnail] save Resources→disk failed: {e}"); }

                    // The Resources sprite itself is passed on, not the saved copy.
                    onLoaded?.Invoke(resourceSprite);
                    continue;
                }
            }

            // 실사용 경로 / 임시경로 / Resources 세 경우 모두 아이콘이 없을 경우에만 서버에 요청 
            bool downloaded = false;
            
            // 서버 끊김 쿨다운 시간일 경우에는 서버 호출 X(할일들이 너무 많음)
            if (NetworkLooksDown)
            {
                // During cooldown an existing final file is reused, which in server-first mode is
                // the only way a cached file gets used.
                if (File.Exists(finalPath)) LoadFromDisk(finalPath, info, displayName, onLoaded);
                else onLoaded?.Invoke(null);
                continue;
            }

            // 업로드할 이미지 이름 리스트 (2종류 경우)
            List<string> APKImages = new List<string> { uploadUri1, uploadUri2 };

            // A one-element array lets the request helper flag a timeout back to this coroutine,
            // since an iterator cannot take ref or out parameters; it is read after each request.
            bool[] timedOut = new bool[1];
            foreach (var uri in APKImages)
            {
                // The underscore URL is tried first, and the space URL only when the first
                // produced no usable image.
                if (downloaded) break;
                yield return UnityWebRequestManager.PostRequestTexture2D(uri, finalPath, info.contentName,
                    // 성공 했을 경우
                    (path, returnedInfo, webRequest) =>
                    {   try
                        {
                            // 다운로드 실패 시 무시
                            if (webRequest == null || webRequest.result != UnityWebRequest.Result.Success)
                                return;

                            // Every early return below leaves downloaded false, so the next URL is
                            // tried and the fallback after the loop runs.
                            byte[] bytes = webRequest.downloadHandler?.data;

                            if (bytes == null || bytes.Length == 0)
                                return;

                            // 파일 저장경로를 실사용경로로 지정
                            string saveDir = System.IO.Path.GetDirectoryName(finalPath);
                            if (!System.IO.Directory.Exists(saveDir))
                                System.IO.Directory.CreateDirectory(saveDir);

                            // 서버 이미지를 불러와  디스크에 저장
                            try { File.WriteAllBytes(finalPath, bytes); }
                            catch (Exception)
                            {
                                // A save failure abandons this URL even though the bytes were
                                // received.
                                return;
                            }

                            // 텍스쳐 로드
                            Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false, linear: false);
                            // LoadImage resizes the 2x2 placeholder to the decoded size; false
                            // means the bytes could not be decoded as an image.
                            if (!tex.LoadImage(bytes, false))
                            {
                                UnityEngine.Object.Destroy(tex);
                                return;
                            }
        
                            // 512 이하 사이즈로 축소로드
                            Texture2D tex512 = ScaleDownToMax(tex, MaxThumbSize);

                            // The sprite is created before any field is swapped, so a failure here
                            // leaves the old sprite in place.
                            Sprite sprite = null;
                            try
                            {
                                sprite = Sprite.Create(tex512,
                                    new Rect(0f, 0f, tex512.width, tex512.height),
                                    new Vector2(0.5f, 0.5f));
                            }
                            catch (Exception)
                            {
                                UnityEngine.Object.Destroy(tex512);
                                return;
                            }

                            // 가져온 텍스처 설정 할당
                            if (isMaster)
                            {   // 마스터일 경우  cp: (Master) network, masterSlave: XXX Master NET
                                // ReplaceRuntimeSprite destroys the previous sprite and its
                                // texture before assigning, releasing memory from an earlier load.
                                if (currentDisplayName == cpName)
                                    ReplaceRuntimeSprite(ref info.cpSprite, sprite);
                                else if (currentDisplayName == netName)
                                    ReplaceRuntimeSprite(ref info.masterslaveSprite, sprite);
                            }
                            else if (isSlave)
                            {   // 슬레이브일 경우  masterSlave: XXX Slave NET
                                if (currentDisplayName == netName)
                                    ReplaceRuntimeSprite(ref info.masterslaveSprite, sprite);
                            }
                            else
                            {   // 일반 엔진일 경우 
                                ReplaceRuntimeSprite(ref info.cpSprite, sprite);
                            }

                            // Set before onLoaded, so if the callback throws, the swallowing catch
                            // still leaves this name counted as downloaded.
                            downloaded = true;
                            onLoaded?.Invoke(sprite);
                        }
                        catch (Exception) { } },
                   // 실패 했을 경우
                    (path, error) => { }, timedOut);

                // A timeout starts the cooldown and skips the remaining URL; later names in this
                // call then take the cooldown branch.
                if (timedOut[0]) { MarkNetworkDown(); break; }
            }

            // When no URL yielded an image, an existing disk file is used (in server-first mode
            // possibly an older copy); otherwise null is reported.
            if (!downloaded)
            {
                if (File.Exists(finalPath)) LoadFromDisk(finalPath, info, displayName, onLoaded);
                else onLoaded?.Invoke(null);
            }
        }
        // The date is recorded whether or not downloads succeeded, so server-first mode does not
        // run again that day.
        if (forceServer)
        {
            MarkThumbnailSynced();
        }
    }
    // 이미지 파일 읽고 Sprite 생성 후 onLoaded 콜백 실행
    // info.cp/masterslaveSprite 즉시 할당 
    private void LoadFromDisk(
        string path,
        ContentsDataManager.ContentsInfo info,
        string displayName,
        Action<Sprite> onLoaded)
    {
        if (info == null || string.IsNullOrEmpty(path))
        {
            Debug.LogWarning($"LoadFromDisk: invalid args");
            onLoaded?.Invoke(null);
            return;
        }

        byte[] data = null;
        Texture2D tex = null;
        Sprite sprite = null;

        try
        {
            // Read errors, decode problems and sprite creation failures all land in the catch,
            // which reports null.
            data = System.IO.File.ReadAllBytes(path);
            tex = new Texture2D(2, 2, TextureFormat.RGBA32, false, linear: false);
            if (!tex.LoadImage(data, false))
            {
                Debug.LogWarning($"LoadImage fail");
                onLoaded?.Invoke(null);
                return;
            }

            // 512이하 사이즈로 축소로드
            tex = ScaleDownToMax(tex, MaxThumbSize);

            sprite = Sprite.Create(tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f));

            // Master/Slave/기본 구분해서 적절한 sprite 필드에 할당
            bool isMaster = info.contentName != null && info.contentName.Contains("(MASTER)");
            bool isSlave = info.contentName != null &&
                           info.contentName.IndexOf("slave", StringComparison.OrdinalIgnoreCase) >= 0;

            string cpName = info.contentName;
            string netName = null;

            if (isMaster)
            {
                string baseName = info.contentName.Replace("(MASTER)", "").Trim();
                cpName = baseName + " Network";
                netName = baseName + "(MASTER) NET";

                // displayName이 지금 로드한 이미지 파일명인 displayName에 맞게 필드 매칭
                // displayName == cpName 그래픽(Network) 전용 파일, displayName == netName 슬레이브 연결 아이콘 파일
                if (displayName == cpName)
                    info.cpSprite = sprite;
                else if (displayName == netName)
                    info.masterslaveSprite = sprite;
                else
                    info.cpSprite = sprite;
            }
            else if (isSlave)
            {   
                // Example: "Foo(SLAVE)" gives "Foo(SLAVE) NET"; any other display name for a slave
                // entry goes to cpSprite.
                netName = info.contentName.Replace("(SLAVE)", "").Trim().Replace("(slave)", "").Trim() + "(SLAVE) NET";
                if (displayName == netName)
                    info.masterslaveSprite = sprite;
                else
                    info.cpSprite = sprite;
            }
            else
            {   // 원본 이미지 파일명(displayName) 맞춰어 저장된 Sprite를 지정된 변수에 저장
                info.cpSprite = sprite;
            }

            onLoaded?.Invoke(sprite);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"LoadFromDisk exception: {e}");
            onLoaded?.Invoke(null);
        }
        finally
        {
            // GC용 확실한 타이밍
            if (data != null) { data = null; }
        }
    }

    /// <summary>
    /// Returns src itself when both sides fit, otherwise a new texture whose longer side equals
    /// maxDim: 2048x1024 has aspect 2 and becomes 512x256, and 600x900 has aspect 0.667 and becomes
    /// 341x512.
    /// </summary>
    private static Texture2D ScaleDownToMax(Texture2D src, int maxDim)
    {
        int w = src.width, h = src.height;
        // Apply with makeNoLongerReadable true uploads the pixels and frees the CPU copy, so the
        // returned texture cannot be read with GetPixels.
        if (w <= maxDim && h <= maxDim) { src.Apply(false, true); return src; }

        float aspect = (float)w / h;
        if (w >= h) { w = maxDim; h = Mathf.RoundToInt(maxDim / aspect); }
        else { h = maxDim; w = Mathf.RoundToInt(maxDim * aspect); }

        RenderTexture prev = RenderTexture.active;
        RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
        // Blit scales the source to the smaller render target size with filtering.
        Graphics.Blit(src, rt);
        RenderTexture.active = rt;

        Texture2D outTex = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
        outTex.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        outTex.Apply(false, true);

        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);

        // The source is destroyed here, so callers must use only the returned texture afterwards.
        UnityEngine.Object.Destroy(src);
        return outTex;
    }

    // ★ 런타임(비-에디터)에서도 기존 sprite와 sprite.texture를 같이 Destroy 후 교체
    private static void ReplaceRuntimeSprite(ref Sprite field, Sprite next)
    {
        // Destroying a Sprite does not free the Texture2D it references, so the old texture is
        // destroyed too.
        if (field != null)
        {
            Texture2D oldTex = field.texture;
            UnityEngine.Object.Destroy(field);
            if (oldTex != null)
                UnityEngine.Object.Destroy(oldTex);
        }

        // ref lets this write straight into the ContentsInfo field the caller passed.
        field = next;
    }

    // =========================================================
    // 폴더에 version 파일 있는지 확인 X 일 경우 폴더 내 파일 정리(초기화)
    // =========================================================
    public void EnsureIconVersion()
    {
        string dir = PathManager.Instance.iconPath;
        string versionFile = Path.Combine(dir, IconVersionFile);

        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        // Only top-level files are deleted and subfolders stay; the marker is written after the
        // wipe, so an interrupted wipe repeats on the next call.
        if (!File.Exists(versionFile))
        {
            Debug.Log("[Thumbnail] 캐시 버전 불일치 → 기존 아이콘 삭제");

            foreach (string f in Directory.GetFiles(dir))
            {
                try { File.Delete(f); }
                catch (Exception e)
                {
                    // A file that cannot be deleted is logged and left; the marker is still
                    // written, so it is not retried.
                    Debug.LogWarning($"[Thumbnail] delete fail: {f}, {e}");
                }
            }
            // Only the file's existence is checked; the timestamp content is never read.
            File.WriteAllText(versionFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
