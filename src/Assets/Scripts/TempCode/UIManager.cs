/*
 * Instantiates one copy of a prefab under a parent for each item in a sequence and passes each
 * copy, together with its item, to a caller-supplied binding action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

public class UIManager : MonoBehaviour
{
    [SerializeField] GameObject contentItemPrefab;

    [SerializeField] Transform contentParent;

    /// <summary>
    /// 리스트 데이터와 UI 바인딩 액션을 받아 Content 아이템 생성
    /// </summary>
    public void CreateContentItems<T>(IEnumerable<T> items, Action<GameObject, T> bindAction)
    {
        foreach (var item in items)
        {
            // Passing false keeps the prefab's local transform values rather than its world
            // position. With a null bindAction the items are still created, just left unbound.
            GameObject obj = Instantiate(contentItemPrefab, contentParent, false);
            bindAction?.Invoke(obj, item);
        }
    }
}
