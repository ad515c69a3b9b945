/*
 * Loads, repairs and saves three JSON configurations: ATS (user, serial, language and content
 * state), settings (screen type) and warning text, read through LibAES256 and written through
 * FileManager. AllConfigSet sets the order: settings come first because SetAtsJObject derives the
 * warning type from settingJson, then ATS, then the warning file named by that type, then
 * migration and serial steps that update and save ATS. Finally SetInit hands the objects to
 * SettingManager and SerialManager and queues the language. Missing or unparsable files fall back
 * to bundled resource JSON, and SaveAtsBin refuses to write an ATS object without NewVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Localization.Settings;
// ConfigManager.cs

/*
 * ConfigManager - 설정 및 ATS 관리 클래스
 * 
 * [주요 역할]
 * 
 * 1. ATS/SETTINGS/Warning 설정 파일 읽기/쓰기
 *    - PathManager 경로의 ats, settings, warning 파일 관리
 *    - ats 파일은 .bak 백업으로 복구
 * 
 * 2. 언어 설정 관리
 *    - ko, en, zh-Hant 지원
 *    - LocalizationSettings 연동
 * 
 * 3. 시리얼 및 사용자 정보 관리
 *    - 사용자 ID/비밀번호 저장
 *    - 시리얼 번호, 등록 코드, 시리얼 버전 관리
 * 
 * 4. 콘텐츠 관리
 *    - OfflineContent 목록 관리
 * 
 * 5. AES 암호화
 *    - LibAES256을 통한 설정 파일 암호화/복호화
 * 
 * [ATS 설정 항목]
 * - UserID, UserPassword
 * - Language (ko/en/zh-Hant)
 * - WarningPageSkip
 * - SerialNumber, SerialVer, SerialCorrect, Registration, ShortSerial
 * - CouponNotice
 * - OfflineContent
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class ConfigManager : MonoBehaviour
{
    public JObject warningJObject = new JObject(); // Warning.json을 저장하는 변수
    public JObject settingJson = new JObject(); // settings.json을 저장하는 변수
    public JObject atsJObject = new JObject(); // ATS.json을 저장하는 변수
    /// <summary>
    /// Read only by ReadConfigOldVer, which deletes this file whenever it exists.
    /// </summary>
    private string path = @"C:\FentaDor\Fentador\Launcher\Output\Lang.bin"; // 과거 언어 설정 파일 경로 (있으면 삭제)

    public static ConfigManager Instance { get; private set; }
    /// <summary>
    /// Selects which ATS key ATSWrite and ReturnAtsValue touch. Names match the JSON keys except
    /// SelectLanguage, which maps to "Language". Values after UserID are implicit, so inserting a
    /// member renumbers the rest.
    /// </summary>
    public enum ATSValue
    {
        UserID = 0,
        UserPassword,
        WarningPageSkip,
        Registration,
        SerialVer,
        SerialNumber,
        SerialCorrect,
        SelectLanguage,
        ShortSerial,
        CouponNotice,
        OfflineContent,
    }
    public enum JObjectType
    {
        ATS = 0,
        SETTING,
        WARNING,
    }

    /// <summary>
    /// Set only as the last step of AllConfigSet, so it stays false if any earlier step throws.
    /// </summary>
    public bool configLoadComplete = false; // 설정 로드 완료 여부를 나타내는 변수
    public int freeContentsCount;
    public bool bIsUsingJoystick { get; private set; }

    private void Awake()
    {
        // 싱글톤
        if (Instance == null)
        {
            // The first instance is kept. A later duplicate destroys its whole GameObject, not
            // just this component.
            Instance = this;
        }
        else if (Instance != this)
        {
            // 이미 인스턴스가 있는 경우 현재 오브젝트 제거
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// OfflineContent다운로드 완료한 파일들 전체 배열에 넣기
    /// </summary>
    /// <param name="items"></param>
    public void EnsureOfflineContent(IEnumerable<string> items = null)
    {
        if (atsJObject == null) return;

        JToken srcToken;
        // The lookup ignores case, but a missing, null or non-array value is replaced by an empty
        // array under the exact key "OfflineContent".
        if (!atsJObject.TryGetValue("OfflineContent", StringComparison.OrdinalIgnoreCase, out srcToken)
            || srcToken == null || srcToken.Type != JTokenType.Array)
        {
            atsJObject["OfflineContent"] = new JArray(); // 없으면 새 배열 생성
        }

        var arr = (JArray)atsJObject["OfflineContent"];

        // 외부에서 넘어온 아이템 추가 (중복 방지)
        if (items != null)
        {
            // Existing entries are trimmed and compared ignoring case, for comparison only.
            // Example: with ["A"] and items [" a ", "", "B"], " a " trims to "a" and matches "A",
            // the blank is skipped, and only "B" is added, giving ["A", "B"]. Passing new[] { "" }
            // therefore only ensures the array exists.
            var set = new HashSet<string>(
                arr.Values<string>().Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()),
                StringComparer.OrdinalIgnoreCase
            );
            foreach (var raw in items)
            {
                if (string.IsNullOrWhiteSpace(raw)) continue;
                var norm = raw.Trim();
                if (!set.Contains(norm))
                {
                    arr.Add(norm);
                    set.Add(norm);
                }
            }
        }

    }

    public void ReadConfigOldVer()
    {
        bool b_serialVer = false;
        JObject config = null;
        string tag = "";

        JToken Value;
        // Both tokens are captured from the ATS object as loaded, before any reset below, so the
        // language check further down sees the old value.
        atsJObject.TryGetValue("NewVersion", out Value);

        JToken Value_LanguageSelect;
        atsJObject.TryGetValue("Language", out Value_LanguageSelect);

        if (File.Exists(path))
        {
            File.Delete(path);
        }

        // NewVersion이 없으면(구버전 ATS) 기본값으로 갱신하되,
        // checkSerial/checkPcbSerial 값은 새 설정에 보존한다.
        string preservedSerial = GetStringCI(atsJObject, "checkSerial");
        // Values under checkSerial and checkPcbSerial (found ignoring case) survive a reset:
        // checkSerial becomes ShortSerial and checkPcbSerial becomes SerialNumber in the default
        // object.
        string preservedPcb = GetStringCI(atsJObject, "checkPcbSerial");

        // A missing NewVersion counts as false. A value that bool.Parse cannot read throws out of
        // this method.
        if(Value != null) b_serialVer = bool.Parse(Value.ToString());
        if(b_serialVer == false)
        {
            config = JObject.Parse(Global.LoadResourceTextfile("ATSCheck.json"));

            if (!string.IsNullOrEmpty(preservedSerial)) config["ShortSerial"] = preservedSerial;       // ✅ 보존
            if (!string.IsNullOrEmpty(preservedPcb))    config["SerialNumber"] = preservedPcb;       // ✅ 보존

            EnsureOfflineContent(new[] { "" }); // OfflineContent 배열 보장
            atsJObject = config;
            // Saving and then re-reading from disk makes atsJObject match what was stored.
            // SaveAtsBin skips the write when the default lacks NewVersion, and the re-read then
            // loads whatever file is already there.
            SaveAtsBin();
            atsJObject = JObject.Parse(Read(PathManager.Instance.atsBinPath));
        }

        if (Value_LanguageSelect == null || Value_LanguageSelect.ToString() == "")
        {
            // tag is still empty here, so Language is stored as an empty string, which SetInit
            // later treats as English.
            tag = tag.Replace("selectLang = ", "").Trim();
            atsJObject["Language"] = tag;
            SaveAtsBin();
            atsJObject = JObject.Parse(Read(PathManager.Instance.atsBinPath));
        }

        // Runs after any reload so that the object saved last has the OfflineContent array.
        EnsureOfflineContent(new[] { "" }); // OfflineContent 배열 보장
        SaveAtsBin();
    }

    // 대소문자 구분 없이 key 조회, 키가 없거나 null 값이면 null 반환
    /// <summary>
    /// null이거나 해당 키가 없으면 null 반환
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    private static string GetStringCI(JObject obj, string key)
    {
        // Example: with {"CheckSerial": "X"} and key "checkSerial" the result is "X". A JSON null,
        // a missing key or a null object all give null, which ReadConfigOldVer reads as nothing to
        // keep.
        if (obj == null) return null;

        if (obj.TryGetValue(key, StringComparison.OrdinalIgnoreCase, out var v))
        {
            if (v != null && v.Type != JTokenType.Null) return v.ToString();
            return null;
        }
        return null;
    }

    /// <summary>
    /// 설정 파일들을 설정하는 메소드
    /// </summary>
    public void AllConfigSet()
    {
        // New-style serials, or any serial when skipErrorSerial is set, use the resource picked
        // from SerialManager.inch. Old serials use the default setting file.
        if (!SerialManager.Instance.isOldSerial || Global.Instance.skipErrorSerial)
        {
            SetSettingJObject(SelectSettingInch());
        }
        else
        {
            // 구버전 시리얼인 경우에는 인치별 설정 파일을 이용하지 않고 바로 setting.json 이용하도록
            SetSettingJObject(""); // setting.json
        }
        // Settings must be loaded before this call, because it reads settingJson to find the
        // warning type passed on to the warning loader.
        var warningType = SetAtsJObject(); // atsJObj
        SetWaringJObject(warningType); // sWarning파일
        ReadConfigOldVer(); // 구버전 관련 설정
        CheckSerialVer(); // 시리얼 버전 비교
        CheckSerialKey();
        CheckSerialCorrect();
        CheckCouponNotice();
        // Copies SerialNumber, as left by CheckSerialKey, into checkPcbSerial. That is the key
        // ReadConfigOldVer carries over if the ATS object is later reset to defaults.
        atsJObject["checkPcbSerial"] = Instance.ReturnAtsValue(ATSValue.SerialNumber);
        SaveAtsBin();
        SetInit();
        configLoadComplete = true; // 설정 로드 완료 플래그 설정
    }

    /// <summary>
    /// settings.json 읽어오는 설정
    /// </summary>
    private void SetSettingJObject(string inchSetting = "")
    {
        try
        {
            if (!File.Exists(PathManager.Instance.settingBinPath))
            {                
                // With no settings file yet, the chosen resource (the default when inchSetting is
                // empty) is parsed and handed to FileManager to store.
                if (inchSetting == "")
                {
                    settingJson = JObject.Parse(Global.LoadResourceTextfile($"setting.json"));
                }
                else
                {
                    settingJson = JObject.Parse(Global.LoadResourceTextfile($"{inchSetting}.json"));
                }
                FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.SettingBin, settingJson.ToString());
            }
            else
            {
                settingJson = JObject.Parse(Read(PathManager.Instance.settingBinPath)); // settings bin파일 읽어 오기
            }
        }
        catch (Exception)
        {
            // Any failure reading or parsing the stored file regenerates it from the resource,
            // stores it and reads it back. An exception in this recovery is not caught and leaves
            // AllConfigSet before configLoadComplete is set.
            if (inchSetting == "")
            {
                settingJson = JObject.Parse(Global.LoadResourceTextfile($"setting.json"));
            }
            else
            {
                settingJson = JObject.Parse(Global.LoadResourceTextfile($"{inchSetting}.json"));
            }
            FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.SettingBin, settingJson.ToString());
            settingJson = JObject.Parse(Read(PathManager.Instance.settingBinPath)); // settings bin파일 읽어 오기
        }
    }

    /// <summary>
    /// ats.json 설정하는 설정
    /// </summary>
    private string SetAtsJObject()
    {
        // The backup is written only by SaveAtsBin, beside the main file with ".bak" appended.
        string backupPath = PathManager.Instance.atsBinPath + ".bak";
        
        try // ATS파일 읽어오기 (ATS.json)
        {
            if (!File.Exists(PathManager.Instance.atsBinPath)) // ATS.json 파일이 없으면
            {
                // The main file is missing, so the copy needs no overwrite. Unlike the error path,
                // this restored copy is not checked for NewVersion. If it fails to parse, the
                // catch below tries the backup again.
                if (File.Exists(backupPath))
                {
                    File.Copy(backupPath, PathManager.Instance.atsBinPath);
                    Debug.Log("[SetAtsJObject] Restored from backup");
                    atsJObject = JObject.Parse(Read(PathManager.Instance.atsBinPath));
                }
                else
                {
                    atsJObject = JObject.Parse(Global.LoadResourceTextfile("ATSCheck.json"));
                    SaveAtsBin(); // ats bin파일 저장하기
                }
            }
            else
            {
                atsJObject = JObject.Parse(Read(PathManager.Instance.atsBinPath)); // ATS.json 파일이 있다면
            }
        }
        catch (Exception) // ATS파일 읽기 실패 시 백업 또는 기본값 사용
        {
            Debug.Log("ConfigManager Read Error atsJObject");
            
            // Recovery order: a backup that parses and has NewVersion is copied over the main
            // file. Otherwise, including when the backup cannot be read, the bundled ATSCheck.json
            // default is loaded and saved.
            if (File.Exists(backupPath))
            {
                try
                {
                    var backupObj = JObject.Parse(Read(backupPath));
                    if (backupObj != null && backupObj["NewVersion"] != null)
                    {
                        File.Copy(backupPath, PathManager.Instance.atsBinPath, true);
                        atsJObject = backupObj;
                        Debug.Log("[SetAtsJObject] Restored from backup after error");
                    }
                    else
                    {
                        // Thrown to reach the inner catch, which falls back to the default.
                        throw new Exception("Backup file is also invalid");
                    }
                }
                catch
                {
                    // SaveAtsBin backs up the existing main file only if it parses with
                    // NewVersion, so a corrupt main file does not overwrite the backup here.
                    atsJObject = JObject.Parse(Global.LoadResourceTextfile("ATSCheck.json"));
                    SaveAtsBin();
                }
            }
            else
            {
                atsJObject = JObject.Parse(Global.LoadResourceTextfile("ATSCheck.json"));
                SaveAtsBin();
            }
        }

        // warningtype이 없으면 type 값에 따라 warningtype, nMoSize, subtype_n 설정
        JToken Value;
        // Settings that already carry warningtype are used as they are. Otherwise the warning
        // fields are derived from type and saved.
        settingJson.TryGetValue("warningtype", out Value);
        if(Value == null)
        {
            // 먼저 settingJson에 type 필드가 있는지 확인
            if (settingJson == null || settingJson["type"] == null)
            {
                Debug.LogWarning("[SetAtsJObject] settingJson missing 'type' field, reloading default setting");
                string inchSetting = SelectSettingInch();
                if (string.IsNullOrEmpty(inchSetting))
                    inchSetting = "setting";  // settings (default)
                settingJson = JObject.Parse(Global.LoadResourceTextfile($"{inchSetting}.json"));
                FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.SettingBin, settingJson.ToString());
            }
            
            // Example: type 3 sets warningtype "warning_24A", nMoSize 24 and subtype_n 1. A type
            // outside 0 to 6 sets nothing, so the return below throws on the missing warningtype.
            // A non-integer type makes int.Parse throw.
            switch (int.Parse(settingJson["type"].ToString()))
            {
                case 0:
                    settingJson["warningtype"] = "warning_32"; settingJson["nMoSize"] = 32; settingJson["subtype_n"]= 0; break;
                case 1:
                    settingJson["warningtype"] = "warning_50"; settingJson["nMoSize"] = 50; settingJson["subtype_n"] = 0; break;
                case 2:
                    settingJson["warningtype"] = "warning_20"; settingJson["nMoSize"] = 20; settingJson["subtype_n"] = 0; break;
                case 3:
                    settingJson["warningtype"] = "warning_24A"; settingJson["nMoSize"] = 24; settingJson["subtype_n"] = 1; break;
                case 4:
                    settingJson["warningtype"] = "warning_27"; settingJson["nMoSize"] = 27; settingJson["subtype_n"] = 0; break;
                case 5:
                    settingJson["warningtype"] = "warning_32A"; settingJson["nMoSize"] = 32; settingJson["subtype_n"] = 0; break;
                case 6:
                    settingJson["warningtype"] = "warning_55"; settingJson["nMoSize"] = 55; settingJson["subtype_n"] = 0; break;
            }
            // Storing the derived fields lets the next start take the already-set branch.
            FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.SettingBin, settingJson.ToString());
        }

        return settingJson["warningtype"].ToString();
    }

    /// <summary>
    /// settings.json 읽어 왔을 때 setting.json type 값에 따라 settings.json 불러오는 파일명 변경
    /// </summary>
    private void SetWaringJObject(string warningType)
    {
        // The warning path is extended in place on PathManager, so each call appends another
        // segment: base "W" with type "warning_32" becomes "W/warning_32", and a second call would
        // give "W/warning_32/warning_32".
        PathManager.Instance.warningFilePath = $"{PathManager.Instance.warningFilePath}/{warningType}"; // 경로구하기

        try
        {
            // A missing file is rebuilt from the resource of the same name and stored through
            // FileManager. A read or parse failure below does the same.
            if (!File.Exists(PathManager.Instance.warningFilePath))
            {
                warningJObject = JObject.Parse(Global.LoadResourceTextfile($"{warningType}.json"));
                FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Warning, warningJObject.ToString());
            }
            else
            {
                warningJObject = JObject.Parse(Read(PathManager.Instance.warningFilePath));
            }
        }
        catch (Exception)
        {
            warningJObject = JObject.Parse(Global.LoadResourceTextfile($"{warningType}.json"));
            FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Warning, warningJObject.ToString());
        }
    }

    /// <summary>
    /// ats bin에서 선택한 언어 정보 뽑아오기 SetLanguageCode 실행
    /// </summary>
    private void SetInit()
    {
        // 언어 설정 읽어오기
        var selectLang = ReturnAtsValue(ATSValue.SelectLanguage);
        
        // 언어 코드 설정 (LocalizationManager의 LoadComplete 이벤트에서 적용됨)
        if (selectLang == "en")
        {
            // Any other value, including the empty string, falls to English at the end. The choice
            // takes effect only when LocalizationManager raises LoadCompleteEvent.
            SetLanguage("en");
        }
        else if (selectLang == "ko")
        {
            SetLanguage("ko");
        }
        else if (selectLang == "zh-Hant")
        {
            SetLanguage("zh-Hant");
        }
        else
        {
            SetLanguage("en");
        }

        // 전역으로 사용할 shortSerial정보 불러오기
        Global.Instance.shortSerial = ReturnAtsValue(ATSValue.ShortSerial);

        // The same object references are shared, so edits here reach SettingManager. An ATS object
        // replaced later, as ATSWrite does when NewVersion is missing, is not seen there.
        SettingManager.Instance.settingJObject = settingJson;
        SettingManager.Instance.atsJObject= atsJObject;
        // The explicit int casts throw when type or subtype_n is absent, so the settings object
        // must carry both. CoroutineInit runs only after both managers hold the new values.
        SerialManager.Instance.inchNum = (int)settingJson["type"];
        SerialManager.Instance.subtype = (int)settingJson["subtype_n"];
        SettingManager.Instance.CoroutineInit();
    }

    /// <summary>
    /// ats bin 파일에 쓰기
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="atsSelect"></param>
    /// <param name="parameter"></param>
    public void ATSWrite<T>(ATSValue atsSelect, T parameter)
    {
        // An ATS object without NewVersion is replaced by the default before writing. Its other
        // fields are lost, and the single new value lands on the default.
        if (atsJObject == null || atsJObject["NewVersion"] == null)
        {
            Debug.LogWarning("[ATSWrite] atsJObject incomplete, loading default first");
            atsJObject = JObject.Parse(Global.LoadResourceTextfile("ATSCheck.json"));
        }
        
        switch (atsSelect)
        {
            case ATSValue.UserID:
                atsJObject["UserID"] = parameter.ToString();
                break;
            case ATSValue.UserPassword:
                atsJObject["UserPassword"] = parameter.ToString();
                break;
            case ATSValue.WarningPageSkip:
                // Boolean fields go through bool.Parse of the parameter's text: true becomes
                // "True" and parses, while a string such as "yes" throws FormatException before
                // anything is saved.
                atsJObject["WarningPageSkip"] = bool.Parse(parameter.ToString());
                break;
            case ATSValue.SerialVer:
                atsJObject["SerialVer"] = parameter.ToString();
                break;
            case ATSValue.SelectLanguage:
                atsJObject["Language"] = parameter.ToString();
                break;
            case ATSValue.SerialNumber:
                atsJObject["SerialNumber"] = parameter.ToString();
                break;
            case ATSValue.Registration:
                atsJObject["Registration"] = parameter.ToString();
                break;
            case ATSValue.SerialCorrect:
                atsJObject["SerialCorrect"] = bool.Parse(parameter.ToString());
                break;
            case ATSValue.ShortSerial:
                atsJObject["ShortSerial"] = parameter.ToString();
                break;
            case ATSValue.CouponNotice:
                atsJObject["CouponNotice"] = parameter.ToString();
                break;
            // OfflineContent is not written here, but the object is still saved.
            case ATSValue.OfflineContent:
                break;
        }

        SaveAtsBin(); // ats bin 파일에 저장
    }

    /// <summary>
    /// ats json에 해당 요소 값 가져 오기
    /// </summary>
    public string ReturnAtsValue(ATSValue atsSelect)
    {
        // Key lookups are case-sensitive. A missing key returns an empty string, except
        // WarningPageSkip, which returns "false". A key holding JSON null gives an empty string
        // because the token exists.
        string value = "";
        JToken tempObject;

        switch (atsSelect)
        {
            case ATSValue.UserID:

                atsJObject.TryGetValue("UserID", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["UserID"].ToString();
                break;

            case ATSValue.UserPassword:

                atsJObject.TryGetValue("UserPassword", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["UserPassword"].ToString();
                break;

            case ATSValue.WarningPageSkip:

                atsJObject.TryGetValue("WarningPageSkip", out tempObject);
                if (tempObject == null)
                {
                    return "false";
                }
                
                value = atsJObject["WarningPageSkip"].ToString();
                break;

            case ATSValue.SelectLanguage:

                atsJObject.TryGetValue("Language", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["Language"].ToString();
                break;

            case ATSValue.SerialVer:

                atsJObject.TryGetValue("SerialVer", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["SerialVer"].ToString();
                break;

            case ATSValue.SerialNumber:

                atsJObject.TryGetValue("SerialNumber", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["SerialNumber"].ToString();
                break;
            case ATSValue.Registration:

                atsJObject.TryGetValue("Registration", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["Registration"].ToString();
                break;
            case ATSValue.SerialCorrect:

                atsJObject.TryGetValue("SerialCorrect", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["SerialCorrect"].ToString();
                break;
            case ATSValue.ShortSerial:

                atsJObject.TryGetValue("ShortSerial", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["ShortSerial"].ToString();
                break;
            case ATSValue.CouponNotice:

                atsJObject.TryGetValue("CouponNotice", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["CouponNotice"].ToString();
                break;

            // The array is returned as its JSON text, for example "[]" when empty.
            case ATSValue.OfflineContent:

                atsJObject.TryGetValue("OfflineContent", out tempObject);
                if (tempObject == null)
                {
                    return "";
                }

                value = atsJObject["OfflineContent"].ToString();
                break;
        }

        return value;
    }
    
    
    /// <summary>
    /// 쿠폰 알림 기본값 확인 및 설정 (값이 없으면 false)
    /// </summary>
    public void CheckCouponNotice()
    {
        JToken value;
        atsJObject.TryGetValue("CouponNotice", out value);

        // Only a missing key is defaulted to false. An existing value is kept, and the save
        // happens either way.
        if (value == null)
        {
            atsJObject["CouponNotice"] = false;
        }
        
        SaveAtsBin();
    }

    /// <summary>
    /// 시리얼 버전 저장
    /// </summary>
    public void CheckSerialVer()
    {
        try
        {
        // An empty or unavailable serial version leaves SerialVer as stored. Exceptions in this
        // block are logged and swallowed.
        string serialVer = SerialManager.Instance?.serialVer;
        if (!string.IsNullOrEmpty(serialVer)) 
        {
            atsJObject["SerialVer"] = serialVer;
        }

        SaveAtsBin();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[CheckSerialVer] Exception: {e.Message}");
        }
    }

    /// <summary>
    /// 입력한 시리얼 키 체크
    /// </summary>
    public void CheckSerialKey()
    {
        string value  = "";
        // 입력한 시리얼키가 없으면
        if (string.IsNullOrEmpty(SerialManager.Instance.serialKey))
        {
            // Global.longSerial takes the stored SerialNumber before that key is overwritten with
            // the entered key. A missing SerialNumber key makes ToString throw here.
            value = atsJObject["SerialNumber"].ToString(); // 애초에 App에 저장했던 시리얼을 가져옴
            Global.Instance.longSerial = value;
            
            atsJObject["SerialNumber"] = SerialManager.Instance.serialKey;
        }
        else
        {
            // An entered key becomes both the published long serial and the stored SerialNumber.
            value = SerialManager.Instance.serialKey;
            Global.Instance.longSerial = SerialManager.Instance.serialKey;
            atsJObject["SerialNumber"] = SerialManager.Instance.serialKey;
        }

        SaveAtsBin();
    }

    public void CheckSerialCorrect()
    {
    }

    /// <summary>
    /// ats.bin 파일 읽어오기
    /// </summary>
    /// <returns>AES256로 암호화되어 있는 기존 바이너리 파일</returns>
    public static string Read(string path)
    {
        // Returns the decrypted text. Most callers pass it straight to JObject.Parse inside try
        // blocks, so unreadable content ends in their fallback paths.
        return LibAES256.Instance.Read(path);
    }

    /// <summary>
    /// warningFilePath 경로에 JSON을 AES256 암호화하여 쓰기
    /// </summary>
    public void Write(string value, JObject jObjectValue)
    {
        // Appends value to warningFilePath, which SetWaringJObject has already extended with the
        // warning type, so the target becomes base/type/value. Failures are swallowed, and only
        // success is logged.
        string warningPath = $"{PathManager.Instance.warningFilePath}/{value}";
        string json = jObjectValue.ToString();
        try
        {
            LibAES256.Instance.Write(warningPath, json.ToString());
            Debug.Log(string.Format("File Write Ok"));
        }
        catch (Exception)
        {
        }
    }

    public void ReadConfigAndKeyCheck()
    {
    }
    
    /// <summary>
    /// 인치 설정
    /// </summary>
    private string SelectSettingInch()
    {
        // Maps SerialManager.inch to a resource name. For example, "50N" and "50K" both give
        // "setting_50.json". Any unlisted code gives an empty string, which callers treat as the
        // default settings.
        string inchSetting = "";
        if (SerialManager.Instance.inch == "24N")
        {
            inchSetting = "setting_24.json";

        }
        else if (SerialManager.Instance.inch == "32N")
        {
            inchSetting = "setting_32.json";
        }
        else if (SerialManager.Instance.inch == "50N" || SerialManager.Instance.inch == "50K")
        {
            inchSetting = "setting_50.json";
        }
        else if (SerialManager.Instance.inch == "27N")
        {
            inchSetting = "setting_27.json";
        }
        else if (SerialManager.Instance.inch == "55K")
        {
            inchSetting = "setting_55.json";
        }
        return inchSetting;
    }
    
    /// <summary>
    /// 언어 설정
    /// </summary>
    public void SetLanguage(string localeCode)
    {
        // LocalizationManager 로드 완료 시 선택한 언어가 적용되도록 이벤트 등록
        if(LocalizationManager.Instance != null)
        {
            // Handlers are added, not replaced. When LoadCompleteEvent fires, handlers from
            // repeated calls run in the order they were added, and the last locale set stays. With
            // no LocalizationManager the request is dropped.
            LocalizationManager.Instance.LoadCompleteEvent += () => LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(localeCode);
        }
    }
    
    /// <summary>
    /// ats의 OfflineContent 목록을 빈 배열로 초기화
    /// </summary>
    public void ResetOfflineContent()
    {
        if (atsJObject == null) return;

        // 대소문자 차이까지 커버: 모든 'OfflineContent' 키 제거
        var props = atsJObject.Properties()
            .Where(p => string.Equals(p.Name, "OfflineContent", StringComparison.OrdinalIgnoreCase))
            .ToList();

        foreach (var p in props) p.Remove();

        // 표준 키로 새로 생성
        atsJObject["OfflineContent"] = new JArray();
    }

    public bool SaveAtsBin()
    {
        // The NewVersion guard keeps objects without that key from replacing the stored file.
        // Callers get false and the write is skipped.
        if (atsJObject == null || atsJObject["NewVersion"] == null)
        {
            Debug.LogWarning("[SaveAtsBin] Invalid atsJObject, skip save");
            return false;
        }
        
        try
        {
            string atsPath = PathManager.Instance.atsBinPath;
            string backupPath = atsPath + ".bak";

            // 저장할 JSON이 정상인 경우에만, 기존 정상 파일을 백업으로 남김
            if (File.Exists(atsPath))
            {
                try
                {
                    // 기존 파일을 읽어서 정상인(=NewVersion 존재) 경우에만 .bak로 갱신
                    var existing = JObject.Parse(Read(atsPath));
                    if (existing != null && existing["NewVersion"] != null)
                    {
                        File.Copy(atsPath, backupPath, true);
                    }
                }
                catch
                {
                    // 기존 파일이 깨져 있으면 기존 백업을 보존 (백업을 갱신하지 않음)
                    Debug.LogWarning("[SaveAtsBin] Existing ats.bin is corrupted, keeping old backup");
                }
            }

            // 저장
            FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.ATSBin, atsJObject.ToString());
            return true;
        }
        catch (System.Exception)
        {
            // Any other failure, such as one from FileManager, returns false without logging.
            return false;
        }
    }
}
