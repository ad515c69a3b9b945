/*
 * Unpacks a zip archive with DotNetZip into a folder, one entry per frame, silently overwriting
 * existing files. Before extracting, each entry's path is resolved against the output folder, and
 * the entry is skipped if it would land outside that folder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zip;
using System;
using System.IO;

public class ZipService : MonoBehaviour
{
    public IEnumerator UnzipCoroutine(string zipFilePath, string outputDirectory)
    {
        // A missing archive only logs and ends the coroutine, so the caller sees no difference
        // from success apart from the log.
        if (!File.Exists(zipFilePath))
        {
            Debug.LogError($"[ZipService] ZIP 파일 없음: {zipFilePath}");
            yield break;
        }

        if (!Directory.Exists(outputDirectory))
            Directory.CreateDirectory(outputDirectory);

        using (ZipFile zip = ZipFile.Read(zipFilePath))
        {
            foreach (ZipEntry entry in zip)
            {
                if (!IsInsideDirectory(outputDirectory, entry.FileName))
                {
                    Debug.LogWarning($"[ZipService] 출력 폴더 밖 경로 항목 건너뜀: {entry.FileName}");
                    continue;
                }

                // Writes the entry under outputDirectory using its stored relative path.
                entry.Extract(outputDirectory, ExtractExistingFileAction.OverwriteSilently);
                yield return null;
            }
        }

        Debug.Log($"[ZipService] 압축 해제 완료: {zipFilePath} → {outputDirectory}");
    }

    /// <summary>
    /// Compares full paths ordinally after trimming trailing separators. For a base of /data/out,
    /// the entry ../out2/a.txt resolves to /data/out2/a.txt, which does not start with
    /// "/data/out/", so it is rejected. An entry that resolves to the base folder itself is
    /// accepted.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string entryName)
    {
        string basePath = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        return string.Equals(targetPath, basePath, StringComparison.Ordinal)
            || targetPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }
}
