/*
 * Empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using static StorageManager;

public class StorageManager_Pc : MonoBehaviour
{

}
