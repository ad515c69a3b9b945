/*
 * Runs a file write or a file copy on a new background thread, and sets isThreadComplete to true
 * when the work ends so that other code can poll it. Each start method creates its own thread and
 * returns at once. The flag starts false and is only ever set to true here.
 */
using PimDeWitte.UnityMainThreadDispatcher;
using System.IO;
using System.Threading;
using UnityEngine;

public class ThreadManager
{
    public Thread thread;
    public bool isThreadComplete = false;
    public void StartFileWrite(string path, byte[] data)
    {
        Thread thread = new Thread(() => FileWrite(path, data));
        thread.Start();
    }
    public void StartFileMove(string sourceFilePath, string destinationFilePath)
    {
        Thread thread = new Thread(() => FileMove(sourceFilePath, destinationFilePath));
        thread.Start();
    }
    private void FileWrite(string path, byte[] data)
    {
        // An empty path or null data skips the write, but completion is still flagged.
        if (!string.IsNullOrEmpty(path))
        {
            if (data != null)
            {
                System.IO.File.WriteAllBytes(path, data);
            }
        }
        isThreadComplete = true;
    }

    private void FileMove(string sourceFilePath, string destinationFilePath)
    {
    
        // Copies in 1 MiB chunks into a newly created or truncated destination, and leaves the
        // source file in place.
        byte[] buffer = new byte[1024 * 1024]; // 1MB 버퍼
        long totalRead = new FileInfo(sourceFilePath).Length;
        long totalWrite = 0L;

        using (var sourceStream = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read))
        using (var destinationStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
        {
            int bytesRead;
            while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                destinationStream.Write(buffer, 0, bytesRead);
                totalWrite += bytesRead;
                // This is the fraction copied so far; for example, 1 MiB of a 4 MiB file gives
                // 0.25.
                float progress = (float)totalWrite / totalRead;
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    
                });
            }
        }
        isThreadComplete = true;
    }
}
