/*
 * Checks the connected device's product identity against a web backend and caches what it learns
 * for the rest of startup. StartProductRegistrationFlow settles PcbSerialKey, either from the
 * sensor or, for old-style serials, by sending a key read from a file and keeping the serial the
 * server returns. The coupon, registration and short-serial coroutines then post their form twice
 * and act only when the two replies agree, checked through VerifyResponse or VerifyJsonResponse,
 * writing results into Global.Instance or ConfigManager. The beta coroutines send single requests
 * and set the public beta flags directly.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ProductService
{
    /// <summary>
    /// Held from the constructor but not read by any method shown here.
    /// </summary>
    private readonly StartUpManager manager;

    /// <summary>
    /// Set only when StartProductRegistrationFlow runs to its end; WaitUntilReady polls it.
    /// </summary>
    public bool isProductCheckComplete = false;

    /// <summary>
    /// Both beta flags start false and change only when GetBetaCheck gets a successful reply; a
    /// failed request leaves their previous values.
    /// </summary>
    public bool isBetaParticipant = false;
    public bool isBetaNoticeShown = false;

    /// <summary>
    /// Stays null until the registration flow resolves a key; the coupon and registration
    /// coroutines treat null or empty as "nothing to ask" and return defaults.
    /// </summary>
    public string PcbSerialKey { get; private set; } = null;
    public bool isBetaEnd { get; private set; } = false;

    /// <summary>
    /// Base address for the beta check and notice endpoints only; the other requests build full
    /// URLs inline or take them from PathManager.
    /// </summary>
    private string serverURL = "https://fentador.com/callemex/device/";


    public ProductService(StartUpManager manager)
    {
        this.manager = manager;
    }

    #region 1. 시작
    /// <summary>
    /// Coroutine that must finish before coupon or registration calls, since those read
    /// PcbSerialKey. It waits for the sensor first, then takes one of two paths depending on
    /// SerialManager's isOldSerial.
    /// </summary>
    public IEnumerator StartProductRegistrationFlow()
    {
        yield return Global.Instance.WaitingSensorConnect();

        if(!SerialManager.Instance.isOldSerial)
        {
            yield return Global.Instance.WaitingGetSensorKey();
            // A stored SerialNumber wins; the SerialManager key is used only when that value is
            // null, so an empty stored string is kept as is.
            PcbSerialKey = SettingManager.ats.SerialNumber ?? SerialManager.Instance.serialKey;
        }
        else
        {
            string oldSerialPath =  @"C:\FentaDor\Fentador\Launcher\Output\serial.txt";

            if (System.IO.File.Exists(oldSerialPath))
            {
                // Copies with overwrite set, so each run refreshes the local copy from the
                // launcher file when it exists; if it does not, the previously copied file, if
                // any, is read instead.
                System.IO.File.Copy(oldSerialPath, PathManager.Instance.oldSerialKeyPath, true);
            }

            string getKey = FileManager.Instance.GetOldSerialKey();
            if(string.IsNullOrEmpty(getKey))
            {
                // Exits before isProductCheckComplete is set, so WaitUntilReady keeps polling
                // after this failure.
                Global.Instance.error_GetKey = true;
                yield break;
            }
            // OldVerSerialCheck can fail silently and leave PcbSerialKey null; the flow still
            // marks itself complete afterwards.
            yield return OldVerSerialCheck(getKey);
        }
        isProductCheckComplete = true;
    }
    #endregion

    #region 2. 쿠폰 카운트 
    /// <summary>
    /// Asks the server for the coupon count tied to this user and device. Any missing input, failed
    /// request or disagreement between the two replies sets couponCount to 0, so callers always see
    /// a number.
    /// </summary>
    public IEnumerator StartGetCoupon()
    {
        string uri = $"https://fentador.com/callemex/device/CALLEMEX.GetCoupon.php";
        string mb_id = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);

        if (string.IsNullOrEmpty(mb_id) || string.IsNullOrEmpty(PcbSerialKey))
        {
            Global.Instance.couponCount = 0;
            yield break;
        }

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", PcbSerialKey),
            new MultipartFormDataSection("mb_id", mb_id)
        };

        // A separate list with the same fields, so the second request is built independently of
        // the first.
        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", PcbSerialKey),
            new MultipartFormDataSection("mb_id", mb_id)
        };

        string firstResult = null;
        bool firstSuccess = false;
        // The callbacks only record into these locals; the check below reads them after the
        // request coroutine has finished.
        yield return UnityWebRequestManager.Instance.PostRequest(uri, firstRequest,
            onSuccess: value =>
            {
                firstResult = value;
                firstSuccess = true;
            },
            onError: error =>
            {
                firstSuccess = false;
                Debug.LogWarning($"[GetCoupon] 1st request failed: {error}");
            });

        if (!firstSuccess)
        {
            Global.Instance.couponCount = 0;
            yield break;
        }

        string secondResult = null;
        bool secondSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, secondRequest,
            onSuccess: value =>
            {
                secondResult = value;
                secondSuccess = true;
            },
            onError: error =>
            {
                secondSuccess = false;
                Debug.LogWarning($"[GetCoupon] 2nd request failed: {error}");
            });

        if (!secondSuccess)
        {
            Global.Instance.couponCount = 0;
            yield break;
        }

        // The reply is plain text, so the whole trimmed body is compared, e.g. "3" and "3\n"
        // agree, while "3" and "4" reset the count to 0.
        if (VerifyResponse(firstResult, secondResult))
        {
            GetCouponSuccsee(firstResult);
            Debug.Log("[GetCoupon] 2nd verification passed");
        }
        else
        {
            Debug.LogWarning("[GetCoupon] 2nd verification failed - results mismatch");
            Global.Instance.couponCount = 0;
        }
    }


    /// <summary>
    /// Expects the body to be a bare integer; anything int.Parse rejects, such as "abc" or "3.5",
    /// gives 0 instead of an exception.
    /// </summary>
    private void GetCouponSuccsee(string value)
    {
        try
        {
            Global.Instance.couponCount = int.Parse(value);
        }
        catch
        {
            Global.Instance.couponCount = 0;
        }
    }

    /// <summary>
    /// Resets the coupon count to 0 whatever text it is given.
    /// </summary>
    private void GetCouponFail(string value)
    {
        Global.Instance.couponCount = 0;
    }
    #endregion

    #region 3. 상점 쿠폰수 가져오기

    /// <summary>
    /// Same two-request pattern as StartGetCoupon, but also needs the short serial from config and
    /// writes shopCouponCount. Errors are not logged here, they only zero the count.
    /// </summary>
    public IEnumerator StartGetShopCoupon()
    {
        string uri = $"https://fentador.com/callemex/device/CALLEMEX.ShopCoupon.php";
        string mb_id = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);
        string shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);

        if (string.IsNullOrEmpty(mb_id) || string.IsNullOrEmpty(PcbSerialKey) || string.IsNullOrEmpty(shortSerial))
        {
            Global.Instance.shopCouponCount = 0;
            yield break;
        }

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", PcbSerialKey),
            new MultipartFormDataSection("mb_id", mb_id),
            new MultipartFormDataSection("shortSerial", shortSerial)
        };

        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", PcbSerialKey),
            new MultipartFormDataSection("mb_id", mb_id),
            new MultipartFormDataSection("shortSerial", shortSerial)
        };

        string firstResult = null;
        bool firstSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, firstRequest,
            onSuccess: value =>
            {
                firstResult = value;
                firstSuccess = true;
            },
            onError: error =>
            {
                firstSuccess = false;
            });

        if (!firstSuccess)
        {
            Global.Instance.shopCouponCount = 0;
            yield break;
        }

        string secondResult = null;
        bool secondSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, secondRequest,
            onSuccess: value =>
            {
                secondResult = value;
                secondSuccess = true;
            },
            onError: error =>
            {
                secondSuccess = false;
            });

        if (!secondSuccess)
        {
            Global.Instance.shopCouponCount = 0;
            yield break;
        }

        if (VerifyResponse(firstResult, secondResult))
        {
            GetShopCouponSuccsee(firstResult);
            Debug.Log("[GetShopCoupon] 2nd verification passed");
        }
        else
        {
            Debug.LogWarning("[GetShopCoupon] 2nd verification failed");
            Global.Instance.shopCouponCount = 0;
        }
    }
    /// <summary>
    /// Logs the raw body, then parses it as a bare integer; a non-numeric body falls back to 0.
    /// </summary>
    private void GetShopCouponSuccsee(string value)
    {
        try
        {
            Debug.Log("[StartGetShopCoupon] "+value);
            Global.Instance.shopCouponCount = int.Parse(value);

        }
        catch
        {
            Global.Instance.shopCouponCount = 0;
        }
    }
    /// <summary>
    /// Resets the shop coupon count to 0 whatever text it is given.
    /// </summary>
    private void GetShopCouponFail(string value)
    {
        Global.Instance.shopCouponCount = 0;
    }
    #endregion

    #region 4. 이벤트 쿠폰 가져옴
    /// <summary>
    /// Sends the short serial under "serial" instead of the PCB key, so this call does not depend
    /// on PcbSerialKey. The reply is JSON, yet the two replies are compared as whole trimmed text,
    /// so any difference in body text counts as a mismatch.
    /// </summary>
    public IEnumerator StartGetEventCoupon()
    {
        string uri = $"https://fentador.com/callemex/device/CALLEMEX.EventCheck.php";

        string serial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        string mb_id = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);

        if (string.IsNullOrEmpty(mb_id) || string.IsNullOrEmpty(serial))
        {
            Global.Instance.hasEventCoupon = false;
            yield break;
        }

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "checkCoupon"),
            new MultipartFormDataSection("serial", serial),
            new MultipartFormDataSection("mb_id", mb_id)
        };

        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "checkCoupon"),
            new MultipartFormDataSection("serial", serial),
            new MultipartFormDataSection("mb_id", mb_id)
        };

        string firstResult = null;
        bool firstSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, firstRequest,
            onSuccess: response =>
            {
                firstResult = response;
                firstSuccess = true;
            },
            onError: error =>
            {
                firstSuccess = false;
                Debug.LogError($"[EventCoupon] 1st request failed: {error}");
            });

        if (!firstSuccess)
        {
            Global.Instance.hasEventCoupon = false;
            yield break;
        }

        string secondResult = null;
        bool secondSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, secondRequest,
            onSuccess: response =>
            {
                secondResult = response;
                secondSuccess = true;
            },
            onError: error =>
            {
                secondSuccess = false;
            });

        if (!secondSuccess)
        {
            Global.Instance.hasEventCoupon = false;
            yield break;
        }

        if (VerifyResponse(firstResult, secondResult))
        {
            try
            {
                JObject jsonResponse = JObject.Parse(firstResult);
                // A missing or non-boolean "hasCoupon" makes this cast throw, which lands in the
                // catch below and sets the flag to false.
                bool hasCoupon = (bool)jsonResponse["hasCoupon"];
                Global.Instance.hasEventCoupon = hasCoupon;
                Debug.Log($"[EventCoupon] 2nd verification passed - hasCoupon: {hasCoupon}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[EventCoupon] JSON parse error: {ex.Message}");
                Global.Instance.hasEventCoupon = false;
            }
        }
        else
        {
            Debug.LogWarning("[EventCoupon] 2nd verification failed");
            Global.Instance.hasEventCoupon = false;
        }
    }
    #endregion

    #region 5. 모든 쿠폰 가져오기
    /// <summary>
    /// Runs the three lookups one after another, each finishing before the next starts, so the
    /// global counts are all written when this returns.
    /// </summary>
    public IEnumerator StartGetAllCoupons()
    {
        yield return StartGetCoupon();
        yield return StartGetEventCoupon();
        yield return StartGetShopCoupon();
    }
    #endregion


    // 외부에서 대기할 수 있도록 상태 제공
    public IEnumerator WaitUntilReady()
    {
        // Polls every tenth of a second until both this service's check and the manager's boot
        // network check report done; it has no timeout.
        while (!isProductCheckComplete || !StartUpManager.Instance.bootNetworkCheck)
        {
            yield return new WaitForSeconds(0.1f);
        }
    }


    #region 7. 제품 등록
    /// <summary>
    /// Reports through onCompleted instead of a return value: 190 for a missing key, 999 with the
    /// network error on the first request, 998 when the second fails, 997 when the replies
    /// disagree, otherwise the server's own code and text.
    /// </summary>
    public IEnumerator RegisterProduct(System.Action<int, string> onCompleted)
    {
        if (string.IsNullOrEmpty(PcbSerialKey))
        {
            onCompleted?.Invoke(190, "Serial key is empty");
            yield break;
        }

        string uri = PathManager.Instance.serialCheckPhpPath;

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_pcbserial", PcbSerialKey)
        };

        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_pcbserial", PcbSerialKey)
        };

        string firstResult = null;
        bool firstSuccess = false;

        yield return UnityWebRequestManager.Instance.PostRequest(uri, firstRequest,
            onSuccess: value =>
            {
                firstResult = value;
                firstSuccess = true;
            },
            onError: error =>
            {
                firstSuccess = false;
                // Invoked from inside the request callback, so onCompleted fires before this
                // coroutine exits.
                onCompleted?.Invoke(999, error);
            });

        if (!firstSuccess)
            yield break;

        string secondResult = null;
        bool secondSuccess = false;

        yield return UnityWebRequestManager.Instance.PostRequest(uri, secondRequest,
            onSuccess: value =>
            {
                secondResult = value;
                secondSuccess = true;
            },
            onError: error =>
            {
                secondSuccess = false;
            });

        if (!secondSuccess)
        {
            onCompleted?.Invoke(998, "2nd verification request failed");
            yield break;
        }

        // Only the "code" field has to match; a single string argument binds to the single-key
        // overload, not the params version. The "txt" fields may differ between the two replies.
        if (VerifyJsonResponse(firstResult, secondResult, "code"))
        {
            HandleProductRegistrationResult(firstResult, onCompleted);
            Debug.Log("[RegisterProduct] 2nd verification passed");
        }
        else
        {
            Debug.LogWarning("[RegisterProduct] 2nd verification failed");
            onCompleted?.Invoke(997, "Verification failed - response mismatch");
        }
    }

    /// <summary>
    /// Reads "code" and "txt" from the first reply. Codes 1001 and 104 both mark registration as
    /// "Success" in config; every code, including those two, is still passed on to onCompleted.
    /// </summary>
    private void HandleProductRegistrationResult(string value, System.Action<int, string> onCompleted)
    {
        JObject jsonResponse = JObject.Parse(value);

        int code = jsonResponse["code"].ToObject<int>();
        string txt = jsonResponse["txt"].ToString();

        if (code == 1001 || code == 104)
        {
            ConfigManager.Instance.ATSWrite<string>(ConfigManager.ATSValue.Registration, "Success");
        }

        onCompleted?.Invoke(code, txt);
    }
    #endregion






    // 처음 정품 확인
    private IEnumerator OldVerSerialCheck(string serialKey)
    {
        // Sends the old-style key with the device's inchNum as its type and, when both replies
        // carry the same "serial", swaps in the server's serial as PcbSerialKey.
        string uri = PathManager.Instance.getSerialCheckPhpPath;

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_type", SerialManager.Instance.inchNum.ToString()),
            new MultipartFormDataSection("mb_serial", serialKey),
        };

        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_type", SerialManager.Instance.inchNum.ToString()),
            new MultipartFormDataSection("mb_serial", serialKey)
        };

        string firstResult = null;
        bool firstSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, firstRequest,
            onSuccess: value =>
            {
                firstResult = value;
                firstSuccess = true;
            },
            onError: err =>
            {
                firstSuccess = false;
                Debug.Log(err);
            });

        // On failure PcbSerialKey stays as it was and nothing is logged beyond the error line
        // above.
        if (!firstSuccess)
            yield break;

        string secondResult = null;
        bool secondSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(uri, secondRequest,
            onSuccess: value =>
            {
                secondResult = value;
                secondSuccess = true;
            },
            onError: err =>
            {
                secondSuccess = false;
            });

        if (!secondSuccess)
            yield break;

        if (VerifyJsonResponse(firstResult, secondResult, "serial"))
        {
            JObject jsonResponse = JObject.Parse(firstResult);
            // The literal stands in only when the reply has no "serial" field; since both replies
            // must agree, both lacking it also passes the check.
            PcbSerialKey = jsonResponse["serial"]?.ToString() ?? "00NSMT00000000001JAN2000FENTADOR";
            // Keeps SerialManager, this service and config in step: the key sent becomes the short
            // serial and the returned value the PCB serial.
            SerialManager.Instance.serialKey = PcbSerialKey;
            ConfigManager.Instance.ATSWrite<string>(ConfigManager.ATSValue.ShortSerial, serialKey); //단축시리얼
            ConfigManager.Instance.ATSWrite<string>(ConfigManager.ATSValue.SerialNumber, PcbSerialKey); //PCB시리얼

            Debug.Log("[OldVerSerialCheck] 2nd verification passed");
        }
        else
        {
            Debug.LogWarning("[OldVerSerialCheck] 2nd verification failed");
        }
    }


    // 짧은 시리얼을 받아옴
    public IEnumerator GetShortSerialKey(string serialKey)
    {
        string url = "https://fentador.com/callemex/device/3.0_Test/CALLEMEX.GetShortSerial.php";

        List<IMultipartFormSection> firstRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", serialKey),
        };

        List<IMultipartFormSection> secondRequest = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", serialKey)
        };

        string firstResult = null;
        bool firstSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(url, firstRequest,
            onSuccess: response =>
            {
                firstResult = response;
                firstSuccess = true;
            },
            onError: error =>
            {
                firstSuccess = false;
                Debug.LogError($"[GetShortSerialKey] 1st request failed: {error}");
            });

        if (!firstSuccess)
            yield break;

        string secondResult = null;
        bool secondSuccess = false;
        yield return UnityWebRequestManager.Instance.PostRequest(url, secondRequest,
            onSuccess: response =>
            {
                secondResult = response;
                secondSuccess = true;
            },
            onError: error =>
            {
                secondSuccess = false;
            });

        if (!secondSuccess)
            yield break;

        if (VerifyJsonResponse(firstResult, secondResult, "ShortSerial"))
        {
            try
            {
                JObject jsonResponse = JObject.Parse(firstResult);
                // The token is written as is; if both replies lack the field they still agree, and
                // a null token is written.
                ConfigManager.Instance.ATSWrite<JToken>(ConfigManager.ATSValue.ShortSerial, jsonResponse["ShortSerial"]);
                Debug.Log("[GetShortSerialKey] 2nd verification passed");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[GetShortSerialKey] JSON parse failed: {e.Message}");
            }
        }
        else
        {
            Debug.LogWarning("[GetShortSerialKey] 2nd verification failed");
        }
    }


    #region 베타 종료 정보 서버에서 가져옴
    /// <summary>
    /// Single request with a five-second timeout. isBetaEnd is set from "betaEnded" only when
    /// "status" is "ok"; a reply with any other status leaves the previous value, while network or
    /// parse failures force false.
    /// </summary>
    public IEnumerator GetBetaEnd()
    {
        string Url = "https://fentador.com/callemex/device/CALLEMEX.BetaStatus.php";

        using (UnityWebRequest www = UnityWebRequest.Post(Url, new WWWForm()))
        {

            www.timeout = 5;

            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    var response = JObject.Parse(www.downloadHandler.text);
                    if (response["status"]?.ToString() == "ok")
                    {
                        // A missing "betaEnded" field resolves to false through the
                        // null-coalescing fallback.
                        isBetaEnd = response["betaEnded"]?.ToObject<bool>() ?? false;
                    }
                }
                catch (System.Exception) { isBetaEnd = false; }
            }
            else
            {
                isBetaEnd = false;
            }
        }
    }

    /// <summary>
    /// Shape for JsonUtility; fields absent from the reply stay 0, which reads as false below.
    /// </summary>
    [System.Serializable]
    private class BetaCheckResponse
    {
        public int betaCheck;
        public int noticeShown;
    }

    /// <summary>
    /// Sets both beta flags from integer fields, where only the value 1 means true, e.g. betaCheck
    /// 2 gives false. Parse errors are swallowed and leave the flags unchanged, as does a failed
    /// request.
    /// </summary>
    public IEnumerator GetBetaCheck(string pcbSerial)
    {

        WWWForm form = new WWWForm();
        form.AddField("pcbSerial", pcbSerial);

        using (UnityWebRequest www = UnityWebRequest.Post(serverURL + "CALLEMEX_GetBetaCheck.php", form))
        {
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    var response = JsonUtility.FromJson<BetaCheckResponse>(www.downloadHandler.text);
                    isBetaParticipant = response.betaCheck == 1;
                    isBetaNoticeShown = response.noticeShown == 1;
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Tells the server the notice was shown; the response is not read and isBetaNoticeShown is not
    /// updated locally, so a later GetBetaCheck is what refreshes it.
    /// </summary>
    public IEnumerator SetBetaNoticeShown(string pcbSerial)
    {
        WWWForm form = new WWWForm();
        form.AddField("pcbSerial", pcbSerial);

        using (UnityWebRequest www = UnityWebRequest.Post(serverURL + "CALLEMEX_SetBetaNoticeShown.php", form))
        {
            yield return www.SendWebRequest();
        }
    }

    #endregion
    /// <summary>
    /// Null or empty on either side never verifies. Otherwise the bodies must match after trimming,
    /// ignoring letter case, so "OK " and "ok" count as the same.
    /// </summary>
    private bool VerifyResponse(string first, string second)
    {
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
        {
            return false;
        }

        return string.Equals(first.Trim(), second.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Compares one field's string form across two JSON replies. If both lack the field, null
    /// equals null and the check passes. When either body is not a JSON object, parsing throws and
    /// the whole-text comparison decides instead.
    /// </summary>
    private bool VerifyJsonResponse(string first, string second, string keyToCompare)
    {
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
        {
            return false;
        }

        try
        {
            JObject jsonFirst = JObject.Parse(first);
            JObject jsonSecond = JObject.Parse(second);

            string valueFirst = jsonFirst[keyToCompare]?.ToString();
            string valueSecond = jsonSecond[keyToCompare]?.ToString();

            return string.Equals(valueFirst, valueSecond, System.StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return VerifyResponse(first, second);
        }
    }

    /// <summary>
    /// Every listed key must match in the same case-insensitive way; an empty key list passes for
    /// any two non-empty JSON objects. Parse failure falls back to comparing the whole bodies.
    /// </summary>
    private bool VerifyJsonResponse(string first, string second, params string[] keysToCompare)
    {
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(second))
        {
            return false;
        }

        try
        {
            JObject jsonFirst = JObject.Parse(first);
            JObject jsonSecond = JObject.Parse(second);

            foreach (string key in keysToCompare)
            {
                string valueFirst = jsonFirst[key]?.ToString();
                string valueSecond = jsonSecond[key]?.ToString();

                if (!string.Equals(valueFirst, valueSecond, System.StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
        catch
        {
            return VerifyResponse(first, second);
        }
    }
}
