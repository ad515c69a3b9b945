using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The launcher's own log: one text file per day under persistentDataPath/Log.
/// WriteLog is also called from the serial port threads, so file access is locked.
/// </summary>
public static class LogManager
{
    private static readonly object logLock = new object();
    private static string logFolderPath;

    public static void SetLogPath()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Log");
        lock (logLock)
        {
            logFolderPath = folder;
        }
    }

    public static void CreateLogFile()
    {
        lock (logLock)
        {
            if (string.IsNullOrEmpty(logFolderPath))
            {
                Debug.LogWarning("[LogManager] Log path is not set");
                return;
            }

            try
            {
                Directory.CreateDirectory(logFolderPath);
                string logFile = GetLogFilePath(DateTime.Now);
                if (!File.Exists(logFile))
                {
                    File.WriteAllText(logFile, "");
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[LogManager] CreateLogFile failed: {e.Message}");
            }
        }
    }

    public static void WriteLog(string message)
    {
        DateTime now = DateTime.Now;
        string line = $"[{now:yyyy-MM-dd HH:mm:ss.fff}] {message}";

        lock (logLock)
        {
            if (string.IsNullOrEmpty(logFolderPath))
            {
                Debug.Log($"[LogManager] (no log file yet) {line}");
                return;
            }

            try
            {
                // A launcher left running past midnight goes on in the next day's file.
                Directory.CreateDirectory(logFolderPath);
                File.AppendAllText(GetLogFilePath(now), line + Environment.NewLine);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[LogManager] WriteLog failed: {e.Message}");
            }
        }
    }

    private static string GetLogFilePath(DateTime date)
    {
        return Path.Combine(logFolderPath, $"Log_{date:yyyy-MM-dd}.txt");
    }
}
