/*
 * Activates only the panel at the given index, hides every other one, and reports whether a panel
 * is active.
 */
using UnityEngine;

public class TabController : MonoBehaviour
{
    [SerializeField] private GameObject[] panels;

    public void Show(int index)
    {
        for (int i = 0; i < panels.Length; i++)
            panels[i].SetActive(i == index);
    }

    public bool ActiveSelfCheck(int index)
    {
        return panels[index].activeSelf;
    }
}
