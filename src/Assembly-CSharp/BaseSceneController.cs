using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base of the scene pages (Title, Boot, LanguageSelect, Warning, CommandPost).
/// Passes Global's clicks and arcade keys on to the page and loads the next scene.
/// Some pages declare their own private Awake/OnDestroy, which hide the ones here,
/// so the setup runs from Start (every page calls base.Start()) and the handlers
/// let go of Global by themselves once the page is destroyed.
/// </summary>
public abstract class BaseSceneController : MonoBehaviour
{
    private Global boundGlobal;
    private bool postAwakeDone;

    #region LifeCycle

    protected virtual void Awake()
    {
        RunPostAwake();
    }

    protected virtual void Start()
    {
        // A page with its own Awake never reached the one above.
        RunPostAwake();
        BindGlobalEvents();
    }

    protected virtual void OnDestroy()
    {
        UnbindGlobalEvents();
    }

    /// <summary>
    /// Hook for the page's own setup, called once after the base setup.
    /// </summary>
    protected virtual void PostAwake()
    {
    }

    #endregion

    #region Global Event

    protected virtual void Global_PassOnClickEvent(GameObject targetObj)
    {
    }

    protected virtual void Global_PassOnArcadeEvent(string keys)
    {
    }

    private void BindGlobalEvents()
    {
        if (boundGlobal != null)
            return;

        if (Global.Instance == null)
        {
            Debug.LogWarning($"[BaseSceneController] {name}: Global not found, input is not connected");
            return;
        }

        boundGlobal = Global.Instance;
        boundGlobal.PassOnClickEvent += OnGlobalClick;
        boundGlobal.PassOnArcadeEvent += OnGlobalArcade;

        // Shots from the sensor leave their bullet mark on the current page.
        boundGlobal.nowPage = gameObject;
    }

    private void UnbindGlobalEvents()
    {
        if (ReferenceEquals(boundGlobal, null))
            return;

        boundGlobal.PassOnClickEvent -= OnGlobalClick;
        boundGlobal.PassOnArcadeEvent -= OnGlobalArcade;
        boundGlobal = null;
    }

    private void OnGlobalClick(GameObject targetObj)
    {
        // Destroyed without base.OnDestroy (hidden by the page's own OnDestroy).
        if (this == null)
        {
            UnbindGlobalEvents();
            return;
        }

        Global_PassOnClickEvent(targetObj);
    }

    private void OnGlobalArcade(string keys)
    {
        if (this == null)
        {
            UnbindGlobalEvents();
            return;
        }

        Global_PassOnArcadeEvent(keys);
    }

    #endregion

    #region Function

    protected void LoadScene(string sceneName)
    {
        Debug.Log($"[BaseSceneController] LoadScene: {sceneName}");
        SceneManager.LoadScene(sceneName);
    }

    private void RunPostAwake()
    {
        if (postAwakeDone)
            return;

        postAwakeDone = true;
        PostAwake();
    }

    #endregion
}
