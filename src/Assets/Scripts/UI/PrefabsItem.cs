/*
 * Displays one content entry as a card in a list. SetItem fills the thumbnail, bookmark state,
 * install tint and free/paid banner, then keeps the ContentsInfo. SelectItem and UnSelectItem
 * scale the card and the active bookmark icon and toggle the focus frame, reading the stored
 * bookMark flag, so SetItem must come first. BookMarkOnOff replaces the stored info and swaps the
 * bookmark icons.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabsItem : MonoBehaviour
{
    /// <summary>
    /// Selection widens the card by 10% horizontally only.
    /// </summary>
    Vector3 vector3Select = new Vector3(1.1f, 1f, 1f);
    /// <summary>
    /// Applied to a child of the 1.1-wide card, so the icon ends up about 1.1 × 0.9 = 0.99 wide and
    /// looks nearly unstretched.
    /// </summary>
    Vector3 vector3BookMarkSelect = new Vector3(0.9f, 1f, 1f);
    Vector3 vector3NewMarkSelect = new Vector3(1f, 1.1f, 1f);
    Vector3 vector3NewIconMovePosition = new Vector3(409,14.5f,0f);
    Vector3 vector3NewIconPosition = new Vector3(409, 19.25f, 0f);

    [SerializeField] public Image thumbnailImage;
    [SerializeField] public GameObject bookmarkOffImage;
    [SerializeField] public GameObject bookmarkOnImage;
    [SerializeField] public Image freeBanner;
    [SerializeField] public Image paidBanner;
    [SerializeField] public Text thumbnailText;
    [SerializeField] public GameObject focusImage;
    [SerializeField] public GameObject rotateLoadingImg;

    string gameName;
    string package;
    string key = "";

    ContentsDataManager.ContentsInfo contentsInfo;
    public void UnSelectItem()
    {
        transform.localScale = Vector3.one;

        // Only the bookmark icon that matches the stored flag is reset.
        if (contentsInfo.bookMark)
        {
            bookmarkOnImage.transform.localScale = Vector3.one;
        }
        else
        {
            bookmarkOffImage.transform.localScale = Vector3.one;
        }
        focusImage.SetActive(false);
    }

    public void SelectItem()
    {
        transform.localScale = vector3Select;

        if (contentsInfo.bookMark)
        {
            bookmarkOnImage.transform.localScale = vector3BookMarkSelect;
        }
        else
        {
            bookmarkOffImage.transform.localScale = vector3BookMarkSelect;
        }

        focusImage.SetActive(true);
    }

    /// <summary>
    /// Fields are read from the parameter, and the field is assigned only at the end, so
    /// Select/UnSelect see the new info only after this returns.
    /// </summary>
    public void SetItem(ContentsDataManager.ContentsInfo contentsInfo)
    {
        gameName = contentsInfo.contentName;

        // Master and slave variants share one sprite. The key has both tags removed, so
        // "Game(MASTER)" becomes "Game".
        if (gameName.Contains("(MASTER)") || gameName.Contains("(SLAVE)"))
        {
            key = gameName.Replace("(MASTER)", "");
            key = key.Replace("(SLAVE)", "");

            thumbnailImage.sprite = contentsInfo.masterslaveSprite;
        }
        else
        {
            // Without a loaded thumbnail, a loading spinner is shown and the sprite stays
            // unchanged.
            if(contentsInfo.cpSprite == null)
            {
                rotateLoadingImg.SetActive(true);
            }
            else
            {
                thumbnailImage.sprite = contentsInfo.cpSprite;
            }
        }

        if (contentsInfo.bookMark)
        {
            bookmarkOnImage.SetActive(true);
            bookmarkOffImage.SetActive(false);
        }
        else
        {
            bookmarkOnImage.SetActive(false);
            bookmarkOffImage.SetActive(true);
        }

        // Content that still needs installing is tinted gray.
        if (contentsInfo.needInstall)
        {
            thumbnailImage.color = Color.gray;
        }
        else
        {
            thumbnailImage.color = Color.white;
        }


        // Any type other than free shows the paid banner.
        if (contentsInfo.contentType == ContentsDataManager.ContentType.free)
        {
            freeBanner.gameObject.SetActive(true);
            paidBanner.gameObject.SetActive(false);
        }
        else
        {
            freeBanner.gameObject.SetActive(false);
            paidBanner.gameObject.SetActive(true);
        }

        // The image is sized to the sprite's native pixels first, then drawn as sliced.
        thumbnailImage.SetNativeSize();
        thumbnailImage.type = Image.Type.Sliced;

        gameObject.SetActive(true);

        this.contentsInfo = contentsInfo;
    }

    public ContentsDataManager.ContentsInfo ReturnContentsInfo()
    {
        return contentsInfo;
    }

    /// <summary>
    /// Only the icons are swapped; the card's scale is left as it is.
    /// </summary>
    public void BookMarkOnOff(ContentsDataManager.ContentsInfo contentsInfo)
    {
        this.contentsInfo = contentsInfo;

        if (this.contentsInfo.bookMark)
        {
            bookmarkOnImage.SetActive(true);
            bookmarkOffImage.SetActive(false);
        }
        else
        {
            bookmarkOnImage.SetActive(false);
            bookmarkOffImage.SetActive(true);
        }
    }
}
