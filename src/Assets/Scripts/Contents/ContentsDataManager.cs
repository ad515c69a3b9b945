/*
 * Turns JSON package catalogs into lists of ContentsInfo entries, with one list for each source:
 * default, free service, paid and the full catalog. Each Get method clears its list, parses the
 * text and reads the top-level "package" array. It adds one entry per element, taking name, ver
 * and fullname, and sets the buy, install and type flags according to which method was called. The
 * root of the last catalog that parsed for each source is kept in a private field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ContentsDataManager
{
    /// <summary>
    /// Each field holds the root of the last JSON that parsed; a failed parse leaves the previous
    /// root in place because the assignment never runs.
    /// </summary>
    private JObject defaultContentsJObject;
    private JObject freeContentsJObject;
    private JObject buyContentsJObject;
    private JObject allContentsJObject;

    public enum ContentType
    {
        None,       //없음
        free,       //무료콘텐츠
        freeService,//무료서비스
        paid,       //유료
    }

    /// <summary>
    /// One catalog entry; needInstall, needBuy and newContents start true and stay so unless a
    /// parser overrides them.
    /// </summary>
    public class ContentsInfo
    {
        public Texture2D texture;
        public Sprite cpSprite;
        public string contentCode;
        public string contentVer;
        public string installedVer;
        public string contentName;
        public bool freeContents;
        public ContentType contentType;
        public bool bookMark;
        public bool needRegi;
        public bool isMaster;
        public Sprite masterslaveSprite;
        public bool needUpdate;
        public int playCount;
        public bool newContents = true;

        public bool needInstall = true;
        public bool needBuy = true;
        /// <summary>
        /// Copies only the sprite reference from the other entry; texture and the other fields are
        /// left untouched.
        /// </summary>
        public void SetThumbnail(ContentsInfo contentsInfo)
        {
            this.cpSprite = contentsInfo.cpSprite;
        }
    }

    public List<ContentsInfo> DefaultContents { get; } = new List<ContentsInfo>();
    public List<ContentsInfo> FreeContents { get; } = new List<ContentsInfo>();
    public List<ContentsInfo> BuyContents { get; } = new List<ContentsInfo>();
    /// <summary>
    /// Unlike the three lists above, these two have setters, so callers may swap in a different
    /// list instance.
    /// </summary>
    public List<ContentsInfo> AllContents { get; set; } = new List<ContentsInfo>();
    public List<ContentsInfo> MergeContents { get; set; } = new List<ContentsInfo>();

    private string[] checkAppList = { "game1", "game4", "game5", "game6", "game7", "game14", "game17", "game18", "game100", "game103", "game105", "game2000", "game2001", "game3000", "game3001", "game7000", "game51012", "game51021" };

    public void GetDefaultContents(string json)
    {

        // The list is cleared before parsing, so a bad or empty payload leaves it empty rather
        // than holding stale entries.
        DefaultContents.Clear();
        try
        {
            defaultContentsJObject = JObject.Parse(json);
            JArray packages = defaultContentsJObject["package"] as JArray;
            // A missing "package" key, or one that is not an array, ends the call quietly with the
            // list empty.
            if (packages == null)
            {
                return;
            }
            foreach (var pkg in packages)
            {
                // Missing keys become null strings through the null-conditional access;
                // needInstall keeps its default of true.
                var contentsInfo = new ContentsInfo
                {
                    contentCode = pkg["name"]?.ToString(),
                    contentVer = pkg["ver"]?.ToString(),
                    contentName = pkg["fullname"]?.ToString(),
                    needBuy = false,
                    freeContents = true,
                    contentType = ContentType.free
                };

                DefaultContents.Add(contentsInfo);
            }
        }
        catch (Exception)
        {
            // If an exception occurs after some packages were added, those entries stay in the
            // list.
            Debug.LogWarning("[GetDefaultContents] JSON parse failed");
        }
    }

    public void GetFreeContents(string json)
    {
        FreeContents.Clear();
        try
        {
            freeContentsJObject = JObject.Parse(json);
            JArray packages = freeContentsJObject["package"] as JArray;
            if (packages == null)
            {
                return;
            }

            foreach (var pkg in packages)
            {
                // Free service entries need no purchase but are marked non-free, so freeContents
                // alone does not separate them from paid ones; contentType does.
                var contentsInfo = new ContentsInfo
                {
                    contentCode = pkg["name"]?.ToString(),
                    contentVer = pkg["ver"]?.ToString(),
                    contentName = pkg["fullname"]?.ToString(),
                    needBuy = false,
                    needInstall = true,
                    freeContents = false,
                    contentType = ContentType.freeService
                };
                FreeContents.Add(contentsInfo);
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("[GetFreeContents] JSON parse failed");

        }
    }

    public void GetBuyContents(string json)
    {

        BuyContents.Clear();
        // Only the parse is guarded here, so an exception while reading packages below reaches the
        // caller instead of being logged.
        try
        {
            buyContentsJObject = JObject.Parse(json);
        }
        catch (Exception)
        {
            Debug.LogWarning("[GetBuyContents] JSON parse failed");
            return;
        }
        JArray packages = buyContentsJObject["package"] as JArray;
        if (packages == null)
        {
            return;
        }

        foreach (var pkg in packages)
        {
            var contentsInfo = new ContentsInfo
            {
                contentCode = pkg["name"]?.ToString(),
                contentVer = pkg["ver"]?.ToString(),
                contentName = pkg["fullname"]?.ToString(),
                needInstall = true,
                needBuy = true,
                freeContents = false,
                contentType = ContentType.paid
            };

            BuyContents.Add(contentsInfo);
        }
    }

    public void GetAllContents(string json)
    {
        AllContents.Clear();
        // MergeContents is emptied along with AllContents whenever the full catalog is reloaded.
        MergeContents.Clear();
        try
        {
            allContentsJObject = JObject.Parse(json);
            JArray packages = allContentsJObject["package"] as JArray;
            if (packages == null)
            {
                return;
            }
            foreach (var pkg in packages)
            {
                // freeContents is not set and stays false, so every catalog entry starts as paid
                // and needing both install and purchase.
                var contentsInfo = new ContentsInfo
                {
                    contentCode = pkg["name"]?.ToString(),
                    contentVer = pkg["ver"]?.ToString(),
                    contentName = pkg["fullname"]?.ToString(),
                    needBuy = true,
                    needInstall = true,
                    contentType = ContentType.paid
                };
                AllContents.Add(contentsInfo);
            }
        }
        catch (Exception)
        {
            Debug.LogWarning("[GetAllContents] JSON parse failed");
        }
    }
}
