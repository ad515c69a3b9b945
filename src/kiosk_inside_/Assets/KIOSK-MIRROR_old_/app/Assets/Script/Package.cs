/*
 * Extracts zip archives with Ionic.Zip inside a thread-pool task, overwriting existing files, and
 * reports success or failure as a bool. The three-argument overload then moves the extracted
 * folder to a final path, replacing any folder already there.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public class PackageInstall:MonoBehaviour
{
    private void Start()
    {
        
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}

public class PackageZip
{
    // zip파일 압축풀기.
    public async Task<bool> UnZipFile(string file, string dir, string path)
   {
        try
        {
            await Task.Run(() =>
            {
                using (ZipFile zip = ZipFile.Read(file))
                {
                    zip.ExtractAll(dir, ExtractExistingFileAction.OverwriteSilently);
                }

                // The split uses the backslash only, so for C:\apps\pkg the parent is C:\apps; a
                // path with no backslash makes Substring throw, and the method returns false.
                string parentPath = path.Substring(0, path.LastIndexOf('\\'));

                if (!Directory.Exists(parentPath))
                {
                    Directory.CreateDirectory(parentPath);
                }

                // Directory.Move throws if the destination exists, so the old folder is deleted
                // recursively first.
                if (Directory.Exists(path)){
                    Directory.Delete(path, true);
                }

                // 해당 경로에 파일 압축해제 
                Directory.Move(dir, path);
            });

            return true;
        }
        catch
        {
            // Any failure in extraction, deletion or move ends here, and earlier steps are not
            // undone.
            return false;
        }
    }

    public async Task<bool> UnZipFile(string file, string dir)
    {
        try
        {
            await Task.Run(() =>
            {
                using (ZipFile zip = ZipFile.Read(file))
                {
                    zip.ExtractAll(dir, ExtractExistingFileAction.OverwriteSilently);
                }
            });

            return true;
        }
        catch
        {
            return false;
        }
    }
}
