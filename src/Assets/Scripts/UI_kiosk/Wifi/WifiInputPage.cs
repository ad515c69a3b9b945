/*
 * Runs a Wi-Fi password entry panel. Input comes from an on-screen keyboard that is driven by
 * clicks or arcade directions (L/R/U/D/S), or from a two-button Cancel/Confirm mode used when
 * KeyboardManager reports a physical keyboard. Clicks, arcade select and the physical-mode buttons
 * all go to OnKeyPressed. It either changes layout or shift state and redraws labels and visuals,
 * or resolves the key to text and feeds it, one character at a time, to a HangulComposer whose
 * Text is copied into the input field. Label drawing and text output both read the shared layout,
 * lastAlpha and shiftMode state. Awake caches keys and sprites, OnEnable resets input, picks a
 * mode and subscribes to keyboard events, and OnDisable removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WifiInputPage : MonoBehaviour
{
    [Header("Input target (CustomInputField only)")]
    [SerializeField] private CustomInputField customInputField;

    [Header("Keyboard root (all KeyButton children)")]
    [SerializeField] private Transform keyboardRoot;

    [Header("Focus highlight (single box RectTransform)")]
    [SerializeField] private RectTransform focusHighlight;

    [SerializeField] private GameObject wifiLoginBackground;
    [SerializeField] private WifiSetupPage wifiSetupPage;
    // ===== Shift / Symbol (built-in) =====
    private enum ShiftMode { Off, Locked }

    /// <summary>
    /// Symbol is entered from either alphabet layout and is left back to whichever alphabet
    /// lastAlpha holds.
    /// </summary>
    private enum Layout { Eng, Kor, Symbol }

    private ShiftMode shiftMode = ShiftMode.Off;


    [Header("Shift visuals")]
    [SerializeField] private Image shiftIconImage;                 // SHIFT 버튼 안의 아이콘(Image) 넣기
    [SerializeField] private string shiftDefaultResourcePath = "Image/Icon/Shift";
    [SerializeField] private string shiftLockResourcePath = "Image/Icon/shift_lock";

    [SerializeField] private Color shiftColorNormal = Color.white;
    [SerializeField] private Color shiftColorInSymbol = new Color(0.6f, 0.6f, 0.6f, 1f); // 어둡게(선택)

    private Sprite shiftDefaultSprite;
    private Sprite shiftLockSprite;
    private Graphic shiftGraphic;

    private KeyButton focusedKey;
    private List<KeyButton> keys = new List<KeyButton>();
    private Layout layout = Layout.Eng;
    /// <summary>
    /// Only the language keys update this, never the symbol toggle, so leaving Symbol returns to
    /// the alphabet that was in use before it.
    /// </summary>
    private Layout lastAlpha = Layout.Eng; // ABC 누르면 되돌릴 알파 모드
    /// <summary>
    /// The composer holds the text that counts: after every edit the field's text is overwritten
    /// from composer.Text, so anything written into the field by other means is lost on the next
    /// key.
    /// </summary>
    private HangulComposer composer = new HangulComposer();

    /// <summary>
    /// RefreshLabels leaves the labels of these keyIds alone, matching them without regard to case;
    /// the symbol toggle's text is still written separately by UpdateSymbolToggleLabel.
    /// </summary>
    private static readonly HashSet<string> FuncKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
        "SHIFT","LANG","SPACE","BACK","ENTER","OK","ABC","#+=", "SYM", "1/#", "123"
    };

    // keyId -> 초성(한글 라벨)
    private static readonly Dictionary<string, string> KorLabelsByKeyId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        { "A", "ㅁ" }, { "B", "ㅠ" }, { "C", "ㅊ" }, { "D", "ㅇ" }, { "E", "ㄷ" }, { "F", "ㄹ" }, { "G", "ㅎ" }, { "H", "ㅗ" }, { "I", "ㅑ" }, { "J", "ㅓ" },
        { "K", "ㅏ" }, { "L", "ㅣ" }, { "M", "ㅡ" }, { "N", "ㅜ" }, { "O", "ㅐ" }, { "P", "ㅔ" }, { "Q", "ㅂ" }, { "R", "ㄱ" }, { "S", "ㄴ" }, { "T", "ㅅ" },
        { "U", "ㅕ" }, { "V", "ㅍ" }, { "W", "ㅈ" }, { "X", "ㅌ" }, { "Y", "ㅛ" }, { "Z", "ㅋ" }
    };

    // Shift 시 표시/출력 매핑
    private static readonly Dictionary<string, string> JamoShift = new Dictionary<string, string>
    {
        { "ㅂ", "ㅃ" }, { "ㅈ", "ㅉ" }, { "ㄷ", "ㄸ" }, { "ㄱ", "ㄲ" }, { "ㅅ", "ㅆ" },
        { "ㅐ", "ㅒ" }, { "ㅔ", "ㅖ" }
    };

    /// <summary>
    /// In the Symbol layout the digit row and letter keys produce these characters; a key not
    /// listed keeps its id as both label and output. The lookup ignores case, so "a" and "A" both
    /// give "?".
    /// </summary>
    private static readonly Dictionary<string, string> SymByKeyId =
    new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
    {
        // 숫자줄
        {"1","!"},{"2","@"},{"3","#"},{"4","$"},{"5","%"},{"6","^"},{"7","&"},{"8","*"},{"9","("},{"0",")"},

        // 4~5줄(ASCII 키캡용)
        {"A","?"},{"B",":"},{"C",";"},{"D","|"},{"E","\\"},
        {"F","+"},{"G","-"},{"H","/"},{"I","{"},{"J","}"},
        {"K","~"},{"L","`"},{"M","'"},{"N","\""},{"O","_"},
        {"P","="},{"Q","<"},{"R",">"},{"S","["},{"T","]"},
        {"U","₩"},{"V","€"},{"W","¥"},{"X","※"},{"Y",","},{"Z","."}
    };


    // ====== Symbol layout toggle (#+= <-> abc) ======
    private KeyButton symbolToggleKey;   // keyId가 "#+=" 또는 "SYM" 등으로 잡히는 버튼
    /// <summary>
    /// Set once by CacheSpecialKeys from the first toggle key found.
    /// </summary>
    private TMP_Text symbolToggleText;   // 그 버튼의 TMP 텍스트

    [SerializeField] private TextMeshProUGUI wifiNameText;//저장된 와이파이 이름
    [SerializeField] private Image wifiSignalImg;//와이파이 신호 세기
    public string wifiName, wifiSignal;//와이파이 이름, 신호 세기
    /// <summary>
    /// Five signal sprites loaded from Resources by index 0–4, either in Awake or lazily by
    /// GetWifiInfo if that runs first.
    /// </summary>
    Sprite[] wifiSignalStrength = null;
    [SerializeField] private GameObject wifiSetupBackButton;
    [SerializeField] private GameObject wifiBottom;

    /// <summary>
    /// Falls back to this object's transform as the keyboard root. Inactive keys are collected too,
    /// so keys hidden at start still get labels and take part in focus moves.
    /// </summary>
    void Awake()
    {
        if (!keyboardRoot) keyboardRoot = transform;
        keys.AddRange(keyboardRoot.GetComponentsInChildren<KeyButton>(true));
        foreach (var k in keys) k.SetOwner(this);

        //와이파이 신호 강도 이미지 로드
        string wifiSignalUrl = "Image/Icon/WifiSignal";
        // GetWifiInfo may already have filled the array, so it is loaded only once.
        if (wifiSignalStrength == null)
        {
            wifiSignalStrength = new Sprite[5];
            for (int i = 0; i < 5; i++)
            {
                wifiSignalStrength[i] = Resources.Load<Sprite>($"{wifiSignalUrl}/{i}");
            }
        }

        // Both caches search the keys list, so they must run after it is filled above.
        CacheShiftVisual();
        CacheSpecialKeys();
    }

    // ===== 물리 키보드 감지 =====
    private bool usePhysicalKeyboard = false;
    [Header("Physical Keyboard Mode")]
    [SerializeField] private GameObject wifiButtons; // Cancel/Confirm 버튼 그룹
    [SerializeField] private GameObject cancelButtonFocus; // Cancel 포커스 표시
    [SerializeField] private GameObject confirmButtonFocus; // Confirm 포커스 표시

    [Header("Physical Keyboard Mode - Size Adjustment")]
    [SerializeField] private RectTransform wifiConnectRect; // WifiConnect 전체 RectTransform

    private int physicalModeButtonIndex = 0; // 0 = Cancel, 1 = Confirm
    private bool isInitialized = false; // 초기화 완료 플래그

    /// <summary>
    /// Every enable empties the composer and the field, so a reopened panel starts blank. Layout
    /// and shift state are not reset, so the panel reopens in the layout last used.
    /// </summary>
    void OnEnable()
    {
        // 입력 초기화
        composer.Clear();
        // 🔥 라벨 갱신 → 숫자 재적용
        RefreshLabels();
        customInputField.text = "";
        UpdateAllModeVisuals();
        // Without a KeyboardManager the page stays in on-screen keyboard mode and gets no
        // mode-switch events.
        usePhysicalKeyboard = false;


        // 키보드 감지 시작
        if (KeyboardManager.Instance != null)
        {
            KeyboardManager.Instance.StartKeyboardMonitoring();

            // ★ 실제 키 입력 기준으로 물리 키보드 사용 여부 판단
            usePhysicalKeyboard = !KeyboardManager.Instance.ShouldShowCustomKeyboard();

            // 기존 핸들러 제거 후 재등록
            KeyboardManager.Instance.OnPhysicalKeyboardDetected -= OnPhysicalKeyboardDetected;
            // Removing the handler before adding it keeps one subscription even if OnEnable runs
            // twice without OnDisable in between.
            KeyboardManager.Instance.OnPhysicalKeyboardDetected += OnPhysicalKeyboardDetected;

            KeyboardManager.Instance.OnDeviceDisconnected -= OnDeviceDisconnected;
            KeyboardManager.Instance.OnDeviceDisconnected += OnDeviceDisconnected;
        }

        // ===== 물리 키보드 모드: 가상 키보드 숨기고 Cancel/Confirm 버튼 표시 =====
        if (usePhysicalKeyboard)
        {
            // Physical mode hides the on-screen keys and their highlight; input then comes only
            // through the Cancel/Confirm focus handling.
            if (keyboardRoot != null) keyboardRoot.gameObject.SetActive(false);
            if (focusHighlight != null) focusHighlight.gameObject.SetActive(false);
            if (wifiButtons != null) wifiButtons.SetActive(true);
            // 높이 조정: 물리 키보드 모드 → 667
            if (wifiConnectRect != null)
            {
                // sizeDelta is a struct, so it is copied, changed and assigned back; only the
                // height changes and the width is kept.
                Vector2 sizeDelta = wifiConnectRect.sizeDelta;
                wifiConnectRect.sizeDelta = new Vector2(sizeDelta.x, 667f);
            }

            // 초기 포커스: Cancel (왼쪽)
            physicalModeButtonIndex = 0;
            // Focus always starts on Cancel, so a stray Select does not submit.
            UpdatePhysicalModeButtonFocus();
            Debug.Log("[WifiInputPage] Physical keyboard mode - Wifi Buttons visible, height 667");
        }
        else
        {
            if (wifiButtons != null) wifiButtons.SetActive(false);
            // ===== 자체 키보드 모드: Wifi Buttons 숨기고 자체 키보드 표시 =====
            if (wifiConnectRect != null)
            {
                Vector2 sizeDelta = wifiConnectRect.sizeDelta;
                wifiConnectRect.sizeDelta = new Vector2(sizeDelta.x, 567f);
            }

            if (keyboardRoot != null) keyboardRoot.gameObject.SetActive(true);
            // The highlight is not shown directly in this branch; Focus makes it visible while
            // placing it on the first key.
            if (keys.Count > 0) Focus(keys[0]);
            Debug.Log("[WifiInputPage] Custom keyboard mode - Wifi Buttons hidden, height 567");
        }

        // Set last because OnEnable sizes the rect itself; from here on,
        // SetPhysicalModeButtonsVisible may resize it through AdjustWifiConnectSize.
        isInitialized = true;
    }

    /// <summary>
    /// Acts only on a switch from on-screen to physical mode, so repeated detection events do
    /// nothing. The height change goes through SetPhysicalModeButtonsVisible and happens only once
    /// isInitialized is set.
    /// </summary>
    private void OnPhysicalKeyboardDetected()
    {
        if (usePhysicalKeyboard) return; // 이미 물리 키보드 모드

        usePhysicalKeyboard = true;
        Debug.Log("[WifiInputPage] Physical keyboard detected - switching mode");

        // 가상 키보드 숨김
        if (keyboardRoot != null) keyboardRoot.gameObject.SetActive(false);
        if (focusHighlight != null) focusHighlight.gameObject.SetActive(false);

        // Cancel/Confirm 버튼 표시
        SetPhysicalModeButtonsVisible(true);

        // 초기 포커스: Cancel
        physicalModeButtonIndex = 0;
        UpdatePhysicalModeButtonFocus();
    }

    /// <summary>
    /// Exactly one of the two focus frames is shown: index 0 shows Cancel, anything else shows
    /// Confirm.
    /// </summary>
    private void UpdatePhysicalModeButtonFocus()
    {
        if (cancelButtonFocus != null)
            cancelButtonFocus.SetActive(physicalModeButtonIndex == 0);

        if (confirmButtonFocus != null)
            confirmButtonFocus.SetActive(physicalModeButtonIndex == 1);

        Debug.Log($"[WifiInputPage] Physical mode focus: {(physicalModeButtonIndex == 0 ? "Cancel" : "Confirm")}");
    }

    /// <summary>
    /// Hiding also turns off both focus frames, so neither shows when the buttons come back before
    /// a focus update.
    /// </summary>
    private void SetPhysicalModeButtonsVisible(bool visible)
    {
        if (wifiButtons != null)
            wifiButtons.SetActive(visible);

        if (!visible)
        {
            if (cancelButtonFocus != null) cancelButtonFocus.SetActive(false);
            if (confirmButtonFocus != null) confirmButtonFocus.SetActive(false);
        }

        // 높이 조정
        if (isInitialized)
        {
            // Skipped while isInitialized is false, i.e. before OnEnable has finished or after
            // OnDisable.
            AdjustWifiConnectSize(visible);
        }

        Debug.Log($"[WifiInputPage] Physical mode - Wifi Buttons (Cancel/Confirm): {visible}");
    }

    /// <summary>
    /// WifiConnect의 높이를 조정합니다.
    /// </summary>
    /// <param name="isPhysicalMode">물리 키보드 모드 여부</param>
    private void AdjustWifiConnectSize(bool isPhysicalMode)
    {
        if (wifiConnectRect == null) return;

        if (isPhysicalMode)
        {
            // 물리 키보드 모드: 높이 667
            wifiConnectRect.sizeDelta = new Vector2(wifiConnectRect.sizeDelta.x, 667f);
            Debug.Log("[WifiInputPage] Height set to 667 (physical keyboard mode)");
        }
        else
        {
            // 서브 키보드 모드: 높이 567
            wifiConnectRect.sizeDelta = new Vector2(wifiConnectRect.sizeDelta.x, 567f);
            Debug.Log("[WifiInputPage] Height set to 567 (custom keyboard mode)");
        }
    }


    /// <summary>
    /// Switches back only when the page is in physical mode and the manager no longer reports a
    /// physical key. Focus then restarts at the first key rather than at the key focused before the
    /// switch.
    /// </summary>
    private void OnDeviceDisconnected()
    {
        if (!usePhysicalKeyboard) return;

        // ★ 물리 키보드가 아직 감지된 상태면 모드 전환하지 않음 (포커스 이동으로 인한 오탐 방지)
        if (KeyboardManager.Instance != null && KeyboardManager.Instance.PhysicalKeyDetected)
        {
            Debug.Log("[WifiInputPage] Device disconnected but physical keyboard still detected");
            return;
        }

        usePhysicalKeyboard = false;
        Debug.Log("[WifiInputPage] Device disconnected - switching to custom keyboard mode");

        // ★ Cancel/Confirm 버튼 숨김
        SetPhysicalModeButtonsVisible(false);

        // 가상 키보드 표시
        if (keyboardRoot != null) keyboardRoot.gameObject.SetActive(true);
        if (focusHighlight != null) focusHighlight.gameObject.SetActive(true);

        // 첫 키로 포커스
        if (keys.Count > 0) Focus(keys[0]);
    }

    /// <summary>
    /// Tells the setup page first, then stops monitoring and resets physical-key detection so the
    /// next OnEnable decides the mode afresh. The keyboard root is made active again so it is
    /// visible by default.
    /// </summary>
    void OnDisable()
    {
        if (wifiSetupPage != null)
        {
            wifiSetupPage.OnInputPanelClosed();
        }

        // ★★★ 키보드 감지 핸들러 해제 ★★★
        if (KeyboardManager.Instance != null)
        {
            KeyboardManager.Instance.OnPhysicalKeyboardDetected -= OnPhysicalKeyboardDetected;
            KeyboardManager.Instance.OnDeviceDisconnected -= OnDeviceDisconnected;
            KeyboardManager.Instance.StopKeyboardMonitoring();
            KeyboardManager.Instance.ForceResetPhysicalKeyDetection();
        }

        // 가상 키보드 복원
        if (keyboardRoot != null) keyboardRoot.gameObject.SetActive(true);

        isInitialized = false;
    }

    // 입력 처리 (언어, 숫자, 저장 등)
    // ================================
    // Arcade 조작 (키 클릭 & 화살표 이동)
    // ================================
    public void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (targetObj == null) return;

        // ── 버튼 이름으로 키 확인 (CLOSE, ENTER, 숫자 등)
        string btnName = targetObj.name;

        // Close 버튼 처리
        if (btnName.Contains("Close") || btnName.Contains("close"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            OnKeyPressed("CLOSE");
            return;
        }

        // Enter/Ok 버튼 처리
        if (btnName.Contains("Enter") || btnName.Contains("Ok") || btnName.Contains("OK"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            OnKeyPressed("ENTER");
            return;
        }

        // KeyButton 컴포넌트 확인
        var key = targetObj.GetComponent<KeyButton>();
        // A click on a child label or image resolves to the KeyButton on its parent.
        if (key == null)
            key = targetObj.GetComponentInParent<KeyButton>();

        if (key != null && !string.IsNullOrEmpty(key.keyId))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            // Focus moves to the clicked key before the press, so arcade navigation carries on
            // from there.
            Focus(key);
            OnKeyPressed(key.keyId);
        }
    }

    /// <summary>
    /// Shows the network name and maps the exact strings "Strong", "Fair", "Weak" and "Very Weak"
    /// to sprite indices 4, 3, 2 and 1. Any other value, including null, leaves the previous sprite
    /// in place.
    /// </summary>
    public void GetWifiInfo(string passWifiName, string passWifiSignal)
    {
        if(wifiSignalStrength == null)
        {
            string wifiSignalUrl = "Image/Icon/WifiSignal";
            wifiSignalStrength = new Sprite[5];

            for (int i = 0; i < 5; i++)
            {
                wifiSignalStrength[i] = Resources.Load<Sprite>($"{wifiSignalUrl}/{i}");
            }
        }

        wifiName = passWifiName;
        wifiSignal = passWifiSignal;

        if (wifiNameText != null)
            wifiNameText.text = wifiName;

        if (wifiSignalImg != null)
        {
            switch (wifiSignal)
            {
                case "Strong":
                    wifiSignalImg.sprite = wifiSignalStrength[4];
                    break;

                case "Fair":
                    wifiSignalImg.sprite = wifiSignalStrength[3];
                    break;

                case "Weak":
                    wifiSignalImg.sprite = wifiSignalStrength[2];
                    break;

                case "Very Weak":
                    wifiSignalImg.sprite = wifiSignalStrength[1];
                    break;
            }
        }
    }

    /// <summary>
    /// Arcade letters are matched without regard to case. In physical mode only L, R and S act, and
    /// U and D are ignored. In on-screen mode the four directions move focus and S presses the
    /// focused key.
    /// </summary>
    public void Global_PassOnArcadeEvent(string key)
    {
        if (string.IsNullOrEmpty(key)) return;

        // 물리 키보드 모드: 2버튼(Cancel/Confirm) 조작
        if (usePhysicalKeyboard)
        {
            var k = key.ToUpperInvariant();
            switch (k)
            {
                case "L":
                    // 포커스가 Confirm(1)에 있으면 Cancel(0)으로, 이미 Cancel(0)이면 그대로
                    if (physicalModeButtonIndex == 0)
                    {
                        // Focus is already on Cancel, so nothing is redrawn.
                        return;
                    }
                    physicalModeButtonIndex = 0;
                    UpdatePhysicalModeButtonFocus();
                    break;

                case "R":
                    // 포커스가 Cancel(0)에 있으면 Confirm(1)으로, 이미 Confirm(1)이면 그대로
                    if (physicalModeButtonIndex == 1)
                    {
                        return;
                    }
                    physicalModeButtonIndex = 1;
                    UpdatePhysicalModeButtonFocus();
                    break;

                case "S":
                    // Select - 버튼 클릭
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (physicalModeButtonIndex == 0)
                    {
                        Debug.Log("[WifiInputPage] Physical mode - Cancel selected");
                        OnKeyPressed("CLOSE");
                    }
                    else
                    {
                        Debug.Log("[WifiInputPage] Physical mode - Confirm selected");
                        OnKeyPressed("ENTER");
                    }
                    break;
            }
            // Returning here keeps physical mode from ever reaching the on-screen keyboard
            // handling below.
            return;
        }

        // 자체 키보드 모드: 기존 동작
        var key2 = key.ToUpperInvariant();
        switch (key2)
        {
            case "L": MoveFocus(Vector2.left); break;
            case "R": MoveFocus(Vector2.right); break;
            case "U": MoveFocus(Vector2.up); break;
            case "D": MoveFocus(Vector2.down); break;
            case "S":
                {
                    // Select: 현재 포커스된 키를 누름
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (focusedKey != null)
                    {
                        Debug.Log($"[Arcade] Select → {focusedKey.keyId}");
                        OnKeyPressed(focusedKey.keyId);
                    }
                    else
                    {
                        Debug.LogWarning("[Arcade] 포커스된 키 없음");
                    }
                    break;
                }
            default:
                Debug.Log($"[Arcade] Unknown input: {key}");
                break;
        }
    }

    /// <summary>
    /// Command ids are matched in upper case, and every other id goes to ResolveOutput in its raw
    /// form, so a fallback output keeps the original casing. Layout commands commit the composer
    /// first, so a half-built syllable is finished rather than continued in another layout.
    /// </summary>
    public void OnKeyPressed(string keyIdRaw)
    {
        if (string.IsNullOrEmpty(keyIdRaw))
        {
            Debug.LogWarning("[WifiInputPage] OnKeyPressed called with EMPTY keyId!");
            return;
        }

        Debug.Log($"[WifiInputPage] Key pressed: {keyIdRaw}, Layout={layout}, ShiftMode={shiftMode}");

        string raw = keyIdRaw;
        string key = keyIdRaw.ToUpperInvariant();
        //키보드 전환
        switch (key)
        {
            case "SHIFT":
                // The symbol table has no shifted forms, and entering Symbol already forces shift
                // Off.
                if (layout == Layout.Symbol)
                {
                    Debug.Log("[WifiInputPage] SHIFT ignored in Symbol layout.");
                    return;
                }
                shiftMode = (shiftMode == ShiftMode.Locked) ? ShiftMode.Off : ShiftMode.Locked;
                RefreshLabels();
                UpdateAllModeVisuals();
                return;

            // All three ids act as a toggle rather than selecting a layout: "KOR" pressed while in
            // Kor switches to Eng. From Symbol they return to lastAlpha without toggling, e.g. Kor
            // → Symbol → LANG gives Kor.
            case "LANG":
            case "ENG":
            case "KOR":
                composer.CommitCurrent();
                if (customInputField) customInputField.text = composer.Text;

                // ✅ ABC(Eng) 상태에서 누르면 KOR로
                if (layout == Layout.Eng)
                {
                    layout = Layout.Kor;
                    lastAlpha = Layout.Kor;
                }
                // ✅ KOR 상태에서 누르면 ABC(Eng)로
                else if (layout == Layout.Kor)
                {
                    layout = Layout.Eng;
                    lastAlpha = Layout.Eng;
                }
                // ✅ Symbol 상태에서는 마지막 알파 모드로 복귀
                else
                {
                    layout = lastAlpha;
                }
                RefreshLabels();
                UpdateAllModeVisuals();
                return;

            // From Eng or Kor these enter Symbol with shift forced off; from Symbol they return to
            // lastAlpha. For example, Kor → 123 → Symbol, then 123 again → Kor.
            case "#+=":
            case "SYM":
            case "1/#":
            case "123":
                // ✅ 숫자 토글은 “마지막 ABC 모드(lastAlpha)” 기준으로만 토글
                composer.CommitCurrent();
                if (customInputField) customInputField.text = composer.Text;

                if (layout != Layout.Symbol)
                {
                    // ✅ Symbol(숫자)로 들어갈 때는 Shift 무조건 OFF
                    shiftMode = ShiftMode.Off;
                    layout = Layout.Symbol;   // ✅ lastAlpha 건드리지 않음 (ABC 배열 유지)
                }
                else
                {
                    layout = lastAlpha;
                }

                RefreshLabels();
                UpdateAllModeVisuals();
                return;

            // Always goes to lastAlpha, which may be Kor; in an alphabet layout the layout stays
            // the same, but the pending syllable is still committed.
            case "ABC":
                composer.CommitCurrent();
                if (customInputField) customInputField.text = composer.Text;
                layout = lastAlpha;
                RefreshLabels();
                UpdateAllModeVisuals();
                return;


            case "SPACE":
                Append(" ");
                return;

            case "BACK":
                Backspace();
                return;

            // Passes the field's current text to the login without committing the composer first,
            // unlike OK. It then hides this panel, which runs OnDisable, and hides the background.
            case "ENTER":
                wifiSetupPage.LoginProcess(wifiName, customInputField.text);
                this.gameObject.SetActive(false);
                wifiLoginBackground.gameObject.SetActive(false);
                return;

            // Commits the composer and submits the field but keeps the panel open.
            case "OK":
                Submit();
                return;

            // Closes without a login attempt; OnDisable still notifies the setup page.
            case "CLOSE":
                this.gameObject.SetActive(false);
                wifiLoginBackground.gameObject.SetActive(false);
                return;
        }
        // 일반 출력
        string outText = ResolveOutput(raw);
        if (!string.IsNullOrEmpty(outText))
        {
            Debug.Log($"[WifiInputPage] Output text: {outText}");
            Append(outText);
        }
    }

    private bool IsShifted()
    {
        return shiftMode == ShiftMode.Locked;
    }

    // ==== 라벨 갱신 ====
    void RefreshLabels()
    {
        foreach (var k in keys)
        {
            var tmp = k.GetComponent<TMP_Text>();
            if (!tmp) continue;

            tmp.richText = false;

            // A key with no id becomes "", which is not a function key; GetLabelForKey returns ""
            // for it in every layout, so its label is cleared.
            string id = string.IsNullOrEmpty(k.keyId) ? "" : k.keyId.ToUpperInvariant();
            if (FuncKeys.Contains(id)) continue;

            tmp.text = GetLabelForKey(id);
        }

        UpdateSymbolToggleLabel();
    }



    /// <summary>
    /// Follows the same rules as ResolveOutput, so a label shows what the key will type. One
    /// difference: in Eng a key that is not a letter shows its id, while ResolveOutput types
    /// nothing unless the key is a digit. For example, in Kor with shift locked, Q shows ㅃ.
    /// </summary>
    string GetLabelForKey(string id)
    {
        bool shifted = IsShifted();

        // ✅ Symbol 모드 라벨
        if (layout == Layout.Symbol)
        {
            if (SymByKeyId.TryGetValue(id, out var ch))
                return ch;
            return id; // SPACE/BACK 같은 기능키는 원래 라벨 유지
        }

        // 한글
        if (layout == Layout.Kor)
        {
            if (id.Length == 1 && char.IsDigit(id[0]))
                return id;

            if (KorLabelsByKeyId.TryGetValue(id, out var jamo))
            {
                if (shifted && JamoShift.ContainsKey(jamo))
                    return JamoShift[jamo];
                return jamo;
            }
            return id;
        }

        // 영문
        if (id.Length == 1 && char.IsLetter(id[0]))
        {
            // For example, id "Q" shows "q" with shift Off and "Q" with shift Locked.
            return shifted ? id.ToUpperInvariant() : id.ToLowerInvariant();
        }

        return id; // 기능키
    }




    /// <summary>
    /// Returns the text a non-command key types in the current layout. In Symbol and Kor, an id
    /// without a table entry is typed as its original keyId; in Eng, anything but a single letter
    /// or digit returns null. For example, "a" in Eng with shift Locked gives "A".
    /// </summary>
    string ResolveOutput(string keyId)
    {
        bool shifted = IsShifted();
        string id = keyId.ToUpperInvariant(); // ✅ (선언 + 대입) 한 번만

        // ✅ Symbol 입력은 Hangul 끄고 바로 출력
        if (layout == Layout.Symbol)
        {
            if (SymByKeyId.TryGetValue(id, out var ch))
                return ch; // ✅ "~" "?" 같은 특수문자 그대로 출력
            // An id with no symbol entry, such as a punctuation key, is typed as its own keyId.
            return keyId; // SPACE/BACK 같은 기능키는 그 외에서 처리
        }

        // ✅ 영문(ABC)이면 조합/한글화 다 끄고 abc 그대로 출력
        if (layout == Layout.Eng)
        {
            if (id.Length == 1 && char.IsLetter(id[0]))
                return shifted ? id.ToUpperInvariant() : id.ToLowerInvariant();

            // 숫자도 그냥 그대로
            if (id.Length == 1 && char.IsDigit(id[0]))
                return id;

            return null;
        }

        // ===== 아래는 Kor 입력만 처리 =====
        if (id.Length == 1 && char.IsDigit(id[0]))
            return id;

        // Digits were already handled above, so only letter ids get here; with shift Locked, Q
        // gives ㅃ, while A gives ㅁ either way.
        if (KorLabelsByKeyId.TryGetValue(id, out var jamo))
        {
            if (shifted && JamoShift.TryGetValue(jamo, out var sj))
                return sj;
            return jamo;
        }

        // Ids with no jamo are typed unchanged, in their original case.
        return keyId;
    }



    /// <summary>
    /// Every character goes through the composer, in Eng and Symbol too, so the composer decides
    /// whether it joins a syllable. The field's text is then replaced as a whole.
    /// </summary>
    void Append(string s)
    {
        if (customInputField == null || string.IsNullOrEmpty(s)) return;


        foreach (char ch in s)
        {
            // 🔥 한글 자모(ㄱ~ㅣ) + 완성형 한글(AC00~D7A3)
            composer.Input(ch);
        }

        customInputField.text = composer.Text;
    }


    /// <summary>
    /// What one press removes is decided by the composer, and the field is then refreshed from its
    /// text.
    /// </summary>
    void Backspace()
    {
        if (customInputField == null) return;
        composer.Backspace();
        customInputField.text = composer.Text;
    }

    /// <summary>
    /// Committing first makes the field hold finished text before Submit runs.
    /// </summary>
    void Submit()
    {
        if (customInputField == null) return;
        composer.CommitCurrent();
        customInputField.text = composer.Text;
        customInputField.Submit();
    }


    /// <summary>
    /// With no focused key, focus first goes to the first key. A candidate must lie strictly in the
    /// requested direction. The score weights vertical offset by 1000 and adds the squared
    /// distance, so a key in the same row wins. For example, moving right from (0,0), a key at
    /// (50,0) scores 2500, but a key at (10,20) scores 20500. Positions are world positions, and
    /// keys that are currently inactive are not filtered out.
    /// </summary>
    void MoveFocus(Vector2 dir)
    {
        if (focusedKey == null && keys.Count > 0) Focus(keys[0]);
        if (focusedKey == null) { Debug.Log("[Arcade] 이동할 키 없음"); return; }

        var curPos = (Vector2)focusedKey.transform.position;
        KeyButton best = null; float bestScore = float.MaxValue;

        foreach (var cand in keys)
        {
            if (cand == focusedKey) continue;
            var delta = (Vector2)cand.transform.position - curPos;

            if (dir == Vector2.up && delta.y <= 0) continue;
            if (dir == Vector2.down && delta.y >= 0) continue;
            if (dir == Vector2.left && delta.x >= 0) continue;
            if (dir == Vector2.right && delta.x <= 0) continue;

            float score = Mathf.Abs(delta.y) * 1000f + delta.sqrMagnitude;
            if (score < bestScore) { bestScore = score; best = cand; }
        }

        if (best != null)
        {
            Focus(best);
            Debug.Log($"[Arcade] Focus moved → {best.keyId}");
        }
        else
        {
            Debug.Log("[Arcade] 이동할 수 있는 키 없음");
        }
    }

    /// <summary>
    /// The highlight is reparented into the key so it follows and covers that key. Stretched
    /// anchors with 12.5 offsets on every side make it 25 units wider and taller than the key.
    /// </summary>
    void Focus(KeyButton k)
    {
        if (k == null) return;

        if (focusHighlight != null)
        {
            focusHighlight.SetParent(k.transform, false);

            // ⬇️ 부모 키보다 사방 12.5씩 크게
            var rt = focusHighlight;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(-12.5f, -12.5f);
            rt.offsetMax = new Vector2(12.5f, 12.5f);

            // 맨 뒤로(항상 위에 그리기)
            rt.SetAsLastSibling();
            rt.gameObject.SetActive(true);
        }

        focusedKey = k;
        Debug.Log($"[WifiInputPage] Focus → {k.keyId}");
    }

    /// <summary>
    /// A serialized icon is used as it is. Otherwise the first Image under the SHIFT key is used,
    /// which can be the key's own Image, skipping the highlight if it sits there. This must run
    /// after Awake fills the keys list.
    /// </summary>
    void CacheShiftVisual()
    {
        // 리소스 로드
        if (shiftDefaultSprite == null)
            shiftDefaultSprite = Resources.Load<Sprite>(shiftDefaultResourcePath);

        if (shiftLockSprite == null)
            shiftLockSprite = Resources.Load<Sprite>(shiftLockResourcePath);

        // keys 리스트에서 SHIFT keyId 찾기 (대소문자 무시)
        if (shiftIconImage == null)
        {
            var shiftKey = keys.Find(k => string.Equals(k.keyId, "SHIFT", System.StringComparison.OrdinalIgnoreCase));
            if (shiftKey != null)
            {
                var imgs = shiftKey.GetComponentsInChildren<Image>(true);
                foreach (var img in imgs)
                {
                    if (focusHighlight != null && img.transform == focusHighlight.transform) continue;
                    shiftIconImage = img;
                    break;
                }
            }
        }

        // The same Graphic gets its color tinted by UpdateShiftColorByLayout.
        shiftGraphic = shiftIconImage;

        // A default sprite is set only when the icon has none, so a sprite assigned in the scene
        // is kept.
        if (shiftIconImage != null && shiftDefaultSprite != null && shiftIconImage.sprite == null)
            shiftIconImage.sprite = shiftDefaultSprite;
    }


    /// <summary>
    /// Runs its search only once. The first key whose id matches any toggle id, ABC included,
    /// becomes the only key whose text UpdateSymbolToggleLabel rewrites.
    /// </summary>
    void CacheSpecialKeys()
    {
        if (symbolToggleKey != null) return;

        // Symbol 토글 버튼 찾기 (#+= / SYM / 1/# / 123 / ABC)
        symbolToggleKey = keys.Find(k =>
            k != null &&
            (
                string.Equals(k.keyId, "#+=", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "SYM", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "1/#", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "123", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(k.keyId, "ABC", StringComparison.OrdinalIgnoreCase)
            )
        );

        if (symbolToggleKey != null)
            symbolToggleText = symbolToggleKey.GetComponent<TMP_Text>();
    }

    /// <summary>
    /// Shows the lock sprite when Locked and the default sprite otherwise; a sprite that failed to
    /// load leaves the current image unchanged.
    /// </summary>
    void UpdateShiftVisual()
    {
        if (shiftIconImage == null) return;

        if (shiftMode == ShiftMode.Locked)
        {
            if (shiftLockSprite != null)
                shiftIconImage.sprite = shiftLockSprite;
            return;
        }

        if (shiftDefaultSprite != null)
            shiftIconImage.sprite = shiftDefaultSprite;

    }

    /// <summary>
    /// The icon is greyed in Symbol because SHIFT presses are ignored there.
    /// </summary>
    void UpdateShiftColorByLayout()
    {
        if (shiftGraphic == null) return;

        // Symbol에서는 색상만 살짝 바꾸고, Resources는 이미 교체되어 있음
        shiftGraphic.color = (layout == Layout.Symbol) ? shiftColorInSymbol : shiftColorNormal;
    }

    /// <summary>
    /// The text switches between "abc" and "#+=" whichever toggle id the key actually has, so its
    /// label shows the layout a press leads to.
    /// </summary>
    void UpdateSymbolToggleLabel()
    {
        if (symbolToggleText == null) return;

        symbolToggleText.richText = false;

        // Symbol 레이아웃일 때: abc
        // 아니면: #+=
        symbolToggleText.text = (layout == Layout.Symbol) ? "abc" : "#+=";
    }

    /// <summary>
    /// Called after every mode change, so the shift icon, its tint and the toggle label stay in
    /// line with shiftMode and layout.
    /// </summary>
    void UpdateAllModeVisuals()
    {
        UpdateShiftVisual();
        UpdateShiftColorByLayout();
        UpdateSymbolToggleLabel();
    }
}
