/*
 * Helpers for content packages on disk: checking a downloaded ZIP, unpacking it on a thread-pool
 * thread watched by a coroutine or synchronously, and removing or replacing directories. The
 * bool-returning methods catch every exception and report it through an out parameter.
 * ExtractZipAsync hands its exception to a callback, while ExtractZipSync lets it propagate. The
 * methods share no state.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public static class FileUtils
{
    // ------------------------------------------------------------------
    // CleanDirectory
    // 지정 경로의 디렉토리를 읽기 전용 해제 후 강제 삭제합니다
    // ------------------------------------------------------------------
    public static bool CleanDirectory(string path, out Exception error)
    {
        error = null;

        try
        {
            if (Directory.Exists(path))
            {
                // File attributes are reset to Normal first so that read-only files do not make
                // the recursive delete throw.
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                    File.SetAttributes(file, FileAttributes.Normal);

                Directory.Delete(path, true);
            }

            // A path that does not exist also returns true, since there is nothing left to clean.
            return true;
        }
        catch (Exception ex)
        {
            error = ex;
            return false;
        }
    }

    // ------------------------------------------------------------------
    // ExtractZipAsync (Coroutine)
    // ZIP 압축 해제를 ThreadPool로 실행하고 완료/실패 결과를 콜백으로 반환합니다
    // ------------------------------------------------------------------
    public static IEnumerator ExtractZipAsync(
        string zipPath,
        string extractRoot,
        Action<Exception> onComplete)  // null 이면 성공, 아니면 실패
    {
        // These two locals are shared between the pool thread, which writes them, and the
        // coroutine on the Unity thread, which reads them.
        bool done = false;
        Exception unzipEx = null;

        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                new FastZip
                {
                    CreateEmptyDirectories = true,
                    RestoreDateTimeOnExtract = true
                }.ExtractZip(
                    zipPath,
                    extractRoot,
                    (string)null);
            }
            catch (Exception ex)
            {
                unzipEx = ex;
            }
            finally
            {
                // Setting the flag in finally ends the wait on failure too. Without it, an
                // extraction error would leave the coroutine waiting forever.
                done = true;
            }
        });

        // WaitUntil is re-checked once per frame, so the callback below runs on the Unity main
        // thread and not on the worker.
        yield return new WaitUntil(() => done);

        // The callback is called without a null check, so callers must always pass one. A null
        // argument means success.
        onComplete(unzipEx);
    }

    // ------------------------------------------------------------------
    // SafeMoveDirectory
    // 기존 디렉토리가 있으면 읽기 전용 해제 후 삭제하고 새 디렉토리로 이동합니다
    // ------------------------------------------------------------------
    public static bool SafeMoveDirectory(string src, string dst, out Exception error)
    {
        error = null;

        try
        {
            // An existing destination is removed first because Directory.Move throws when the
            // target already exists.
            if (Directory.Exists(dst))
            {
                foreach (string file in Directory.GetFiles(dst, "*", SearchOption.AllDirectories))
                    File.SetAttributes(file, FileAttributes.Normal);

                Directory.Delete(dst, true);
            }

            string dstParent = Path.GetDirectoryName(dst);

            // Directory.Move does not create missing parent folders, so the parent is made here.
            if (!Directory.Exists(dstParent))
                Directory.CreateDirectory(dstParent);

            Directory.Move(src, dst);

            return true;
        }
        catch (Exception ex)
        {
            error = ex;
            return false;
        }
    }

    // ------------------------------------------------------------------
    // ValidateDownloadedFile
    // 다운로드된 파일이 존재하고 비어있지 않으며 항목이 있는 ZIP인지 확인합니다
    // ------------------------------------------------------------------
    public static bool ValidateDownloadedFile(string filePath, out string reason)
    {
        reason = null;

        if (!File.Exists(filePath))
        {
            reason = "File not found: " + filePath;
            return false;
        }

        // A zero-length file is rejected before opening, which gives a clearer reason than a ZIP
        // parse error.
        if (new FileInfo(filePath).Length == 0L)
        {
            reason = "File is empty: " + filePath;
            return false;
        }

        try
        {
            using (FileStream stream = File.OpenRead(filePath))
            using (ZipFile zip = new ZipFile(stream))
            {
                bool hasEntry = false;

                // Only the presence of one entry matters, so the loop stops at the first.
                foreach (ZipEntry entry in zip)
                {
                    hasEntry = true;
                    break;
                }

                if (!hasEntry)
                {
                    reason = "ZIP has no entries: " + filePath;
                    return false;
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // A corrupt or non-ZIP file throws while opening and is reported here as a failed
            // check.
            reason = "ZIP validation exception: " + ex.Message;
            return false;
        }
    }

    // ------------------------------------------------------------------
    // ExtractZipSync
    // ZIP 압축을 동기로 해제한 뒤 ZIP 파일을 삭제합니다
    // ------------------------------------------------------------------
    public static void ExtractZipSync(string zipPath, string extractRoot)
    {
        new FastZip
        {
            CreateEmptyDirectories = true,
            RestoreDateTimeOnExtract = true
        }.ExtractZip(
            zipPath,
            extractRoot,
            (string)null);

        // The ZIP is deleted only if extraction did not throw; any exception leaves it in place
        // for the caller.
        File.Delete(zipPath);
    }
}   
