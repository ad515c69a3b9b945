/*
 * Builds per-entry file paths from PathManager folders: the zip and its extraction folder in the
 * temp folder, the install folder and the icon files.
 */
using System.IO;

public static class ContentsInfoPathExtensions
{
    public static string GetZipPath(this ContentsDataManager.ContentsInfo info)
        => Path.Combine(PathManager.Instance.foldertemp, $"{info.contentCode}.zip");

    /// <summary>
    /// Strips .zip, so code "abc" extracts next to its archive at foldertemp/abc.
    /// </summary>
    public static string GetExtractRoot(this ContentsDataManager.ContentsInfo info)
        => Path.ChangeExtension(info.GetZipPath(), null);

    public static string GetInstallRoot(this ContentsDataManager.ContentsInfo info)
        => Path.Combine(PathManager.Instance.gamesPath, info.contentCode);

    /// <summary>
    /// The code repeats as a nested folder, as in gamesPath/abc/abc.
    /// </summary>
    public static string GetFinalInstallPath(this ContentsDataManager.ContentsInfo info)
        => Path.Combine(info.GetInstallRoot(), info.contentCode);

    /// <summary>
    /// Only displayName shapes the file name; the temp icon swaps spaces for underscores while the
    /// final icon keeps them.
    /// </summary>
    public static string GetIconTempPath(this ContentsDataManager.ContentsInfo info, string displayName)
        => Path.Combine(PathManager.Instance.folderIcon, displayName.Replace(' ', '_') + ".png");

    public static string GetIconFinalPath(this ContentsDataManager.ContentsInfo info, string displayName)
        => Path.Combine(PathManager.Instance.folderIcon, displayName + ".png");
}
