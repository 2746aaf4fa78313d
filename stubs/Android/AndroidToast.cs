// Stand-in for the Android toast (a device): prints the toast.
public static class AndroidToast
{
    public static void ShowToastNotification(string text)
    {
        UnityEngine.Debug.Log("[toast] " + text);
    }
}
