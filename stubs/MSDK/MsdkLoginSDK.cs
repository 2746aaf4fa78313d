// Stand-in for the MSDK sign-in SDK (a sign-in service): signs in the user that the setting
// MSDK_LOGIN_USER names, in a later frame, and answers cancelled (no user id) when it names none.
using System;
using System.Threading.Tasks;

public static class MsdkLoginSDK
{
    public static void SignIn(Action<string> callback)
    {
        UnityEngine.Host.Later(Task.CompletedTask, () => callback(Environment.GetEnvironmentVariable("MSDK_LOGIN_USER")));
    }
}
