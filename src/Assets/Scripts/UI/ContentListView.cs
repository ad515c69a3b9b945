/*
 * Keeps one list of spawned entries per tab. Refresh destroys that tab's old entries, then
 * instantiates the prefab for each data item under the tab's spawn point. Awake must build the
 * lists before any Refresh call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentListView : MonoBehaviour
{
    public enum Tab
    {
        All, Install, NotInstall
    }

    [SerializeField] Transform[] spawnPoints;
    [SerializeField] GameObject prefab;

    Dictionary<Tab, List<GameObject>> _lists;

    private void Awake()
    {
        _lists = new Dictionary<Tab, List<GameObject>>()
        {
            {Tab.All,new List<GameObject>() },
            {Tab.Install,new List<GameObject>() },
            {Tab.NotInstall,new List<GameObject>() }
        };
    }

    public void Refresh(Tab tab, List<ContentsDataManager.ContentsInfo> data)
    {
        foreach (var item in _lists[tab])
        {
            Destroy(item);
        }

        _lists[tab].Clear();

        foreach (var item in data)
        {
            // The tab's enum value indexes spawnPoints (All 0, Install 1, NotInstall 2), so the
            // array needs three points in that order.
            GameObject inst = Instantiate(prefab, spawnPoints[(int)tab]);
            inst.GetComponent<PrefabsContent>().SetItem(item);
            _lists[tab].Add(inst);
        }
    }
}
