// Stand-in for the SMS sign-in SDK (a sign-in service): signs in the user that the setting
// SMS_LOGIN_USER names, in a later frame, and answers cancelled (no user id) when it names none.
using System;
using System.Threading.Tasks;

public static class SMSLoginSDK
{
    public static void SignIn(Action<string> callback)
    {
        UnityEngine.Host.Later(Task.CompletedTask, () => callback(Environment.GetEnvironmentVariable("SMS_LOGIN_USER")));
    }
}
