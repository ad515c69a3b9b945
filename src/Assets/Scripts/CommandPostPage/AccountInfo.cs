/*
 * Drives the account-information screen. Each time it is enabled, it copies the member id,
 * nickname and nation from the helper, shows the id and nickname, draws a QR code for the member
 * page, and redraws the coupon line from cached values and again after a server refresh. Input
 * comes as clicks through OnClickEvent or as arcade key strings through OnArcadePush, and both
 * hand off to NoticePanel while it is open. One SELECTTAB value, arcadeSelect, holds the focused
 * button; ButtonFocus lights that button and ButtonSelect carries out its action. The unregister
 * path opens the notice panel, and the panel's UnregiEvent, subscribed in OnEnable and removed in
 * OnDisable, hides this screen.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class AccountInfo : MonoBehaviour
{
    /// <summary>
    /// Shown when Home is selected, while settingCollection is hidden at the same time.
    /// </summary>
    [SerializeField] private GameObject commandpostCollection;
    [SerializeField] private GameObject settingCollection;
    [SerializeField] private TextMeshProUGUI id;
    [SerializeField] private TextMeshProUGUI nickName;
    [SerializeField] private TextMeshProUGUI couponText;
    [SerializeField] private GameObject idObj;
    [SerializeField] private GameObject nickNameObj;
    [SerializeField] private GameObject nationalityObj;
    [SerializeField] private GameObject couponsObj;       // 쿠폰 UI 전체
    [SerializeField] private GameObject PointObj;
    [SerializeField] private GameObject backBtn;
    [SerializeField] private GameObject homeBtn;
    [SerializeField] private GameObject unregiBtn;        // 등록해제 버튼
    [SerializeField] private Image qrImage;               // ★ QR 코드 이미지
    [SerializeField] private AccountInfoHelper accountInfoHelper;

    /// <summary>
    /// Copied from accountInfoHelper on each enable; only mb_id and mb_nick reach the UI.
    /// </summary>
    private string mb_nation;
    private string mb_id;
    private string mb_nick;

    /// <summary>
    /// Buttons the arcade cursor can rest on: L/R keys move between Back and Home, and U/D keys
    /// reach UnRegi.
    /// </summary>
    private enum SELECTTAB
    {
        UnRegi,     // 등록해제
        Back,       // 뒤로가기
        Home        // 커맨드포스트로 이동
    }

    /// <summary>
    /// Current cursor; OnEnable resets it to Back, so the screen opens focused on the back button.
    /// </summary>
    SELECTTAB arcadeSelect = SELECTTAB.Back;

    void OnEnable()
    {
        Debug.Log("[AccountInfo] OnEnable Start");

        // Read again on every enable, so helper changes appear the next time the screen opens.
        mb_nation = accountInfoHelper.mb_nation;
        mb_id = accountInfoHelper.mb_id;
        mb_nick = accountInfoHelper.mb_nick;

        // Subscribing here and unsubscribing in OnDisable keeps a single handler per enable; an
        // unregister raised by the notice panel then closes this screen.
        NoticePanel.Instance.UnregiEvent += Instance_UnregiEvent;
        id.text = mb_id;
        nickName.text = mb_nick;

        // ★ 마이페이지 QR 생성
        string url = "https://device-portal.example/shop/mypage.php";
        // The helper builds a sprite of the member page address at size 260.
        qrImage.sprite = accountInfoHelper.GenerateQRCode_Image(url, 260);
        arcadeSelect = SELECTTAB.Back;
        // Clears all three highlights before lighting Back, so no highlight from a previous visit
        // remains.
        AllFocusOff();
        backBtn.GetComponent<ButtonEvent>().OnFocusEnter();

        // 먼저 UI를 갱신하고 쿠폰 정보 업데이트
        UpdateCouponUI();
        // The cached coupon values are drawn first so the line is filled during the request; the
        // coroutine redraws once the server answers.
        StartCoroutine(RefreshCouponAndUpdateUI());
    }

    /// <summary>
    /// 서버에서 최신 쿠폰 정보를 받아온 후 UI 갱신
    /// </summary>
    IEnumerator RefreshCouponAndUpdateUI()
    {
        Debug.Log("[AccountInfo] RefreshCouponAndUpdateUI Start");
        
        // If the start-up manager or its product service is missing, the cached Global counts are
        // used unchanged.
        if (StartUpManager.Instance != null && StartUpManager.Instance.productService != null)
        {
            // 서버에서 최신 쿠폰 정보 받아오기
            yield return StartCoroutine(StartUpManager.Instance.productService.StartGetAllCoupons());
            Debug.Log($"[AccountInfo] Coupon refresh completed - couponCount: {Global.Instance.couponCount}, hasEventCoupon: {Global.Instance.hasEventCoupon}");
        }
        else
        {
            Debug.LogWarning("[AccountInfo] ProductService not available, using cached coupon count");
        }
        

        // Runs on both branches, so the UI is redrawn even when no request was made.
        UpdateCouponUI();
    }

    /// <summary>
    /// 저장된 쿠폰 개수에 따라 UI 갱신
    /// </summary>
    private void UpdateCouponUI()
    {
        // Shown when any source has coupons: numbered coupons, shop coupons, or the single event
        // coupon flag.
        if (Global.Instance.couponCount > 0 || Global.Instance.hasEventCoupon || Global.Instance.shopCouponCount > 0)
        {
            // Example: couponCount 2, shopCouponCount 1 and hasEventCoupon true give 2 + 1 + 1 =
            // 4.
            int displayCoupons = Global.Instance.couponCount;
            displayCoupons += Global.Instance.shopCouponCount;
            if (Global.Instance.hasEventCoupon)
                displayCoupons += 1; // 깜짝 할인 쿠폰 포함

            string language = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

            // The localized CouponCount entry from the AccountInfo table serves as the format
            // string, and its placeholder receives the total.
            couponText.text = string.Format(
                LocalizationSettings.StringDatabase.GetLocalizedString(
                    "AccountInfo", "CouponCount"
                ),
                displayCoupons
            );
            
            couponsObj.SetActive(true);
            Debug.Log($"[AccountInfo] CouponUI updated - count: {displayCoupons}");
        }
        else
        {
            // With no coupons from any source, the whole coupon block is hidden instead of showing
            // zero.
            couponsObj.SetActive(false);
            Debug.Log("[AccountInfo] No coupons available, hiding coupon UI");
        }
    }

    void OnDisable()
    {
        NoticePanel.Instance.UnregiEvent -= Instance_UnregiEvent;
    }

    /// <summary>
    /// Hiding this object also runs OnDisable, which removes this handler.
    /// </summary>
    private void Instance_UnregiEvent()
    {
        gameObject.SetActive(false);
    }

    public void OnClickEvent(GameObject targetObj)
    {
        // While the notice panel is open it owns every click, so the click is forwarded and this
        // screen ignores it.
        if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnClickEvent(targetObj);
            return;
        }

        if (null != targetObj)
        {
            // 뒤로가기
            if (targetObj.name.Contains("Back"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                // A Back or Home click sets the cursor, moves the highlight and then calls
                // ButtonSelect, so the click acts at once.
                arcadeSelect = SELECTTAB.Back;
                backBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                homeBtn.GetComponent<ButtonEvent>().OnFocusExit();
                ButtonSelect();
                return;
            }
            // 커맨드포스트로 가기
            else if (targetObj.name.Contains("GoToCp"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                arcadeSelect = SELECTTAB.Home;
                homeBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                backBtn.GetComponent<ButtonEvent>().OnFocusExit();
                ButtonSelect();
                return;
            }
            // 등록 해제: 노티스 띄우기
            else if (targetObj.name.Contains("Unregister Device"))
            {
                // The notice panel takes over from here.
                UnRegiClick();
                return;
            }
            else
            {
                // Any other object name counts as a miss and only plays the miss sound.
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
            }
        }
    }

    public void OnArcadePush(string keys)
    {
        // While the notice panel is open, key strings go to it first, as clicks do.
        if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnArcadePush(keys);
            return;
        }

        // L and R toggle between Back and Home; when the cursor is on UnRegi they change nothing.
        if (keys == "L" || keys =="R")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.Home;
                    homeBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                    backBtn.GetComponent<ButtonEvent>().OnFocusExit();
                    break;
                case SELECTTAB.Home:
                    arcadeSelect = SELECTTAB.Back;
                    backBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                    homeBtn.GetComponent<ButtonEvent>().OnFocusExit();
                    break;
                default:
                    break;
            }
        }
        else if (keys == "U")
        {
            // U and D behave the same way: Back or Home move to UnRegi, and UnRegi returns to
            // Back, so leaving UnRegi lands on Back whichever button the cursor came from.
            switch (arcadeSelect)
            {
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.UnRegi;
                    break;
                case SELECTTAB.Home:
                    arcadeSelect = SELECTTAB.UnRegi;
                    break;
                case SELECTTAB.UnRegi:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                default:
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.UnRegi;
                    break;
                case SELECTTAB.Home:
                    arcadeSelect = SELECTTAB.UnRegi;
                    break;
                case SELECTTAB.UnRegi:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                default:
                    break;
            }
        }

        // Every key except S, unknown keys included, redraws the highlight from arcadeSelect; S
        // activates the current button.
        if (keys != "S")
        {
            AllFocusOff();
            ButtonFocus();
        }
        else if (keys == "S")
        {
            ButtonSelect();
        }
    }

    /// <summary>
    /// Lights only the button that matches arcadeSelect; callers clear the others first with
    /// AllFocusOff.
    /// </summary>
    private void ButtonFocus()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.UnRegi:
                unregiBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
            case SELECTTAB.Back:
                backBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
            case SELECTTAB.Home:
                homeBtn.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Back only hides this screen; Home also swaps the setting collection for the command post
    /// collection; UnRegi opens the confirmation notice.
    /// </summary>
    private void ButtonSelect()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

        switch (arcadeSelect)
        {
            case SELECTTAB.Back:
                gameObject.SetActive(false);
                break;
            case SELECTTAB.Home:
                gameObject.SetActive(false);
                settingCollection.SetActive(false);
                commandpostCollection.SetActive(true);
                break;
            case SELECTTAB.UnRegi:
                UnRegiClick();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Removes focus from all three buttons so that ButtonFocus leaves a single highlight.
    /// </summary>
    private void AllFocusOff()
    {
        backBtn.GetComponent<ButtonEvent>().OnFocusExit();
        homeBtn.GetComponent<ButtonEvent>().OnFocusExit();
        unregiBtn.GetComponent<ButtonEvent>().OnFocusExit();
    }

    private void UnRegiClick()
    {
        // Records Setting as the state to return to after the notice, then activates the panel
        // before choosing the ProductUnRegi case.
        arcadeSelect = SELECTTAB.UnRegi;
        Global.Instance.beforeNotice = Global.GAMESTATE.Setting;
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.ProductUnRegi);
    }
}
