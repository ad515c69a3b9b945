/*
 * Shows a numbered error message on a single shared panel. Awake makes the first instance the
 * static Instance and destroys later copies. Callers set the message with ErrorTextSet and then
 * show or hide the panel with ErrorSetActive.
 */
using UnityEngine;
using TMPro;

public class ErrorPanel : MonoBehaviour
{
    public static ErrorPanel Instance;

    [SerializeField] private TextMeshProUGUI errorInfo;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        // This runs for the kept instance too, so the panel starts hidden until
        // ErrorSetActive(true) is called.
        gameObject.SetActive(false);
    }

    #region StartProcess

    public void ErrorTextSet(Global.ErrorCode errorCode)
    {
        // A code with no case here leaves errorInfo showing its previous text.
        switch (errorCode)
        {
            case Global.ErrorCode.ERRORCODE_190:
                errorInfo.text = "Error Code 190";
                break;
            case Global.ErrorCode.ERRORCODE_200:
                errorInfo.text = "Error Code 200";
                break;
            case Global.ErrorCode.ERRORCODE_201:
                errorInfo.text = "Error Code 201";
                break;
            case Global.ErrorCode.ERRORCODE_300:
                errorInfo.text = "Error Code 300";
                break;
            case Global.ErrorCode.ERRORCODE_301:
                errorInfo.text = "Error Code 301";
                break;
            case Global.ErrorCode.ERRORCODE_500:
                errorInfo.text = "Error Code 500";
                break;

        }
    }

    public void ErrorSetActive(bool value)
    {
        gameObject.SetActive(value);
    }

    #endregion
}
