/*
 * Reports through a callback whether Unity sees any network reachability, delivering the answer
 * one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class NetworkService : MonoBehaviour
{
    /// <summary>
    /// 네트워크 연결 상태 확인 (콜백 기반)
    /// </summary>
    public IEnumerator CheckConnectionCoroutine(Action<bool> callback)
    {
        // Read before the yield, so the callback receives the state from the starting frame, not
        // from the later one.
        bool isConnected = Application.internetReachability != NetworkReachability.NotReachable;
        yield return null;
        callback?.Invoke(isConnected);
    }
}
