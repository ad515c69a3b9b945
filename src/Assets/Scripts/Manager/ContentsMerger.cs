/*
 * Merges several content lists into one ordered catalogue of ContentsInfo entries keyed by
 * contentCode. MergeOverlay seeds a map from the full list, then layers the default, free,
 * purchased and installed lists onto it in that order through OverlayWithName. The callbacks
 * passed to OverlayWithName put back the earlier version and name and recompute the install, buy
 * and update flags. It then marks master entries and rolls each master/slave group's play counts
 * into the master. It can drop slaves that have a master, applies bookmarks read from the package
 * JSON, sorts the list and removes one fixed code, while IsServerNewer and FilterDigits compare
 * version strings segment by segment.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;using System.Linq;

public class ContentsMerger
{
    /// <summary>
    /// Returns a new list of clones made here, so the flag edits never touch the items of the input
    /// lists, and null list arguments count as empty. With addMissing false, codes absent from
    /// allList are ignored in every layer. With addMissing true, such codes are cloned into the map
    /// with all flags cleared before the callback runs.
    /// </summary>
    public List<ContentsDataManager.ContentsInfo> MergeOverlay(
        List<ContentsDataManager.ContentsInfo> allList,
        List<ContentsDataManager.ContentsInfo> defaultList,
        List<ContentsDataManager.ContentsInfo> freeList,
        List<ContentsDataManager.ContentsInfo> buyList,
        List<ContentsDataManager.ContentsInfo> installedList,
        bool removeSlave = true,
        bool addMissing = false)
    {
        if (allList == null) allList = new List<ContentsDataManager.ContentsInfo>();
        if (defaultList == null) defaultList = new List<ContentsDataManager.ContentsInfo>();
        if (freeList == null) freeList = new List<ContentsDataManager.ContentsInfo>();
        if (buyList == null) buyList = new List<ContentsDataManager.ContentsInfo>();
        if (installedList == null) installedList = new List<ContentsDataManager.ContentsInfo>();

        // Built once from the raw installed list, so an entry counts as installed by contentCode
        // alone in every pass, including the earlier default, free and buy layers.
        var installedSet = ToCodeSet(installedList);

        var map = new Dictionary<string, ContentsDataManager.ContentsInfo>();
        for (int i = 0; i < allList.Count; i++)
        {
            var a = allList[i];
            if (a == null || string.IsNullOrEmpty(a.contentCode)) continue;
            var x = CloneInfo(a);
            // Every catalogue entry starts as not installed and not owned, and the layers below
            // clear these flags; for duplicate codes the first entry wins.
            x.needUpdate = false;
            x.needInstall = true;
            x.needBuy = true;
            if (!map.ContainsKey(x.contentCode)) map.Add(x.contentCode, x);
        }

        // CopyAllFields overwrites the entry with the layer's values, so this callback puts back
        // the pre-copy version when the layer's is empty or older, and always puts back the
        // previous name. Example: map holds 1.3 and the layer holds 1.2, so IsServerNewer("1.3",
        // "1.2") is true and 1.3 stays.
        OverlayWithName(map, defaultList, addMissing, (dst, src, baseVer, baseName) =>
        {
            if (string.IsNullOrEmpty(dst.contentVer) || IsServerNewer(baseVer, dst.contentVer))
                dst.contentVer = baseVer;
            dst.contentName = baseName;
            // Clearing needBuy before ApplyInstallFlags makes the entry count as free-ish: if not
            // installed it gets needInstall true and needBuy false, and if installed both end up
            // false.
            dst.needBuy = false;
            ApplyInstallFlags(dst, installedSet);
        });
        OverlayWithName(map, freeList, addMissing, (dst, src, baseVer, baseName) =>
        {
            if (string.IsNullOrEmpty(dst.contentVer) || IsServerNewer(baseVer, dst.contentVer))
                dst.contentVer = baseVer;
            dst.contentName = baseName;
            // contentType was already copied by CopyAllFields; freeContents is forced true even
            // when the free-layer item carries false.
            dst.freeContents = true;
            dst.contentType = src.contentType;
            dst.needBuy = false;
            ApplyInstallFlags(dst, installedSet);
        });
        OverlayWithName(map, buyList, addMissing, (dst, src, baseVer, baseName) =>
        {
            if (string.IsNullOrEmpty(dst.contentVer) || IsServerNewer(baseVer, dst.contentVer))
                dst.contentVer = baseVer;
            dst.contentName = baseName;
            dst.needBuy = false;
            ApplyInstallFlags(dst, installedSet);
        });

        // Runs last so it sees the version settled by the earlier layers, which stays contentVer
        // while the local version moves to installedVer. Example: server 2.1 and installed 2.0
        // give needUpdate true, while installed 2.1 gives false. needBuy is left as the installed
        // item carried it.
        OverlayWithName(map, installedList, addMissing, (dst, src, baseVer, baseName) =>
        {
            dst.installedVer = src.contentVer;
            dst.contentVer = baseVer;
            dst.contentName = baseName;
            dst.needUpdate = IsServerNewer(baseVer, src.contentVer);
            ApplyInstallFlags(dst, installedSet);
        });

        var list = new List<ContentsDataManager.ContentsInfo>(map.Values);

        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            if (item == null) continue;
            // Same test as IsMasterName, and it overwrites any isMaster value copied from the
            // layers.
            item.isMaster = !string.IsNullOrEmpty(item.contentName) && item.contentName.Contains("(MASTER)");
        }

        // Groups entries by name with both tags stripped and trimmed. Example: "Foo (MASTER)" with
        // 3 plays and "Foo (SLAVE)" with 5 give group "Foo" a sum of 8, which becomes the master's
        // playCount. Groups without a master keep their own counts, and if two masters share a
        // base name the later one gets the sum.
        var masterByBase = new Dictionary<string, (ContentsDataManager.ContentsInfo master, int sum)>(StringComparer.Ordinal);
        for (int i = 0; i < list.Count; i++)
        {
            var info = list[i];
            if (info != null)
            {
                info.playCount = ContentHistory.GetCount(info.contentCode);
                var baseName = GetBaseName(info.contentName);
                if (!string.IsNullOrEmpty(baseName))
                {
                    // The tuple is a value copy, so the changed entry must be written back to the
                    // dictionary afterwards.
                    var entry = masterByBase.TryGetValue(baseName, out var e) ? e : (null, 0);
                    if (IsMasterName(info.contentName)) entry.master = info;
                    entry.sum += info.playCount;
                    masterByBase[baseName] = entry;
                }
            }
        }
        foreach (var kv in masterByBase)
        {
            var entry = kv.Value;
            if (entry.master != null) entry.master.playCount = entry.sum;
        }

        // A slave is removed only when a master with the same base name exists, and a slave with
        // no master stays. Walking backward keeps RemoveAt from shifting entries not yet checked.
        if (removeSlave)
        {
            var masterBases = new HashSet<string>();
            for (int i = 0; i < list.Count; i++)
            {
                var info = list[i];
                if (info != null && !string.IsNullOrEmpty(info.contentName) && info.contentName.Contains("(MASTER)"))
                {
                    var baseName = info.contentName.Replace("(MASTER)", "").Trim();
                    if (!string.IsNullOrEmpty(baseName)) masterBases.Add(baseName);
                }
            }
            for (int i = list.Count - 1; i >= 0; i--)
            {
                var info = list[i];
                if (info != null && !string.IsNullOrEmpty(info.contentName) && info.contentName.Contains("(SLAVE)"))
                {
                    var baseName = info.contentName.Replace("(SLAVE)", "").Trim();
                    if (masterBases.Contains(baseName)) list.RemoveAt(i);
                }
            }
        }

        // Bookmarks from the package JSON only set the flag, so a bookMark already copied from a
        // layer is never cleared here; codes match case-insensitively.
        var markedByInstalled = GetBookmarkedCodesFromInstalled(installedList);
        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            if (item == null || string.IsNullOrEmpty(item.contentCode)) continue;
            if (markedByInstalled.Contains(item.contentCode))
                item.bookMark = true;
        }

        // Order is nulls last, then bookmarked first, then higher playCount, then contentName in
        // ordinal order with null names as empty. For bools CompareTo ranks true above false, so
        // comparing b against a puts true first.
        list.Sort((a, b) =>
        {
            if (a == null && b == null) return 0;
            if (a == null) return 1;
            if (b == null) return -1;

            int favCmp = b.bookMark.CompareTo(a.bookMark);
            if (favCmp != 0) return favCmp;

            int playCmp = b.playCount.CompareTo(a.playCount);
            if (playCmp != 0) return playCmp;

            return string.Compare(a.contentName ?? "", b.contentName ?? "", StringComparison.Ordinal);
        });
        // Removes this code after sorting, in any letter case, walking backward for the same
        // reason as the slave removal.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            var item = list[i];
            if (item != null && !string.IsNullOrEmpty(item.contentCode)
                && item.contentCode.Equals("game90000", StringComparison.OrdinalIgnoreCase))
            {
                list.RemoveAt(i);
            }
        }
        return list;
    }

    /// <summary>
    /// Same layering as OverlayWithName, but the callback receives only the pre-copy version, so
    /// the layer's name is kept.
    /// </summary>
    private void Overlay(
        Dictionary<string, ContentsDataManager.ContentsInfo> map,
        List<ContentsDataManager.ContentsInfo> layer,
        bool addMissing,
        Action<ContentsDataManager.ContentsInfo, ContentsDataManager.ContentsInfo, string> post)
    {
        for (int i = 0; i < layer.Count; i++)
        {
            var down = layer[i];
            if (down == null || string.IsNullOrEmpty(down.contentCode)) continue;

            if (map.TryGetValue(down.contentCode, out var base_))
            {
                var oldVer = base_.contentVer;
                CopyAllFields(base_, down);
                post?.Invoke(base_, down, oldVer);
            }
            else if (addMissing)
            {
                var dst = CloneInfo(down);
                dst.needBuy = dst.needInstall = dst.needUpdate = false;
                post?.Invoke(dst, down, dst.contentVer);
                map.Add(dst.contentCode, dst);
            }
        }
    }

    /// <summary>
    /// For a code already in the map, it captures version and name, overwrites the fields from the
    /// layer item, then hands the captured values to post. For a new code with addMissing, the
    /// clone's own version and name are passed, so the restore steps leave them unchanged. Layer
    /// items with a null or empty code are skipped.
    /// </summary>
    private void OverlayWithName(
    Dictionary<string, ContentsDataManager.ContentsInfo> map,
    List<ContentsDataManager.ContentsInfo> layer,
    bool addMissing,
    Action<ContentsDataManager.ContentsInfo, ContentsDataManager.ContentsInfo, string, string> post)
    {
        for (int i = 0; i < layer.Count; i++)
        {
            var down = layer[i];
            if (down == null || string.IsNullOrEmpty(down.contentCode)) continue;

            if (map.TryGetValue(down.contentCode, out var base_))
            {
                var oldVer = base_.contentVer;
                var oldName = base_.contentName;
                CopyAllFields(base_, down);
                post?.Invoke(base_, down, oldVer, oldName);
            }
            else if (addMissing)
            {
                var dst = CloneInfo(down);
                dst.needBuy = dst.needInstall = dst.needUpdate = false;
                post?.Invoke(dst, down, dst.contentVer, dst.contentName);
                map.Add(dst.contentCode, dst);
            }
        }
    }

    /// <summary>
    /// Uses the default case-sensitive string comparer, unlike the bookmark set, so "Game1" and
    /// "game1" are different codes here.
    /// </summary>
    private HashSet<string> ToCodeSet(List<ContentsDataManager.ContentsInfo> list)
    {
        var set = new HashSet<string>();
        if (list == null) return set;
        for (int i = 0; i < list.Count; i++)
        {
            var x = list[i];
            if (x != null && !string.IsNullOrEmpty(x.contentCode)) set.Add(x.contentCode);
        }
        return set;
    }

    /// <summary>
    /// An installed entry never needs install; one still marked needBuy keeps it, otherwise needBuy
    /// is cleared. A not-installed entry that is free-ish (freeContents, a free or freeService
    /// type, or needBuy already false) gets needInstall true, and the rest get needBuy true.
    /// Example: not installed, a non-free type and needBuy true give needInstall false and needBuy
    /// true.
    /// </summary>
    private void ApplyInstallFlags(ContentsDataManager.ContentsInfo x, HashSet<string> installedSet)
    {
        bool installed = installedSet.Contains(x.contentCode);
        bool isFreeish = x.freeContents || x.contentType == ContentsDataManager.ContentType.free
                                        || x.contentType == ContentsDataManager.ContentType.freeService
                                        || !x.needBuy;

        if (installed)
        {
            if (x.needBuy)
            {
                x.needInstall = false;
                return;
            }
            x.needInstall = false;
            x.needBuy = false;
            return;
        }

        bool canInstall = (!installed) && (isFreeish);
        bool canBePurchased = (!installed) && (!isFreeish);

        x.needInstall = canInstall;
        x.needBuy = canBePurchased;
    }

    /// <summary>
    /// Copies texture and sprite references as well, but not installedVer or playCount. An existing
    /// entry keeps its own values for those two, and a CloneInfo result has whatever a new
    /// ContentsInfo starts with.
    /// </summary>
    private void CopyAllFields(ContentsDataManager.ContentsInfo dst, ContentsDataManager.ContentsInfo src)
    {
        dst.texture = src.texture;
        dst.cpSprite = src.cpSprite;
        dst.contentCode = src.contentCode;
        dst.contentVer = src.contentVer;
        dst.contentName = src.contentName;
        dst.newContents = src.newContents;
        dst.freeContents = src.freeContents;
        dst.contentType = src.contentType;
        dst.bookMark = src.bookMark;
        dst.needInstall = src.needInstall;
        dst.needBuy = src.needBuy;
        dst.isMaster = src.isMaster;
        dst.masterslaveSprite = src.masterslaveSprite;
        dst.needUpdate = src.needUpdate;
    }

    private ContentsDataManager.ContentsInfo CloneInfo(ContentsDataManager.ContentsInfo s)
    {
        var d = new ContentsDataManager.ContentsInfo();
        CopyAllFields(d, s);
        return d;
    }

    /// <summary>
    /// True only when serverVer is strictly higher; empty versions count as "0" and the shorter one
    /// is padded with zeros. Example: "1.10" against "1.9" compares 10 with 9 and returns true,
    /// while "1.2" against "1.2.0" is equal and returns false.
    /// </summary>
    private bool IsServerNewer(string serverVer, string localVer)
    {
        if (string.IsNullOrEmpty(serverVer)) serverVer = "0";
        if (string.IsNullOrEmpty(localVer)) localVer = "0";

        var sv = serverVer.Split('.');
        var lv = localVer.Split('.');

        int max = Mathf.Max(sv.Length, lv.Length);
        for (int i = 0; i < max; i++)
        {
            // A segment that is missing, or still fails int parsing after filtering (such as a
            // digit run too long for int), counts as 0.
            int a = (i < sv.Length && int.TryParse(FilterDigits(sv[i]), out var ai)) ? ai : 0;
            int b = (i < lv.Length && int.TryParse(FilterDigits(lv[i]), out var bi)) ? bi : 0;

            if (a != b) return a > b;
        }
        return false;
    }

    /// <summary>
    /// Keeps only ASCII digits, so "3b" becomes "3", "rc" becomes "0" and a minus sign is dropped.
    /// </summary>
    private string FilterDigits(string part)
    {
        if (string.IsNullOrEmpty(part)) return "0";
        var sb = new System.Text.StringBuilder(part.Length);
        for (int i = 0; i < part.Length; i++)
        {
            char ch = part[i];
            if (ch >= '0' && ch <= '9') sb.Append(ch);
        }
        return sb.Length > 0 ? sb.ToString() : "0";
    }

    /// <summary>
    /// Reads the "jtbc" array from the package JSON that BinManager returns, and gives an empty set
    /// when it is absent or not an array. An object counts when any of "book", "bookMark" or
    /// "bookmark" is true, and its non-empty "package" value is taken as the content code.
    /// </summary>
    private static HashSet<string> GetBookmarkedCodesFromInstalled(List<ContentsDataManager.ContentsInfo> installedList)
    {
        var installedJSON = ContentsManager.Instance.BinManager.ReturnPackageBin();
        var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var coreList = installedJSON["jtbc"] as JArray;
        if (coreList == null) return set;

        foreach (var jt in coreList.OfType<JObject>())
        {
            string package = jt.Value<string>("package") ?? "";

            bool bm = jt.Value<bool?>("book") == true
                   || jt.Value<bool?>("bookMark") == true
                   || jt.Value<bool?>("bookmark") == true;

            if (!string.IsNullOrEmpty(package) && bm)
                set.Add(package);
        }

        return set;
    }

    private static bool IsMasterName(string name) => !string.IsNullOrEmpty(name) && name.Contains("(MASTER)");
    private static bool IsSlaveName(string name) => !string.IsNullOrEmpty(name) && name.Contains("(SLAVE)");
    /// <summary>
    /// Strips both tags and trims, so "Foo (MASTER)" and "Foo (SLAVE)" both become "Foo", and an
    /// untagged "Foo" lands in the same group.
    /// </summary>
    private static string GetBaseName(string name) => string.IsNullOrEmpty(name) ? string.Empty : name.Replace("(MASTER)", "").Replace("(SLAVE)", "").Trim();
}
