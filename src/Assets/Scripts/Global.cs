/*
 * Acts as the launcher's scene-wide hub. It keeps one instance, holds status flags shared with
 * other managers, and turns mouse, keyboard and serial-port input into two events:
 * PassOnClickEvent carries the UI object that was hit, and PassOnArcadeEvent carries a key code
 * string. Awake routes serial callbacks into the same handlers that the mouse and arrow keys use,
 * prepares paths and logs, then starts CheckConfigFile, which waits for a serial state before
 * loading configuration and running startup checks. All input is dropped while the loading overlay
 * is active; ShowLoadingUntil and ShowLoadingFor pass that overlay between coroutines with an
 * ownership token. Static helpers copy a folder tree into PathManager.Instance.folderOutput, read
 * a tmpQr query value and load resource configs through LibAES256.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class Global : MonoBehaviour
{

    
    /// <summary>
    /// Arrow keys fire once on press, again after initialDelay seconds, then every repeatRate
    /// seconds while held. With 0.5 and 0.05, holding Up from t=10 sends U at about 10, 10.5,
    /// 10.55, 10.60 and so on, rounded to frame times.
    /// </summary>
    [Header("Arrow Key Repeat Settings")]
    [SerializeField] private float initialDelay = 0.5f;   // 처음 누르는 시간 (초)
    [SerializeField] private float repeatRate = 0.05f;    // 연사 속도 (초)
    /// <summary>
    /// Compared with the screen-pixel distance between the press point and the current mouse
    /// position; at 10 or more the release counts as a drag and no click is sent.
    /// </summary>
    [SerializeField] private float dragThreshold = 10f;  // 드래그로 판단할 최소 이동 거리 (px)
    private bool isTouchDown = false;
    private Vector2 touchStartPosition;
    private bool isDragging = false;

    /// <summary>
    /// Earliest Time.time at which each held arrow may fire again; set on key down and after every
    /// repeat in Update.
    /// </summary>
    private float nextUpTime;
    private float nextDownTime;
    private float nextLeftTime;
    private float nextRightTime;


    /// <summary>
    /// Set by the first Awake; later copies destroy their own GameObject, so code using
    /// Global.Instance, including CheckConfigFile, reads this one.
    /// </summary>
    public static Global Instance;
    public AlwaysOnTop alwaysOnTop = new AlwaysOnTop();
    public enum GAMESTATE
    {
        Title,
        Boot,
        Warning,
        CommandPost,
        NetworkContent,
        Setting,
        Registration,
        SensorCheck,
        NoticePanel,
        Update,
        NetworkSetting,
        BuyPanel,
        ContentDetail,
        LanguageSelect,
        DeviceCheck,
    }
    public enum ErrorCode
    {
        ERRORCODE_190,
        ERRORCODE_200,
        ERRORCODE_201,
        ERRORCODE_300,
        ERRORCODE_301,
        ERRORCODE_500,

    }
    public enum NOTICE_MESSAGE
    {
        Update,
        LauncherUpdateComplete,
        ErrorNotRunContents,
        ContentsUpdateComplete,
        NotInstallFactoryReset,
        NotInstallUpdaterReset,
        USBLauncherDetected,
        USBLauncherNotDetected,
        InternetError,
        RegistrationError,
        NotInstallError,
        FactoryReset,
        SettingReset,
        Registration102Error,
        Registration1002Error,
        NotInstall,
        ExitProgram,
        NeedRegistration,
        SerialKeyNotReceive,
        Registration190Error,
        Registration200Error,
        SerialCorrectError,
        SerialNotConnect,
        InstallContent
    }
    public enum SELECTOS
    {
        Android,
        PC,
        Linux,
    }
    public enum CALLEMEX_INCH
    {
        CALLEMEX_INCH_32,
        CALLEMEX_INCH_50,
        CALLEMEX_INCH_20,
        CALLEMEX_INCH_24,
        CALLEMEX_INCH_27,
        CALLEMEX_INCH_32A,
        CALLEMEX_INCH_55

    }

    public bool organCheck;

    /// <summary>
    /// beforeNotice holds a second GAMESTATE; neither value is assigned anywhere in this class.
    /// </summary>
    public GAMESTATE gameState = GAMESTATE.Title; // 게임 스테이트
    public GAMESTATE beforeNotice = GAMESTATE.Title; // 게임 스테이트

    public CALLEMEX_INCH callemexInch = CALLEMEX_INCH.CALLEMEX_INCH_32;
    public SELECTOS selectOS;
    public GameObject Bullet = null;
    public NOTICE_MESSAGE noticeMessage = NOTICE_MESSAGE.Update;

    public bool isInternet = false;
    public bool isRegistrationCheck = false;
    public bool isNewLauncherCheck = false;
    public bool warningSkip = false;
    private Canvas canvas = null;

    public List<string> dataDisplayInput = new List<string>();

    [SerializeField]
    public Loading loading;
    [SerializeField]
    private GameObject util;
    public string CheckRegistration = null;
    public bool isThumbnailCheckComplete = false;
    public bool launcherNeedInstall, updaterNeedInstall, factoryResetNeedInstall, controllerNeedInstall;
    public int totalInstallCount = 0, nowInstallCount = 1;
    public bool isApkDownloading = false;
    /// <summary>
    /// Read by CheckConfigFile: skipErrorSerial, or error_GetKey together with an old serial, ends
    /// its wait; error_SerialNotCorrect or skipErrorSerial then decides which error code is shown.
    /// </summary>
    public bool isUSBConnect = false, isNeedUSBUdpate = false, skipErrorSerial = false;
    public bool error_ReceiveSensor = false, error_GetKey = false, error_SerialNotCorrect = false;
    public bool productCheckComplete = false, commandPostNoticePanelOn = false;
    public bool contentsStart = false;
    public string shortSerial = null, longSerial = null;
    public ContentsDataManager.ContentsInfo passContentInfo;
    public GameObject nowPage;
    public string lastSelectName;
    public List<GameObject> BulletList = new List<GameObject>();
    public event Action<GameObject> PassOnClickEvent;
    public event Action<string> PassOnArcadeEvent;
    public event Action<int> DetectionEvent;
    /// <summary>
    /// Both collections compare keys ignoring case, so "ab12" and "AB12" share one entry.
    /// </summary>
    public HashSet<string> usbInstalledCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, string> usbInstalledVersions =
    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public Vector2 contentPosition = Vector2.zero;

    /// <summary>
    /// The names are written as JSON with single-quoted strings, a form that Newtonsoft's token
    /// parsing accepts.
    /// </summary>
    public readonly string defaultGame = @"
        [
            { 'name': 'ZEROING' },
            { 'name': 'TARGET' },
            { 'name': 'CRIMINAL TARGET' },
            { 'name': 'HOSTAGE TARGET' },
            { 'name': 'SHOT TIMER' },
            { 'name': 'FLIPFLOP' },
            { 'name': 'COMMAND I' },
            { 'name': 'ZEROING I' },
            { 'name': 'AIMING' },
            { 'name': 'FENTADOR' },
            { 'name': '10M AIRPISTOL TRAINING' },
            { 'name': 'TRAINING I(SLAVE)' },
            { 'name': 'TRAINING I(MASTER)' },
            { 'name': 'TRAINING II(SLAVE)' },
            { 'name': 'TRAINING II(MASTER)' },
            { 'name': 'VIRTUAL SWAT' },
            { 'name': 'FLY HUNTING II DEMO' },
            { 'name': 'T500' }
        ]";
    public bool bIsRunLauncher = false;
    public bool isCommandPostRun = false;
    public string cpTabSelect;
    /// <summary>
    /// When set, OnApplicationQuit stops this coroutine and marks the USB check as finished.
    /// </summary>
    private Coroutine netcheckCor = null;

    [SerializeField]
    PathManager pathManager;

    [SerializeField]
    FolderManager folderManager;

    [SerializeField]
    public int couponCount;
    public bool hasEventCoupon;
    public int shopCouponCount;

    /// <summary>
    /// Returns the tmpQr value from the text between the first and second '?'; for example,
    /// "x?a=1&amp;tmpQr=abc" gives "abc". A pair whose value holds another '=' splits into three
    /// parts and is skipped. No '?' or no match gives null, and no URL decoding is done.
    /// </summary>
    public static string ExtractTmpQr(string uri)
    {
        string[] parts = uri.Split('?');
        if (parts.Length < 2) return null;

        string[] queryParams = parts[1].Split('&');

        foreach (var param in queryParams)
        {
            string[] keyValue = param.Split('=');
            if (keyValue.Length == 2 && keyValue[0] == "tmpQr")
            {
                return keyValue[1];
            }
        }

        return null;
    }

    public static bool UriQRCheck(string uri)
    {
        if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            return false;

        Uri parsedUri = new Uri(uri);
        string query = parsedUri.Query;

        if (string.IsNullOrEmpty(query) || !query.Contains("tmpQr="))
            return false;

        var queryParams = query.TrimStart('?').Split('&');
        foreach (var param in queryParams)
        {
            var kv = param.Split('=');
            if (kv.Length == 2 && kv[0] == "tmpQr" && !string.IsNullOrEmpty(kv[1]))
                return true;
        }

        return false;
    }


    /// <summary>
    /// Order matters here: the duplicate check returns before any subscription, so a destroyed copy
    /// never hooks SerialManager. SetPath and FolderCheck also run before the folder copy, which
    /// reads PathManager.Instance.folderOutput.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        selectOS = SELECTOS.PC;

        // Serial touches and keypad presses go into OnClickEvent and OnArcadePush, the same entry
        // points that Update uses for mouse and keyboard, so both sources obey the loading-overlay
        // block.
        SerialManager.Instance.DetectionEvent += SendDetectionEvent;
        SerialManager.Instance.SetCallbackTouchEnded(new SerialManager.OnCallbackTouch(OnClickEvent));
        SerialManager.Instance.SetCallbackKeypadBegan(new SerialManager.OnCallbackKeypad(OnArcadePush));
        Bullet = Resources.Load<GameObject>(@"Prefabs/Bullet/Bullet");

        pathManager.SetPath();
        folderManager.FolderCheck();

        // For builds whose identifier is neither of the two listed, an existing output folder at
        // the fixed path is copied into PathManager.Instance.folderOutput; CopyAllToFolderOutput
        // refuses a source equal to or containing the destination.
        if (Application.identifier != "com.fentador.callemex_beta" && Application.identifier != "com.fentador.smtbeta")
        {
            if (Directory.Exists("C:\\FentaDor\\Fentador\\Launcher\\Output"))
            {
                CopyAllToFolderOutput(@"C:\FentaDor\Fentador\Launcher\Output");
            }
        }

        LogManager.SetLogPath();
        LogManager.CreateLogFile();
        Debug.Log("Launcher Start");
        LogManager.WriteLog("Launcher Start");

        // Keeps the display awake, requests a 1080x1920 full-screen mode and keeps the app running
        // while its window is unfocused.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        Screen.SetResolution(1080, 1920, true);
        Application.runInBackground = true;

        alwaysOnTop.BringWindowToTop();

        PC_Regist.RegisterSelfToStartup();

        UtilManager.Instance.GetUtilBin();

        // Configuration loading waits inside this coroutine until SerialManager reports a usable
        // serial state.
        StartCoroutine(CheckConfigFile());
        FileManager.Instance.DeleteNotFileDownload();

    }
    /// <summary>
    /// Polls mouse and keyboard once per frame and turns them into the string codes passed to
    /// OnArcadePush, or into screen points for OnClickEvent.
    /// </summary>
    private void Update()
    {
        // On the press frame GetMouseButton is also true, so the else-if chain only records the
        // start point then. The drag test begins on the next frame, and every release clears the
        // drag flag.
        if (Input.GetMouseButtonDown(0))
        {
            // 마우스 버튼 다운 시작
            isTouchDown = true;
            touchStartPosition = Input.mousePosition;
            isDragging = false;
        }
        else if (Input.GetMouseButton(0))
        {
            // 마우스 버튼을 누르고 있는 동안 이동 거리 체크
            if (Vector2.Distance(touchStartPosition, Input.mousePosition) >= dragThreshold)
            {
                isDragging = true;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isTouchDown = false;

            // 드래그가 아니면 클릭으로 처리
            if (!isDragging)
            {
                // Mouse clicks pass isMouse true, so OnClickEvent skips the y shift used for
                // serial touches and sends an event only when a UI object is hit.
                OnClickEvent(Input.mousePosition.x, Input.mousePosition.y, true);
            }
            else
            {
                Debug.Log("드래그 완료: onClick 무시");
            }

            isDragging = false;
        }

        // 위쪽 화살표
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            OnArcadePush("U");
            // Key down schedules the first repeat initialDelay away; the else branch then fires
            // only when the key is held past that time, and it schedules the next repeat at
            // repeatRate.
            nextUpTime = Time.time + initialDelay;
        }
        else if (Input.GetKey(KeyCode.UpArrow) && Time.time >= nextUpTime)
        {
            OnArcadePush("U");
            nextUpTime = Time.time + repeatRate;
        }

        // 아래쪽 화살표
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            OnArcadePush("D");
            nextDownTime = Time.time + initialDelay;
        }
        else if (Input.GetKey(KeyCode.DownArrow) && Time.time >= nextDownTime)
        {
            OnArcadePush("D");
            nextDownTime = Time.time + repeatRate;
        }

        // 왼쪽 화살표
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnArcadePush("L");
            nextLeftTime = Time.time + initialDelay;
        }
        else if (Input.GetKey(KeyCode.LeftArrow) && Time.time >= nextLeftTime)
        {
            OnArcadePush("L");
            nextLeftTime = Time.time + repeatRate;
        }

        // 오른쪽 화살표
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnArcadePush("R");
            nextRightTime = Time.time + initialDelay;
        }
        else if (Input.GetKey(KeyCode.RightArrow) && Time.time >= nextRightTime)
        {
            OnArcadePush("R");
            nextRightTime = Time.time + repeatRate;
        }

        // Enter 및 키패드 Enter
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // Return and keypad Enter both send S once per press; these keys and the ones below
            // have no repeat.
            OnArcadePush("S");
        }

        // 기타 키 입력들 (연발 없음 - 버튼 입력은 연속 입력 방지)
        if (Input.GetKeyDown(KeyCode.LeftControl)) OnArcadePush("M");
        if (Input.GetKeyDown(KeyCode.Space)) OnArcadePush("SPACE");
        if (Input.GetKeyDown(KeyCode.Backspace)) OnArcadePush("BACKSPACE");

        // Top-row and keypad digits map to the same NUM_n code, so either key fires it once per
        // press.
        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) OnArcadePush("NUM_1");
        if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) OnArcadePush("NUM_2");
        if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) OnArcadePush("NUM_3");
        if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4)) OnArcadePush("NUM_4");
        if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5)) OnArcadePush("NUM_5");
        if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6)) OnArcadePush("NUM_6");
        if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7)) OnArcadePush("NUM_7");
        if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8)) OnArcadePush("NUM_8");
        if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9)) OnArcadePush("NUM_9");
        if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0)) OnArcadePush("NUM_0");
        if (Input.GetKeyDown(KeyCode.Delete)) OnArcadePush("DELETE");
    }
    /// <summary>
    /// Casts a zero-length 2D ray at the point, which reports a collider overlapping it. When
    /// nothing is hit, the string "NULL" is returned rather than null, so callers compare names
    /// only.
    /// </summary>
    public static string GetObjName(Vector3 worldpos)
    {
        Vector2 wp = worldpos;
        RaycastHit2D hit = Physics2D.Raycast(wp, Vector2.zero, 0f);

        if (hit)
        {
            if(hit.collider == null )
                return "NULL";
            return hit.collider.gameObject.name;
        }
        return "NULL";
    }

    /// <summary>
    /// Fits a highlight around a button: it grows by fWidth and fHeight, and its local position
    /// shifts left by half the width and up by half the height. With the defaults, a 200x80 button
    /// at (100,50) gives a 212x92 highlight at (94,56).
    /// </summary>
    public static void ButtonSelected(GameObject Img_ButtonSelect, GameObject Btn_Obj, float fWidth = 12f, float fHeight = 12f)
    {
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition = new Vector2(Btn_Obj.GetComponent<RectTransform>().transform.localPosition.x - fWidth / 2, Btn_Obj.GetComponent<RectTransform>().transform.localPosition.y + fHeight / 2);
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localScale = Btn_Obj.GetComponent<RectTransform>().transform.localScale;
        Img_ButtonSelect.GetComponent<RectTransform>().sizeDelta = new Vector2(Btn_Obj.GetComponent<RectTransform>().sizeDelta.x + fWidth, Btn_Obj.GetComponent<RectTransform>().sizeDelta.y + fHeight);
    }

    /// <summary>
    /// Instantiates the Bullet prefab loaded in Awake under Parent, records it in BulletList for
    /// ClearBullet, and places it at worldpos while keeping its own z.
    /// </summary>
    public GameObject CreateBullet(Transform Parent, Vector3 worldpos)
    {
        GameObject copyObject = Instantiate(Bullet);
        BulletList.Add(copyObject);
        copyObject.GetComponent<Image>().sprite = Resources.Load<Sprite>(@"Image/Bullet/Bullet");
        copyObject.transform.SetParent(Parent, false);

        float tempmo = SettingManager.setting.nMoSize;
        // Scale is shotPointSize*0.02*32/nMoSize: shotPointSize 50 with nMoSize 32 gives 1.0, and
        // nMoSize 64 halves it to 0.5. Because this is float division, an nMoSize of 0 gives an
        // infinite scale rather than an exception.
        float scaleMo = 32 / tempmo;

        float scale = (SettingManager.setting.shotPointSize * 0.02f) * scaleMo;

        copyObject.transform.localScale = new Vector3(scale, scale, scale);
        copyObject.GetComponent<RectTransform>().position = new Vector3(worldpos.x, worldpos.y, copyObject.GetComponent<RectTransform>().position.z);

        // The prefab needs a child named BulletEffect; Find returns null otherwise, and the next
        // member access throws.
        copyObject.transform.Find("BulletEffect").gameObject.SetActive(true);
        copyObject.transform.Find("BulletEffect").GetComponent<Animator>().Play("BulletEffect");

        return copyObject;
    }

    /// <summary>
    /// Converts the world point back to a screen point with Camera.main and raycasts the first
    /// Canvas found, which is then cached. GraphicRaycaster sorts hits front-most first, so
    /// results[0] is the top UI element; the method returns null when nothing is hit.
    /// </summary>
    public GameObject GetUIObj(Vector3 worldpos)
    {
        if (canvas == null)
            canvas = FindObjectOfType<Canvas>();

        GraphicRaycaster gr = canvas.GetComponent<GraphicRaycaster>();
        PointerEventData p = new PointerEventData(null);

        List<RaycastResult> results = new List<RaycastResult>();
        p.position = Camera.main.WorldToScreenPoint(worldpos);

        gr.Raycast(p, results);

        if (results.Count == 0)
            return null;

        return results[0].gameObject;

    }

    /// <summary>
    /// Loads Config/&lt;path without .json&gt; from Resources, strips trailing zero bytes and
    /// passes the rest to LibAES256.ReadText. A missing asset, or any exception from ReadText,
    /// yields null.
    /// </summary>
    public static string LoadResourceTextfile(string path, bool notEncryption = true)
    {

        string resourcePath = "Config/" + path.Replace(".json", "");
        TextAsset textAsset = Resources.Load<TextAsset>(resourcePath);

        if (textAsset == null)
        {
            Debug.LogError("리소스 파일이 없습니다: " + resourcePath);
            return null;
        }

        byte[] readByte = textAsset.bytes;


        // 끝에 있는 불필요한 0x00 바이트 제거
        int length = readByte.Length - 1;
        // length ends at the last non-zero index, so bytes [x, y, 0, 0] stop at index 1 and two
        // bytes are kept. The loop stops at index 0, so an all-zero array keeps its first byte. An
        // empty array leaves length at -1 and skips the trim.
        while (length > 0 && readByte[length] == 0x00)
        {
            length--;
        }
        if (length < readByte.Length - 1)
        {
            readByte = readByte.Take(length + 1).ToArray();
        }

        try
        {
            return LibAES256.Instance.ReadText(readByte);
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Fades an Image's alpha in steps of fFade = 1/255/fSeconds, waiting fFade seconds between
    /// steps. For 0.5 s a step is about 0.0078, so alpha needs about 128 steps, each lasting at
    /// least one frame. The fade stops quietly if Obj is destroyed partway; otherwise it either
    /// destroys Obj or resets alpha to 1 and deactivates it.
    /// </summary>
    public static IEnumerator FadeOutCoroutine(GameObject Obj, float fSeconds, bool bDestroy = true)
    {
        float fFade = 1f / 255 / fSeconds;
        Color color;
        do
        {
            yield return new WaitForSeconds(fFade);
            if (Obj == null)
                yield break;

            color = Obj.GetComponent<Image>().color;
            color.a -= fFade;
            Obj.GetComponent<Image>().color = color;
        }
        while (0 < color.a);

        if (bDestroy)
        {
            Destroy(Obj);
        }
        else
        {
            color.a = 1;
            Obj.GetComponent<Image>().color = color;
            Obj.SetActive(false);
        }
    }

    /// <summary>
    /// The hit test runs before the bullet is created, so the new bullet is never the returned
    /// target; the bullet then fades over 0.5 s and is destroyed.
    /// </summary>
    public GameObject BulletCreateSearchTarget(Vector3 worldpos, GameObject gameObject)
    {
        GameObject temp = GetUIObj(worldpos);

        GameObject go = CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(Global.FadeOutCoroutine(go, .5f));
        return temp;
    }

    /// <summary>
    /// Same as BulletCreateSearchTarget, except the bullet stays until ClearBullet destroys it.
    /// </summary>
    public GameObject BulletCreateNotDestorySearchTarget(Vector3 worldpos, GameObject gameObject)
    {
        GameObject temp = GetUIObj(worldpos);

        GameObject go = CreateBullet(gameObject.transform, worldpos);

        return temp;
    }

    /// <summary>
    /// Destroys every tracked bullet and empties the list.
    /// </summary>
    public void ClearBullet()
    {
        foreach (GameObject bullet in BulletList)
        {
            Destroy(bullet);
        }
        BulletList.RemoveAll(x => true);
    }


    /// <summary>
    /// Polls every 0.1 s until SerialManager reports the sensor connected. There is no timeout, so
    /// a caller yielding on it waits until that happens.
    /// </summary>
    public IEnumerator WaitingSensorConnect()
    {
        while (true)
        {
            if (SerialManager.Instance.isSensorConnect == false)
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            if (SerialManager.Instance.isSensorConnect == true)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Same polling as WaitingSensorConnect, applied to isGetSerialKey.
    /// </summary>
    public IEnumerator WaitingGetSensorKey()
    {
        while (true)
        {
            if (SerialManager.Instance.isGetSerialKey == false )
            {
                yield return new WaitForSeconds(0.1f);
                continue;
            }
            if (SerialManager.Instance.isGetSerialKey == true)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Serial touches (isMouse false) get Screen.height added to y before conversion; for example,
    /// y = -300 on a 1920-high screen becomes 1620. Input is dropped while the loading overlay is
    /// active. Mouse input invokes PassOnClickEvent only for a UI hit. Serial input always stamps a
    /// fading bullet on nowPage and invokes the event with the hit object, which may be null.
    /// </summary>
    public void OnClickEvent(float pointx, float pointy, bool isMouse = false)
    {
        Vector2 touchPos = new Vector3(pointx, pointy);

        if (isMouse == false)
        {
            touchPos.y += Screen.height;
        }
        Vector3 wp = Camera.main.ScreenToWorldPoint(touchPos);
        wp.z = 0;


        if(loading.gameObject.activeSelf == true)
        {
            return;
        }

        // 클릭 대상 불러오기
        if (isMouse)
        {
            var temp = GetUIObj(wp);
            if (temp != null)
            {
                PassOnClickEvent?.Invoke(temp);
                return;
            }
        }
        else
        {
            // 불릿 찍어주기
            PassOnClickEvent?.Invoke(BulletCreateSearchTarget(wp, nowPage));
        }
    }
    /// <summary>
    /// Forwards the key code string unchanged to PassOnArcadeEvent subscribers unless the loading
    /// overlay is showing.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (loading.gameObject.activeSelf == true)
        {
            return;
        }
        PassOnArcadeEvent?.Invoke(keys);
    }

    /// <summary>
    /// Polls every frame until one of four conditions holds: a serial key was received, isOldSerial
    /// is set with the serial connected, the serial error is skipped, or isOldSerial is set with
    /// error_GetKey. Config and startup coroutines then start, and the utility version check runs
    /// only when isInternet is set. ERRORCODE_500 for an incorrect serial takes precedence over
    /// ERRORCODE_300 for a skipped one.
    /// </summary>
    private IEnumerator CheckConfigFile()
    {
        WaitForSeconds wait = new WaitForSeconds(0.01f);
        while (true)
        {
            if (SerialManager.Instance.isGetSerialKey
                || (SerialManager.Instance.isOldSerial && SerialManager.Instance.isSerialConnect)
                || Instance.skipErrorSerial
                || (SerialManager.Instance.isOldSerial && Instance.error_GetKey))
            {
                break;
            }
            yield return null;
        }

        ConfigManager.Instance.AllConfigSet();
        StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
        StartCoroutine(StartUpManager.Instance.NewMathDllSearch());
        UtilManager.Instance.RefreshLocalUtilStatus();
        if (Instance.isInternet == true)
        {
            StartCoroutine(StartUpManager.Instance.UtilVerCheck());
        }
        if (Instance.error_SerialNotCorrect)
        {
            ErrorPanel.Instance.ErrorTextSet(Global.ErrorCode.ERRORCODE_500);
            ErrorPanel.Instance.ErrorSetActive(true);
        }
        else if (Instance.skipErrorSerial)
        {
            ErrorPanel.Instance.ErrorTextSet(Global.ErrorCode.ERRORCODE_300);
            ErrorPanel.Instance.ErrorSetActive(true);
        }
    }

    /// <summary>
    /// _appHasFocus starts false, so the first focus gain after bIsRunLauncher is set triggers a
    /// reconnect; repeated reports of the same state are ignored.
    /// </summary>
    bool _appHasFocus;
    bool _isContentsLoadingChecking = false; // 중복 실행 방지 플래그

    /// <summary>
    /// Does nothing until bIsRunLauncher is true. Losing focus disconnects the serial port.
    /// Regaining focus reconnects it, shows the loading overlay through
    /// SafeStartContentsLoadingCheck and clears contentsStart.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (bIsRunLauncher == false) return;

        if (focus == true)
        {
            if (_appHasFocus) return;          // 중복 호출 방지
            _appHasFocus = true;
            LogManager.WriteLog("Launcher Serial Reconnect");
            SerialManager.Instance.SafeReconnect();
            SafeStartContentsLoadingCheck();   // 중복 실행 방지 시작
            Instance.contentsStart = false;
        }
        else
        {
            if (!_appHasFocus) return;         // 중복 호출 방지
            _appHasFocus = false;
            LogManager.WriteLog("Launcher Serial Disconnect");
            SerialManager.Instance.Disconnect();
        }
    }

    private Coroutine _contentsLoadingCheckCo;

    /// <summary>
    /// The flag blocks a second start while the wrapper runs. If a handle remains while the flag is
    /// clear, that coroutine is stopped before a new one replaces it.
    /// </summary>
    void SafeStartContentsLoadingCheck()
    {
        if (_isContentsLoadingChecking) // 이미 실행 중이면 무시
        {
            Debug.Log("[Global] ContentsLoadingCheck already running, skip");
            return;
        }

        // 이미 코루틴이 예약/실행 중인지 또 한 번 확인 (추가 안전망)
        if (_contentsLoadingCheckCo != null)
        {
            StopCoroutine(_contentsLoadingCheckCo);
            _contentsLoadingCheckCo = null;
        }

        _contentsLoadingCheckCo = StartCoroutine(ContentsLoadingCheckWrapper());
    }

    /// <summary>
    /// Sets the flag before yielding, then clears the flag and the handle in finally, so
    /// SafeStartContentsLoadingCheck accepts a new start once the check ends.
    /// </summary>
    IEnumerator ContentsLoadingCheckWrapper()
    {
        _isContentsLoadingChecking = true;
        try
        {
            yield return StartCoroutine(IfContentsLoadingCheck());
        }
        finally
        {
            _isContentsLoadingChecking = false;
            _contentsLoadingCheckCo = null;
        }
    }

    

    /// <summary>
    /// Stops the network check if it is running, disconnects serial, ends the Wi-Fi search loop and
    /// deletes the files directly inside temporaryCachePath; subfolders stay because only GetFiles
    /// is enumerated.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (netcheckCor != null)
        {
            StopCoroutine(netcheckCor);
            USBConnectCheck.Instance.windowsUsbCheckFinished = true;
        }

        SerialManager.Instance.Disconnect();
        WifiManager.wifiSerachRoop = false;
        DirectoryInfo directory = new DirectoryInfo(Application.temporaryCachePath);
        foreach (FileInfo file in directory.GetFiles())
        {
            file.Delete();
        }

        LogManager.WriteLog("Launcher End");
    }

    /// <summary>
    /// Relays SerialManager's detection value to this class's DetectionEvent subscribers.
    /// </summary>
    private void SendDetectionEvent(int obj)
    {
        DetectionEvent?.Invoke(obj);
    }

    /// <summary>
    /// Does not switch the locale at call time. It subscribes a handler that selects localeCode
    /// when LocalizationManager raises LoadCompleteEvent, and does nothing if there is no
    /// LocalizationManager instance.
    /// </summary>
    public void SetLanguage(string localeCode)
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.LoadCompleteEvent += () =>
            {
                LocalizationSettings.SelectedLocale =
                LocalizationSettings.AvailableLocales.GetLocale(localeCode);
            };
        }
    }

    /// <summary>
    /// _loadingSeq counts overlay requests; _loadingOwner holds the token of the newest request,
    /// the only one allowed to hide the overlay.
    /// </summary>
    private int _loadingSeq;
    private int _loadingOwner;

    /// <summary>
    /// Moves the overlay to the last sibling of the first Canvas so it draws over other UI, shows
    /// it, and hands out a new token; any caller holding an older token loses ownership.
    /// </summary>
    private int ShowLoadingUI()
    {
        if (canvas == null) canvas = FindObjectOfType<Canvas>();

        // 딱 1번만 부모의 마지막 자식으로
        loading.transform.SetParent(canvas.transform);
        loading.transform.SetAsLastSibling();
        loading.gameObject.SetActive(true);

        // 오너쉽 바꾸기: 새 코루틴이 들어오면 이전 코루틴은 텍스트 내림 책임 포기
        _loadingOwner = ++_loadingSeq;
        return _loadingOwner;
    }

    /// <summary>
    /// Stale tokens return without hiding. For example, A shows the overlay (token 1) and then B
    /// shows it (token 2). A's wait sees the owner change and ends, so HideLoadingUI(1) does
    /// nothing. B later hides the overlay and returns it under util.
    /// </summary>
    private void HideLoadingUI(int token)
    {
        if (_loadingOwner != token) return;

        loading.gameObject.SetActive(false);
        loading.transform.SetParent(util.transform); // 원래 위치/부모로 복귀
    }

    /// <summary>
    /// Waits until ready returns true, another caller takes the overlay, or the timeout passed to
    /// RotateUntil runs out; a null ready ends only on ownership loss or timeout. Hiding sits in
    /// finally so it runs when the wait ends.
    /// </summary>
    public IEnumerator ShowLoadingUntil(System.Func<bool> ready, float timeout = 60f)
    {
        int token = ShowLoadingUI();
        try
        {
            yield return StartCoroutine(loading.RotateUntil(() =>
                (_loadingOwner != token) || (ready?.Invoke() == true), timeout));
        }
        finally
        {
            HideLoadingUI(token);
        }
    }

    /// <summary>
    /// The predicate stays false until another caller takes ownership, so the end depends on sec,
    /// which is passed where ShowLoadingUntil passes its timeout.
    /// </summary>
    public IEnumerator ShowLoadingFor(float sec)
    {
        int token = ShowLoadingUI();
        yield return StartCoroutine(loading.RotateUntil(() => (_loadingOwner != token), sec));
        HideLoadingUI(token);
    }

    /// <summary>
    /// Both methods return a fresh 3-second ShowLoadingFor iterator, which does nothing until a
    /// caller runs it as a coroutine.
    /// </summary>
    public IEnumerator IfContentsLoadingCheck()
    {
        return ShowLoadingFor(3f);
    }

    public IEnumerator ContentsLoadingEnd()
    {
        return ShowLoadingFor(3f);
    }

    /// <summary>
    /// Copies the whole tree under sourceFolder into PathManager.Instance.folderOutput, overwriting
    /// by default. An empty source, a missing source or an empty destination only logs and returns.
    /// Paths are normalized and compared ignoring case. Copying is refused when the paths are equal
    /// or the destination lies inside the source, because the recursion would otherwise reach its
    /// own output.
    /// </summary>
    public static void CopyAllToFolderOutput(string sourceFolder, bool overwrite = true)
    {
        if (string.IsNullOrEmpty(sourceFolder))
        {
            Debug.LogError("[CopyAllToFolderOutput] sourceFolder가 비어있습니다.");
            return;
        }

        if (!Directory.Exists(sourceFolder))
        {
            Debug.LogWarning($"[CopyAllToFolderOutput] 원본 폴더가 없습니다: {sourceFolder}");
            return;
        }

        string destinationFolder = PathManager.Instance.folderOutput;

        if (string.IsNullOrEmpty(destinationFolder))
        {
            Debug.LogError("[CopyAllToFolderOutput] PathManager.Instance.folderOutput 이 비어있습니다.");
            return;
        }

        // 대상 폴더 보장
        Directory.CreateDirectory(destinationFolder);

        // 원본/대상 경로 정규화 (슬래시/백슬래시, 대소문자, 끝 슬래시 차이 등)
        string srcFull = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar);
        string dstFull = Path.GetFullPath(destinationFolder).TrimEnd(Path.DirectorySeparatorChar);

        // 같은 폴더면 무의미 + 자기자신 하위로 밀어넣기 방지
        if (string.Equals(srcFull, dstFull, StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogWarning("[CopyAllToFolderOutput] 원본과 대상 폴더가 같습니다. 작업을 중단합니다.");
            return;
        }
        // Appending the separator keeps sibling folders apart: with source C:\A, C:\A\B is refused
        // but C:\AB is allowed.
        if (dstFull.StartsWith(srcFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogError("[CopyAllToFolderOutput] 대상 폴더가 원본 폴더의 하위 경로입니다. 복사할 수 없습니다.");
            return;
        }

        // src를 기준으로 재귀 복사 (src의 상대 구조 그대로 dst 아래에 재현)
        CopyDirectoryRecursively(srcFull, dstFull, overwrite);

        Debug.Log($"[CopyAllToFolderOutput] 완료: {srcFull} → {dstFull}");
    }

    /// <summary>
    /// Copies files first, then recurses into each subfolder, creating every folder, including
    /// empty ones. A failed file is logged and skipped. A failure while listing a folder logs once
    /// and abandons that folder's remaining contents, while its sibling folders still copy.
    /// </summary>
    private static void CopyDirectoryRecursively(string srcDir, string dstDir, bool overwrite)
    {
        try
        {
            // 새 하위 폴더도 생성됨
            Directory.CreateDirectory(dstDir);

            // 현재 폴더 내 파일들
            foreach (string srcFile in Directory.GetFiles(srcDir))
            {
                string dstFile = Path.Combine(dstDir, Path.GetFileName(srcFile));
                try
                {
                    // 혹시 모르니 파일 자체의 상대경로가 중첩될 여지를 막음 (보수적)
                    Directory.CreateDirectory(Path.GetDirectoryName(dstFile));
                    File.Copy(srcFile, dstFile, overwrite);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[CopyAllToFolderOutput] 파일 복사 실패: {srcFile} -> {dstFile} / {ex.Message}");
                }
            }

            // 하위 폴더 재귀
            foreach (string subDir in Directory.GetDirectories(srcDir))
            {
                string child = Path.Combine(dstDir, Path.GetFileName(subDir));
                CopyDirectoryRecursively(subDir, child, overwrite);
            }
        }
        catch (Exception dirEx)
        {
            Debug.LogError($"[CopyAllToFolderOutput] 디렉터리 복사 실패: {srcDir} -> {dstDir} / {dirEx.Message}");
        }
    }

    /// <summary>
    /// Coroutine form of the copy with progress reporting. It first lists all files with an
    /// explicit stack, then copies one file per frame and reports copied/total after each one,
    /// counting failed copies too. Only folders that contain files are recreated, and an empty
    /// source reports no progress at all.
    /// </summary>
    public static IEnumerator CopyAllToFolderOutputAsync(string sourceFolder, bool overwrite, Action<float> onProgress = null)
    {
        if (string.IsNullOrEmpty(sourceFolder) || !Directory.Exists(sourceFolder))
        {
            Debug.LogError("[CopyAllToFolderOutputAsync] 유효하지 않은 sourceFolder");
            yield break;
        }

        string dstFolder = PathManager.Instance.folderOutput;
        if (string.IsNullOrEmpty(dstFolder))
        {
            Debug.LogError("[CopyAllToFolderOutputAsync] folderOutput 비어있음");
            yield break;
        }

        string srcFull = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar);
        string dstFull = Path.GetFullPath(dstFolder).TrimEnd(Path.DirectorySeparatorChar);

        if (string.Equals(srcFull, dstFull, StringComparison.OrdinalIgnoreCase) ||
            dstFull.StartsWith(srcFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogError("[CopyAllToFolderOutputAsync] 원본=대상 또는 대상이 원본 하위 경로");
            yield break;
        }

        Directory.CreateDirectory(dstFull);

        // 1) 파일 목록 수집 (폴더 열기/탐색 시점은 한 번에 끝내서 I/O 최소화)
        List<string> files = new List<string>();
        // Depth-first walk; a folder that cannot be listed is logged and its subtree is skipped.
        Stack<string> stack = new Stack<string>();
        stack.Push(srcFull);

        while (stack.Count > 0)
        {
            string cur = stack.Pop();
            try
            {
                foreach (var f in Directory.GetFiles(cur))
                    files.Add(f);
                foreach (var d in Directory.GetDirectories(cur))
                    stack.Push(d);
            }
            catch (Exception ex)
            {
                // 읽기 불가 디렉터리 등은 로그만 남기고 넘어감
                Debug.LogWarning($"[CopyAllToFolderOutputAsync] 열기 실패: {cur} / {ex.Message}");
            }
        }

        int total = files.Count;
        int copied = 0;

        // 2) 파일 복사 (한 프레임에 I/O 몰리지 않도록 프레임당 1건 복사 후 yield)
        foreach (var absSrc in files)
        {
            // 상대경로 계산: srcFull를 기반으로
            string rel = absSrc.Substring(srcFull.Length).TrimStart(Path.DirectorySeparatorChar);
            // Every collected path starts with srcFull because the walk began there, so cutting
            // that prefix gives the relative path: C:\S\a\b.txt becomes a\b.txt under dstFull.
            string dstPath = Path.Combine(dstFull, rel);

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
                File.Copy(absSrc, dstPath, overwrite);
            }
            catch (Exception ex)
            {
                Debug.LogError($"[CopyAllToFolderOutputAsync] 파일 복사 실패: {absSrc} -> {dstPath} / {ex.Message}");
            }

            copied++;
            // Progress is a fraction from 0 to 1; for example, 3 of 12 files gives 0.25.
            onProgress?.Invoke(total > 0 ? (float)copied / total : 1f);

            yield return null; // 프레임당 1파일 = 버벅임 최소
        }

        Debug.Log($"[CopyAllToFolderOutputAsync] 완료: {srcFull} → {dstFull} (총 {total}개)");
    }
    /// <summary>
    /// Applies IsDirectoryEmpty to PathManager.Instance.folderOutput.
    /// </summary>
    public static bool IsOutputEmpty(bool recursive = false)
    {
        return IsDirectoryEmpty(PathManager.Instance.folderOutput, recursive);
    }

    /// <summary>
    /// A null, empty or missing path counts as empty. Non-recursive mode tests for any top-level
    /// entry, and recursive mode tests for any file or folder at any depth, so an empty subfolder
    /// makes both modes report not empty.
    /// </summary>
    public static bool IsDirectoryEmpty(string path, bool recursive = false)
    {
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
        {
            // 경로가 없으면 비어있는 것으로 간주
            return true;
        }

        if (!recursive)
        {
            // 최상위 항목(파일/폴더) 존재 여부만 확인
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }
        else
        {
            // 하위 파일 존재 여부
            bool hasFiles = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Any();
            // 하위 폴더 존재 여부
            bool hasDirs = Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories).Any();
            return !(hasFiles || hasDirs);
        }
    }
}
