/*
 * One key of an on-screen keyboard for WifiInputPage, identified by the string keyId. An owning
 * page can bind it with SetOwner and highlight it with SetFocus. Awake records the starting scale
 * and fills in a missing target graphic from this object's own components.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

[RequireComponent(typeof(RectTransform))]
public class KeyButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    [Header("Key Identity")]
    public string keyId;

    [Header("Visual")]
    [SerializeField] private UnityEngine.UI.Graphic targetGraphic;
    [SerializeField] private float pressedScale = 0.90f;

    [Header("Backspace Repeat")]
    [SerializeField] private bool repeatBackspace = true;
    [SerializeField] private float repeatDelay = 0.45f;  // Initial delay before repeat starts
    [SerializeField] private float repeatRate = 0.06f;    // Interval between repeats

    private WifiInputPage owner;
    private Vector3 baseScale;
    private bool pressed;
    private Coroutine repeatCo;

    void Awake()
    {
        // Saved once in Awake as the unscaled reference size that pressedScale multiplies.
        baseScale = transform.localScale;
        if (!targetGraphic) targetGraphic = GetComponent<UnityEngine.UI.Graphic>();
        var tmp = GetComponent<TMP_Text>();
        // Lets the TMP label receive pointer raycasts, so the key can get the pointer events this
        // class implements.
        if (tmp) tmp.raycastTarget = true;
    }

    /// <summary>
    /// Stores the page that this key reports its keyId to.
    /// </summary>
    public void SetOwner(WifiInputPage o) => owner = o;

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
    }

    // --- Common ---
    void SendKeyOnce()
    {
        if (!owner) owner = GetComponentInParent<WifiInputPage>();
        Debug.Log($"[KeyButton] Pressed keyId={keyId}");
        owner?.OnKeyPressed(keyId);
    }

    bool IsBackspace()
    {
        if (string.IsNullOrEmpty(keyId)) return false;
        var k = keyId.ToUpperInvariant();
        return (k == "BACK" || k == "DEL" || k == "BACKSPACE");
    }

    IEnumerator Repeat()
    {
        // Initial delay
        yield return new WaitForSeconds(repeatDelay);
        while (true)
        {
            SendKeyOnce();
            yield return new WaitForSeconds(repeatRate);
        }
    }

    void PressVisual(bool on)
    {
        transform.localScale = on ? baseScale * pressedScale : baseScale;
    }

    /// <summary>
    /// Recolors the key's TMP label yellow when focused and white otherwise. It does nothing if the
    /// object has no TMP_Text.
    /// </summary>
    public void SetFocus(bool on)
    {
        var tmp = GetComponent<TMP_Text>();
        if (tmp != null)
            tmp.color = on ? Color.yellow : Color.white;
    }
}
