/*
 * Runs a sensor check screen: the player fires five shots, and the screen reports which of four
 * sensors registered at least one hit. Each shot reaches SetSensorChecker as an integer code,
 * either through the callback registered with SerialManager or as the fixed code 15 when a click
 * lands on something other than the three buttons. Each code is stored as a four-digit binary
 * string, and after the fifth shot these are folded into four per-sensor flags. gameState decides
 * what buttons and arcade keys do, while arcadeState tracks which of the three buttons holds
 * focus.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class SensorCheckPage : MonoBehaviour
{
    /// <summary>
    /// Which of the three on-screen buttons holds focus; FocusEvent maps Left, Middle and Right to
    /// buttonEvents indices 0, 1 and 2.
    /// </summary>
    private enum ARCADE
    {
        Left,
        Middle,
        Right,
    }

    private ARCADE arcadeState = ARCADE.Middle;

    /// <summary>
    /// START shows the start page, SHOOTING collects shots, and END shows results with the middle
    /// button offering a retry.
    /// </summary>
    private enum GAMESTATE
    {
        START,
        SHOOTING,
        END,
    }

    private GAMESTATE gameState;

    [SerializeField] GameObject commandPostCollection;
    [SerializeField] GameObject deviceCheckCollection;

    [SerializeField] GameObject startPage;
    [SerializeField] GameObject shootingPage;
    [SerializeField] GameObject shotEndPage;
    [SerializeField] Image[] shotImages;
    [SerializeField] TextMeshProUGUI shotCountText;
    [SerializeField] TextMeshProUGUI shotResult;
    [SerializeField] GameObject[] resultEffectImages;
    [SerializeField] Image[] resultNumber;
    [SerializeField] TextMeshProUGUI resultText;
    [SerializeField] GameObject leftBtn;
    [SerializeField] GameObject middleBtn;
    [SerializeField] TextMeshProUGUI middleBtnText;
    [SerializeField] GameObject rightBtn;

    /// <summary>
    /// One four-character binary string per shot. It is replaced with a new list whenever a check
    /// starts over.
    /// </summary>
    List<string> listHitResult = new List<string>();
    private int hitCount;
    /// <summary>
    /// Set true when shooting begins or restarts, and false when the page is left through the left
    /// or right button.
    /// </summary>
    public bool isShootingPage;

    //LOCALIZE
    private bool localLoadComplete = false;
    [SerializeField] ButtonEvent[] buttonEvents;
    [SerializeField] LocalizeStringEvent localizedTitleEvent;
    [SerializeField] LocalizeStringEvent localizedInfoEvent;
    /// <summary>
    /// Both flags are cleared before each localization load and set by the OnUpdateString
    /// callbacks. When both are true, both strings have arrived since the last load.
    /// </summary>
    private bool titleLocalized = false;
    private bool infoLocalized = false;

    private bool _eventsRegistered;
    /// <summary>
    /// Subscribes here rather than in OnEnable, so the localization handlers stay attached while
    /// the object is inactive; OnDestroy removes them.
    /// </summary>
    private void Awake()
    {
        if(LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.LoadCompleteEvent += OnLocalizationLoaded;
            LocalizationManager.Instance.ChangeLanguageEvent += OnLanguageChanged;

            // If localization finished before this object woke, the load event has already fired,
            // so the handler is run directly to avoid waiting for an event that will not come.
            if (LocalizationManager.Instance.IsLocalizationInitialized)
                OnLocalizationLoaded();
        }
    }

    private void OnDestroy()
    {
        if(LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.LoadCompleteEvent -= OnLocalizationLoaded;
            LocalizationManager.Instance.ChangeLanguageEvent -= OnLanguageChanged;
        }
    }


    private void Start()
    {
    }

    /// <summary>
    /// Each enable registers this page as the current one, subscribes to input, and rebuilds the
    /// start state. The exit paths set gameState to START before deactivating, so PageChange here
    /// shows the start page.
    /// </summary>
    private void OnEnable()
    {
        Global.Instance.nowPage = this.gameObject;

        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;

        StartSetting();
        FocusEvent();
    }

    /// <summary>
    /// Mirrors the Global subscriptions made in OnEnable, so a hidden page no longer reacts to
    /// clicks or arcade keys.
    /// </summary>
    private void OnDisable()
    {
        localizedTitleEvent.OnUpdateString.RemoveListener(OnLocalizedTitleUpdated);
        localizedInfoEvent.OnUpdateString.RemoveListener(OnLocalizedInfoUpdated);

        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
    }

    void OnLocalizationLoaded()
    {
        titleLocalized = false;
        infoLocalized = false;

        localizedTitleEvent.OnUpdateString.AddListener(OnLocalizedTitleUpdated);
        localizedInfoEvent.OnUpdateString.AddListener(OnLocalizedInfoUpdated);

        localizedTitleEvent.StringReference.SetReference("SensorCheck", "StartInfo_key_1");
        localizedInfoEvent.StringReference.SetReference("SensorCheck", "StartInfo_key_2");

        localizedTitleEvent.RefreshString();
        localizedInfoEvent.RefreshString();
    }

    void OnLanguageChanged()
    {
        localizedTitleEvent.RefreshString();
        localizedInfoEvent.RefreshString();
    }

    /// <summary>
    /// Resets the screen to its start state: all shot markers dimmed, counters hidden, hit list
    /// emptied, and bullets cleared.
    /// </summary>
    void StartSetting()
    {
        middleBtnText.text = LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "StartButton_key");
        middleBtn.SetActive(true);
        // Called after middleBtn is activated, because the SHOOTING branch of PageChange would
        // hide it again.
        PageChange();

        startPage.SetActive(true);
        shootingPage.SetActive(false);
        shotEndPage.SetActive(false);

        for(int i = 0; i < shotImages.Length; i++)
        {
            shotImages[i].color = defaultColor;
        }
        shotCountText.gameObject.SetActive(false);
        shotResult.gameObject.SetActive(false);

        hitCount = 0;
        listHitResult = new List<string>();

        // Routes codes reported by SerialManager into SetSensorChecker, which ignores them unless
        // gameState is SHOOTING.
        SerialManager.Instance.SetCallbackErrorCode(this.SetSensorChecker);
        Global.Instance.ClearBullet();
    }

    void StartShooting()
    {
        startPage.SetActive(false);
        shootingPage.SetActive(true);
        middleBtn.SetActive(false);
        shotEndPage.SetActive(false);

        arcadeState = ARCADE.Left;
    }

    /// <summary>
    /// Retry from the end page. It clears the same per-run state as StartSetting but goes straight
    /// to the shooting page. The caller then sets gameState to SHOOTING.
    /// </summary>
    void RestartSensorCheck()
    {
        LogManager.WriteLog("Sensor Check Retry Click");

        isShootingPage = true;
        startPage.SetActive(false);
        shootingPage.SetActive(true);
        shotEndPage.SetActive(false);
        middleBtn.SetActive(false);
        for (int i = 0; i < shotImages.Length; i++)
        {
            shotImages[i].color = defaultColor;
        }
        shotCountText.gameObject.SetActive(false);
        shotResult.gameObject.SetActive(false);

        hitCount = 0;
        listHitResult = new List<string>();

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

        Global.Instance.ClearBullet();
    }

    /// <summary>
    /// Click input. Button names are matched by substring in the order Left, Middle, Right, so a
    /// name containing both "Left" and "Right" counts as Left.
    /// </summary>
    public void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (null != targetObj)
        {
            if(targetObj.name.Contains("Left"))
            {
                SensorCheckEnd();
            }
            else if (targetObj.name.Contains("Middle"))
            {
                switch (gameState)
                {
                    case GAMESTATE.START:
                        SensorCheckStart();
                        break;
                    case GAMESTATE.END:
                        RestartSensorCheck();
                        gameState = GAMESTATE.SHOOTING;
                        break;
                }
            }
            else if (targetObj.name.Contains("Right"))
            {
                ClickCP();
            }
            else
            {
                // Any other clicked object counts as a shot, but only while shooting and before
                // the fifth hit.
                if (hitCount != 5)
                {
                    if (gameState == GAMESTATE.SHOOTING)
                    {
                        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.HitSound);
                        // The code 15 becomes "1111", which marks all four sensors as hit for this
                        // shot.
                        SetSensorChecker(15);
                        Global.Instance.error_ReceiveSensor = true;
                    }
                }
                
            }
        }
    }

    void SensorCheckStart()
    {
        isShootingPage = true;

        gameState = GAMESTATE.SHOOTING;
        arcadeState = ARCADE.Left;

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        PageChange();

        Global.Instance.ClearBullet();
        startPage.SetActive(false);
        shootingPage.SetActive(true);
        shotEndPage.SetActive(false);
    }

    /// <summary>
    /// Leaves to the device check collection. gameState is reset first, so the next enable starts
    /// on the start page.
    /// </summary>
    void SensorCheckEnd()
    {
        isShootingPage = false;

        LogManager.WriteLog("Sensor check End");

        gameState = GAMESTATE.START;
        arcadeState = ARCADE.Left;

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        Global.Instance.ClearBullet();

        this.gameObject.SetActive(false);
        deviceCheckCollection.SetActive(true);
    }

    /// <summary>
    /// Applies the page layout for the current gameState and moves focus to the button it implies:
    /// Middle on START and END, Left on SHOOTING.
    /// </summary>
    void PageChange()
    {
        switch (gameState)
        {
            case GAMESTATE.START:
                arcadeState = ARCADE.Middle;

                startPage.SetActive(true);
                shootingPage.SetActive(false);
                shotEndPage.SetActive(false);
                middleBtnText.text = LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "StartButton_key");
                break;

            case GAMESTATE.SHOOTING:
                startPage.SetActive(false);
                shootingPage.SetActive(true);
                middleBtn.SetActive(false);
                shotEndPage.SetActive(false);
                arcadeState = ARCADE.Left;
                break;

            case GAMESTATE.END:
                Global.Instance.ClearBullet();
                startPage.SetActive(false);
                shootingPage.SetActive(false);
                shotEndPage.SetActive(true);
                middleBtn.SetActive(true);
                arcadeState = ARCADE.Middle;
                middleBtnText.text = LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "Btn_TryAgain");
                break;
        }

        FocusEvent();
    }

    /// <summary>
    /// Arcade keys are tested in order: "SM" by exact match, then by substring "L", "R" and "S".
    /// "SM" has to come first because it also contains "S".
    /// </summary>
    public void Global_PassOnArcadeEvent(string keys)
    {
        // Force quit: resets state and hides this page without activating another collection.
        if (keys.CompareTo("SM") == 0)
        {
            LogManager.WriteLog("Sensor check Force Quit");

            arcadeState = ARCADE.Middle;
            gameState = GAMESTATE.START;

            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

            this.gameObject.SetActive(false);
            Global.Instance.ClearBullet();
        }
        else if (keys.Contains("L"))
        {
            // On START and END, L steps focus one place left and wraps from Left to Right. During
            // SHOOTING the middle button is hidden, so L only swaps between Left and Right.
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (gameState)
            {
                case GAMESTATE.START:
                case GAMESTATE.END:
                    switch (arcadeState)
                    {
                        case ARCADE.Left:
                            arcadeState = ARCADE.Right;
                            break;
                        case ARCADE.Middle:
                            arcadeState = ARCADE.Left;
                            break;
                        case ARCADE.Right:
                            arcadeState = ARCADE.Middle;
                            break;
                    }
                    break;
                // From Middle, neither branch changes arcadeState during SHOOTING, so focus stays
                // where it is.
                case GAMESTATE.SHOOTING:
                    switch (arcadeState)
                    {
                        case ARCADE.Left:
                            arcadeState = ARCADE.Right;
                            break;
                        case ARCADE.Right:
                            arcadeState = ARCADE.Left;
                            break;
                    }
                    break;
            }

            FocusEvent();
        }
        else if (keys.Contains("R"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            // R is the mirror of L: Left to Middle to Right and wrapping back to Left, or the
            // Left/Right swap while shooting.
            switch (gameState)
            {
                case GAMESTATE.START:
                case GAMESTATE.END:
                    switch (arcadeState)
                    {
                        case ARCADE.Left:
                            arcadeState = ARCADE.Middle;
                            break;
                        case ARCADE.Middle:
                            arcadeState = ARCADE.Right;
                            break;
                        case ARCADE.Right:
                            arcadeState = ARCADE.Left;
                            break;
                    }
                    break;
                case GAMESTATE.SHOOTING:
                    switch (arcadeState)
                    {
                        case ARCADE.Left:
                            arcadeState = ARCADE.Right;
                            break;
                        case ARCADE.Right:
                            arcadeState = ARCADE.Left;
                            break;
                    }
                    break;
            }

            FocusEvent();
        }
        else if (keys.Contains("S"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            SelectEvent();
        }
    }

    /// <summary>
    /// Clears focus on every button and then focuses the one for arcadeState. buttonEvents
    /// therefore needs at least three entries.
    /// </summary>
    void FocusEvent()
    {
        AllFocusOff();
        switch (arcadeState)
        {
            case ARCADE.Left:
                FocusOn(0);
                return;

            case ARCADE.Middle:
                FocusOn(1);
                return;

            case ARCADE.Right:
                FocusOn(2);
                return;
        }
    }

    /// <summary>
    /// The "S" key acts like clicking whichever button has focus, using the same actions as
    /// Global_PassOnClickEvent.
    /// </summary>
    void SelectEvent()
    {
        switch (arcadeState)
        {
            case ARCADE.Left:
                SensorCheckEnd();
                break;

            case ARCADE.Middle:
                switch (gameState)
                {
                    case GAMESTATE.START:
                        SensorCheckStart();
                        break;
                    case GAMESTATE.END:
                        RestartSensorCheck();
                        gameState = GAMESTATE.SHOOTING;
                        break;
                }

                break;

            case ARCADE.Right:
                ClickCP();
                break;
        }
    }

    /// <summary>
    /// Records one shot from its code. Outside SHOOTING the code is ignored; on the fifth recorded
    /// shot the results are worked out and the page moves to END.
    /// </summary>
    public void SetSensorChecker(int k)
    {
        if (gameState != GAMESTATE.SHOOTING) return;

        #region BinaryConv

        int remainder = 0;
        int counter = 0;
        string binaryString = "";

        // Repeated division by 2 prepends each remainder. For example, k = 5 gives remainders 1,
        // 0, 1 and the string "101". The loop ends through the k <= 0 break.
        while (counter < (counter + 1))
        {
            if (k <= 0)
                break;
            remainder = k % 2;
            binaryString = remainder + binaryString;
            k = k / 2;
        }
        // The binary digits are read back as a decimal number, so "101" becomes 101, which D4 pads
        // to "0101".
        int binary = int.Parse(binaryString);
    

        #endregion
        // "{0:D4}" pads to at least four digits, so each stored entry can be indexed at positions
        // 0 to 3 below.
        string binaryFormat = string.Format("{0:D4}", binary);
        listHitResult.Add(binaryFormat);

        if (shotCountText.gameObject.activeSelf == false || shotResult.gameObject.activeSelf == false)
        {
            shotCountText.gameObject.SetActive(true);
            shotResult.gameObject.SetActive(true);
        }
        shotCountText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "ShotCount_Format"), (this.hitCount + 1));
        // hitCount is still the zero-based shot index here, so shotImages needs at least five
        // entries; the displayed count uses hitCount + 1.
        shotImages[hitCount].color = hitColor;
        shotResult.text = LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "Result_Hit");
        this.hitCount++;

        // Each flag becomes true if any of the five strings has a '1' at that sensor's character
        // position.
        if (hitCount == 5)
        {
            shootingPage.SetActive(false);
            shotEndPage.SetActive(true);
            resultText.text = "";
            List<bool> hitResult = new List<bool>();
            bool checkShoot1 = false;
            bool checkShoot2 = false;
            bool checkShoot3 = false;
            bool checkShoot4 = false;

            // When setting.SB is true, sensors 1 to 4 read characters 1, 0, 3 and 2. For "0101"
            // that sets sensors 1 and 3.
            if (SettingManager.setting.SB == true)
            {
                foreach (string res in listHitResult)
                {

                    if (res[1] == '1')
                    {
                        checkShoot1 = true;
                    }
                    if (res[0] == '1')
                    {
                        checkShoot2 = true;
                    }
                    if (res[3] == '1')
                    {
                        checkShoot3 = true;
                    }
                    if (res[2] == '1')
                    {
                        checkShoot4 = true;
                    }
                }
            }
            else
            {
                // Otherwise sensor 1 is the last character, the lowest bit, and sensor 4 the
                // first. For "0101" this sets sensors 1 and 3.
                foreach (string res in listHitResult)
                {

                    if (res[3] == '1')
                    {
                        checkShoot1 = true;
                    }
                    if (res[2] == '1')
                    {
                        checkShoot2 = true;
                    }
                    if (res[1] == '1')
                    {
                        checkShoot3 = true;
                    }
                    if (res[0] == '1')
                    {
                        checkShoot4 = true;
                    }
                }
            }

            hitResult.Add(checkShoot1);
            hitResult.Add(checkShoot2);
            hitResult.Add(checkShoot3);
            hitResult.Add(checkShoot4);


            // Result slots 0 to 3 follow sensors 1 to 4: a green number with its effect shown when
            // hit, a red number with no effect when missed.
            for (int i = 0; i < hitResult.Count; i++)
            {
                if (hitResult[i] == false)
                {
                    resultEffectImages[i].SetActive(false);
                    resultNumber[i].color = missColor;
                }
                else
                {
                    resultEffectImages[i].SetActive(true);
                    resultNumber[i].color = resultImageHitColor;
                }
                
            }


            // Lists each missed sensor. Only "No. 4" lacks the trailing comma, so missing sensors
            // 2 and 4 gives "No. 2, No. 4 ".
            StringBuilder missString = new StringBuilder();

            if (checkShoot1 == false)
                missString.Append("No. 1, ");
            if (checkShoot2 == false)
                missString.Append("No. 2, ");
            if (checkShoot3 == false)
                missString.Append("No. 3, ");
            if (checkShoot4 == false)
                missString.Append("No. 4 ");

            if (missString.Length > 0)
            {
                // Any missed sensor appends the localized error text to the list; only a full pass
                // is logged.
                resultText.text = missString + LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "Result_SensorError");
            }
            else
            {
                resultText.text = LocalizationSettings.StringDatabase.GetLocalizedString("SensorCheck", "Result_SensorPass");
                LogManager.WriteLog("Sensor Check Pass");
            }

            // Switching to END before PageChange makes it show the end page with the retry label.
            // It also makes SetSensorChecker ignore any further codes.
            gameState = GAMESTATE.END;
            PageChange();
        }
    }

    /// <summary>
    /// Leaves to the command post collection, with the same reset of gameState as SensorCheckEnd.
    /// </summary>
    void ClickCP()
    {
        LogManager.WriteLog("Sensor Check Exit");

        isShootingPage = false;

        gameState = GAMESTATE.START;

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        Global.Instance.ClearBullet();

        this.gameObject.SetActive(false);
        commandPostCollection.SetActive(true);
    }

    /// <summary>
    /// Resets the cursor and notice parents and drops the same two Global subscriptions that
    /// OnDisable removes.
    /// </summary>
    void CursorAndEventOff()
    {
        CursorEvent.Instance.CursorParentInit();
        NoticePanel.Instance.NoticeParentInit();
        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
    }

    void AllFocusOff()
    {
        foreach(ButtonEvent button in buttonEvents)
        {
            button.OnFocusExit();
        }
    }

    /// <summary>
    /// Clears focus on every button before focusing the one at value, so exactly one button is
    /// focused afterwards.
    /// </summary>
    void FocusOn(int value)
    {
        foreach (ButtonEvent button in buttonEvents)
        {
            button.OnFocusExit();
        }
        buttonEvents[value].OnFocusEnter();
    }

    /// <summary>
    /// Both handlers set their own flag and then call the shared completion check.
    /// </summary>
    void OnLocalizedTitleUpdated(string localizedText)
    {
        titleLocalized = true;
        CheckLocalizationComplete();
    }
    void OnLocalizedInfoUpdated(string localizedText)
    {
        infoLocalized = true;
        CheckLocalizationComplete();
    }
    void CheckLocalizationComplete()
    {
       
    }

    /// <summary>
    /// Shot markers start at white with 0.25 alpha and turn yellow when hit. Result numbers turn
    /// green for a hit sensor and red for a missed one.
    /// </summary>
    private Color hitColor = new Color(1, 1, 0, 1);
    private Color missColor = Color.red;
    private Color defaultColor = new Color(1, 1,1, 0.25f);
    private Color resultImageHitColor = new Color(0, 0.8f, 0, 1);
}
