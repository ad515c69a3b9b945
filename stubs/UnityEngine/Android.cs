// Stand-in for the Unity engine (not available here): UnityEngine.Android, so `using UnityEngine.Android;` resolves.
namespace UnityEngine.Android
{
    public static class Permission
    {
        public static bool HasUserAuthorizedPermission(string permission) => false;

        public static void RequestUserPermission(string permission)
        {
        }
    }
}
