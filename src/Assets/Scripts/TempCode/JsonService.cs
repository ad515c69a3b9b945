/*
 * Reads a JSON file from disk and turns it into an object with Unity's JsonUtility, either
 * directly or from a coroutine that first yields one frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.UI;
using TMPro;

public class JsonService : MonoBehaviour
{
    public T ParseJson<T>(string filePath)
    {
        // A missing file logs an error and returns default, so a reference type comes back null
        // and the coroutine passes that null to onParsed.
        if (!File.Exists(filePath))
        {
            Debug.LogError($"[JsonService] JSON 파일 없음: {filePath}");
            return default;
        }

        string json = File.ReadAllText(filePath);
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// 메인 스레드 양보를 포함하는 비동기 JSON 파싱
    /// </summary>
    public IEnumerator ParseJsonCoroutine<T>(string filePath, Action<T> onParsed)
    {
        // Only delays by one frame; the read and the parse still run synchronously on the main
        // thread.
        yield return null;
        T result = ParseJson<T>(filePath);
        onParsed?.Invoke(result);
    }
}
