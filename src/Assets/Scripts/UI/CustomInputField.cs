using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// TMP 없이 최소 입력 필드. UGUI Text UI에 입력한 문자를 표시합니다.
/// - 키보드 입력(HID 포함) 수신
/// - 외부 UI로만 텍스트 표시(자신은 표시하지 않음)
/// </summary>
public class CustomInputField : MonoBehaviour
{
    [Header("표시용 텍스트(UGUI Text)")]
    [SerializeField] private Text inputFieldText;
    [Header("플레이스홀더(예: 'Enter Password...') 오브젝트")]
    [SerializeField] private GameObject externalPlaceholder;
    [Header("옵션")]
    [SerializeField] private bool useBulletMask = true;
    [SerializeField] private char bullet = '•';
    [SerializeField] private bool submitOnEnter = true;
    [SerializeField] private bool clearOnSubmit = false;

    private string _buffer = "";

    public event Action<string> EnterEvent;
    public event Action ESCEvent;
    public event Action OnSubmit;   // 제출 함수에서 호출 
    public string text { get => _buffer; set { _buffer = value ?? ""; UpdateRenderedText(); RefreshPlaceholder(); } }

    private void Awake()
    {
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    private void Update()
    {
        // 비활성화 상태에서는 입력 처리 안 함
        if (!gameObject.activeSelf) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ESCEvent?.Invoke();
            return;
        }

        string inputString = Input.inputString;
        if (string.IsNullOrEmpty(inputString)) return;

        bool changed = false;

        foreach (char c in inputString)
        {
            if (c == '\b') // Backspace
            {
                if (_buffer.Length > 0)
                {
                    _buffer = _buffer.Substring(0, _buffer.Length - 1);
                    changed = true;
                }
            }
            else if (c == '\n' || c == '\r') // Enter
            {
                if (submitOnEnter) Submit();
            }
            else
            {
                _buffer += c;
                changed = true;
            }
        }

        if (changed)
        {
            UpdateRenderedText();
            RefreshPlaceholder();
        }
    }

    /// <summary>입력값 초기화</summary>
    public void Clear()
    {
        _buffer = string.Empty;
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    /// <summary>외부 코드에서 문자열 주입(예: 테스트)</summary>
    public void InputText(string t)
    {
        if (string.IsNullOrEmpty(t))
        {
            return;
        }
        _buffer += t;
        UpdateRenderedText();
        RefreshPlaceholder();
    }

    /// <summary>현재 버퍼 반환 후 비우기</summary>
    public string ReturnInputText()
    {
        var t = _buffer;
        Clear();
        return t;
    }

    // 외부 코드 호환용 더미 (TMP 제거)
    public void MoveTextEnd(bool shift) { }
    public void MoveTextEnd() { }

    /// <summary>
    /// Unity onEndEdit 또는 외부에서 제출 버튼에 연결
    /// </summary>
    public void Submit()
    {
        EnterEvent?.Invoke(_buffer);
        OnSubmit?.Invoke();
        if (clearOnSubmit) Clear();
    }

    private void UpdateRenderedText()
    {
        if (!inputFieldText) return;

        if (useBulletMask)
        {
            inputFieldText.text = new string(bullet, _buffer.Length);
        }
        else
        {
            inputFieldText.text = _buffer; // 보통 비추천이지만 옵션 제공
        }
    }

    private void RefreshPlaceholder()
    {
        if (externalPlaceholder != null)
        {
            externalPlaceholder.SetActive(string.IsNullOrEmpty(_buffer));
        }
    }

    // 선택: 인스펙터/런타임에서 조정
    public void SetMasking(bool on) { useBulletMask = on; UpdateRenderedText(); }
    public void SetPlaceholder(GameObject go) { externalPlaceholder = go; RefreshPlaceholder(); }
}
