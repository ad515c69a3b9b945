/*
 * Builds one entry of a content list: its display name, a dimmed color for entries that still need
 * installing, free or paid ribbons, bookmark and single/multi badges, focus styling and a
 * thumbnail. SetItem fills every part from a ContentsInfo and can be called again to reuse the
 * item for another entry. When the entry has no sprite, a placeholder is shown and a coroutine
 * fetches the thumbnail. A static set of content codes, shared by all instances, lets only the
 * first item that asks for a code call the thumbnail loader. Other items asking for that code poll
 * the shared info for about five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrefabsContent : MonoBehaviour
{
    [SerializeField] Image contentIcon;
    [SerializeField] Image bookmarkOffImg;
    [SerializeField] Image bookmarkOnImg;
    [SerializeField] Image singleBadge;
    [SerializeField] Image multiBadge;
    [SerializeField] Image infoIcon;
    [SerializeField] Image rightIcon;
    [SerializeField] LayoutElement layoutElement;
    [SerializeField] TextMeshProUGUI contentName;
    [SerializeField] GameObject freeRibbon;
    [SerializeField] GameObject paidRibbon;

    [SerializeField] Sprite loadingPlaceholder;

    ContentsDataManager.ContentsInfo contentsInfo;

    /// <summary>
    /// Shared by every instance: content codes whose thumbnail is being loaded right now, so a
    /// second item with the same code waits instead of loading again.
    /// </summary>
    private static readonly HashSet<string> _thumbLoading = new();
    private Coroutine _thumbRoutine = null;
    /// <summary>
    /// The code this instance added to _thumbLoading. It is kept so an interrupted load can remove
    /// it, and it is null whenever this instance holds none.
    /// </summary>
    private string _loadingKey = null;

    // 대문자 기준으로 하나라도 틀리면 실패
    private static readonly Dictionary<string, string> _nameConvert = new Dictionary<string, string>
    {
        { "31DIVISION" , "국군 정례 사격" },
        { "3D POLICE" , "경찰 정례 사격 3D" },
        { "3D POLICE PRACTICE" , "경찰 정례 사격 3D\n-연습모드-" },
        { "3D POLICE SPECIAL" , "경찰청 특별 사격" },
        { "ADVANCED SECURITY COURSE" , "경찰 경호 심화 과정" },
        { "GT-22 & REVOLVER" , "GT-22 & 리볼버" },
        { "IN-FLIGHT TRAINING" , "기내난동트레이닝" },
        { "POLICE" , "경찰 정례 사격" },
        { "POLICE BASIC TARGET" , "경찰 경호 기본 표적" },
        { "POLICE COOPERATE" , "흉기 난동 공조 훈련" },
        { "POLICE FAST SHOT" , "경찰 속사 훈련" },
        { "POLICE VIDEO TRAINING" , "흉기 피습 대응 훈련" },
        { "POLICE ZEROING" , "영점 표적" },
    };

    /// <summary>
    /// Example: a master entry named "3d police (MASTER)" becomes "3d police", is upper-cased for
    /// the lookup and is shown as the mapped name. Non-master names are not trimmed, so stray
    /// spaces make the lookup miss.
    /// </summary>
    public void SetItem(ContentsDataManager.ContentsInfo contentsInfo)
    {
        this.contentsInfo = contentsInfo;

        // 콘텐츠네임 세팅 안보이는 기호 제거
        string trimmedName = contentsInfo.isMaster ? contentsInfo.contentName.Replace("(MASTER)", "").Trim() : contentsInfo.contentName;

        // 영어로 들어있는 이름 변경
        if (_nameConvert.TryGetValue(trimmedName.ToUpper(), out var displayName))
        {
            trimmedName = displayName;
        }

        contentName.text = trimmedName;

        Color statusColor = contentsInfo.needInstall ? Color.gray : Color.white;
        contentIcon.color = statusColor;
        contentName.color = statusColor;

        // 컨텐츠 북마크 설정 ON/OFF
        bookmarkOnImg.gameObject.SetActive(contentsInfo.bookMark);
        bookmarkOffImg.gameObject.SetActive(!contentsInfo.bookMark);

        // 싱글 멀티 이미지 설정
        singleBadge.gameObject.SetActive(!contentsInfo.isMaster);
        multiBadge.gameObject.SetActive(contentsInfo.isMaster);

        // Both ribbons are cleared first because a reused item may still show the previous entry's
        // ribbon. When an entry is both paid and free, the paid ribbon is shown, and installed
        // entries show neither.
        freeRibbon.SetActive(false);
        paidRibbon.SetActive(false);

        // 설치가 필요한 경우
        if (contentsInfo.needInstall)
        {
            if (contentsInfo.needBuy)
            {
                paidRibbon.SetActive(true);
            }
            // 무료콘텐츠 설치 
            else if (contentsInfo.freeContents)
            {
                freeRibbon.SetActive(true);
            }
        }

        // 무조건 꺼주기
        if (_thumbRoutine != null)
        {
            // Releasing the previous item's code matters here: without it the code would stay in
            // _thumbLoading, and any later item would wait five seconds instead of loading.
            StopCoroutine(_thumbRoutine);
            _thumbRoutine = null;
            ReleaseThumbLoading();
        }

        if (contentsInfo.cpSprite != null)
        {
            ApplyThumb(contentsInfo.cpSprite);
        }
        else
        {
            if (loadingPlaceholder)
                ApplyThumb(loadingPlaceholder);
                
            // The info object is passed by reference, and the loaded sprite is stored on it, so
            // other items bound to the same object can reuse it.
            _thumbRoutine = StartCoroutine(EnsureThumbnailLoaded(contentsInfo));
        }
    }

    private void ApplyThumb(Sprite s)
    {
        contentIcon.sprite = s;
        contentIcon.type = Image.Type.Simple;
        contentIcon.preserveAspect = true;
    }

    private void ReleaseThumbLoading()
    {
        if (_loadingKey != null)
        {
            _thumbLoading.Remove(_loadingKey);
            _loadingKey = null;
        }
    }

    IEnumerator EnsureThumbnailLoaded(ContentsDataManager.ContentsInfo info)
    {
        string key = info.contentCode;
        // The first instance to claim a code becomes its loader. Every other instance with the
        // same code only waits.
        bool isLoader = !_thumbLoading.Contains(key);

        if (isLoader)
        {
            _thumbLoading.Add(key);
            _loadingKey = key;

            // The callback writes into info.cpSprite, which is the field that waiting instances
            // poll.
            yield return ContentsManager.Instance.ThumbnailLoader.LoadThumbnail(
                info,
                sprite => info.cpSprite = sprite
            );

            _thumbLoading.Remove(key);
            _loadingKey = null;
        }
        else
        {
            // 다른 사람이 로딩 중 → 끝날 때까지 기다리면서 5초 초과시 종료
            float t = 0f;
            // The loop polls every 0.1 s and stops after about 50 polls (roughly 5 s). If no
            // sprite appears by then, the placeholder stays.
            while (info.cpSprite == null && t < 5f)
            {
                t += 0.1f;
                yield return new WaitForSeconds(0.1f);
            }
        }

        // 여전히 같은 아이템이면 표시
        if (this != null && contentsInfo == info && info.cpSprite != null)
        {
            // The sprite is applied only if this item still shows the same info, since SetItem may
            // have rebound it meanwhile. `this != null` relies on Unity's check for destroyed
            // objects.
            ApplyThumb(info.cpSprite);
        }

        _thumbRoutine = null;
    }

    /// <summary>
    /// Flips the flag on the info passed in, which need not be the one stored by SetItem, and shows
    /// that object's new state.
    /// </summary>
    public void BookmarkOnOff(ContentsDataManager.ContentsInfo contentsInfo)
    {
        contentsInfo.bookMark = !contentsInfo.bookMark;

        bookmarkOnImg.gameObject.SetActive(contentsInfo.bookMark);
        bookmarkOffImg.gameObject.SetActive(!contentsInfo.bookMark);
    }

    /// <summary>
    /// Redraws the bookmark icons from the stored info, for example after the flag was changed on
    /// that object elsewhere.
    /// </summary>
    public void RefreshBookmarkIcon()
    {
        bookmarkOnImg.gameObject.SetActive(contentsInfo.bookMark);
        bookmarkOffImg.gameObject.SetActive(!contentsInfo.bookMark);
    }

    public ContentsDataManager.ContentsInfo ReturnContentsInfo()
    {
        return contentsInfo;
    }

    public void FocusContents()
    {
        infoIcon.gameObject.SetActive(false);
        rightIcon.gameObject.SetActive(true);

        // Focus enlarges the item by 6% in width and 10% in height. FocusExitContents restores the
        // scale.
        transform.localScale = new Vector2(1.06f, 1.1f);
    }

    public void FocusExitContents()
    {
        infoIcon.gameObject.SetActive(true);
        rightIcon.gameObject.SetActive(false);

        transform.localScale = Vector2.one;
    }

    public void OnFocusEnter()
    {
        FocusContents();
    }

    public void OnFocusExit()
    {
        FocusExitContents();
    }

    void OnDisable()
    {
        // Unity stops coroutines when the object is disabled, but the shared code would stay
        // claimed. Releasing it here lets another item load that thumbnail.
        if (_thumbRoutine != null)
        {
            StopCoroutine(_thumbRoutine);
            _thumbRoutine = null;
            ReleaseThumbLoading();
        }
    }
}
