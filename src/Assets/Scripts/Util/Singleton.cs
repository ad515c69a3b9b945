using UnityEngine;

public class Singleton : MonoBehaviour
{
    public static Singleton Instance; // 어디서든 접근 가능한 전역 인스턴스

    private void Awake()
    {
        // Instance가 없으면 내가 최초로 만든 인스턴스
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject); // 씬 전환 시에도 파괴되지 않음
        }
        // [중요] Instance가 이미 있는데, 그게 '나'가 아니라면? -> 자살(중복 방지)
        else if (Instance != this)
        {
            // Destroys the whole GameObject, so every other component on a duplicate goes with it.
            Destroy(gameObject);
        }
    }
}
