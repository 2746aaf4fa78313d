using System;
using UnityEngine;
using PELTARO;

/// <summary>
/// The login screen: the login button and the message boxes. Start runs LoginMgr.Init.
/// </summary>
public class Login : MonoBehaviour
{
    public static Login Instance { get; private set; }

    bool loginButtonEnabled;
    string messageText;
    Action messageOk;
    Action messageCancel;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        LoginMgr.instance.Init();
        SetLoginButtonState(true);
    }

    void OnGUI()
    {
        if (messageText != null)
        {
            GUI.Label(new Rect(0f, 0f, Screen.width, 100f), messageText);
            if (GUI.Button(new Rect(0f, 100f, 200f, 50f), "确定"))
            {
                CloseMessageBox(messageOk);
            }
            else if (messageCancel != null && GUI.Button(new Rect(200f, 100f, 200f, 50f), "取消"))
            {
                CloseMessageBox(messageCancel);
            }
        }
        else if (loginButtonEnabled && GUI.Button(new Rect(0f, 0f, 200f, 50f), "登陆"))
        {
            LoginMgr.instance.OnLogin();
        }
    }

    void CloseMessageBox(Action pressed)
    {
        messageText = null;
        if (pressed != null)
        {
            pressed();
        }
    }

    public void MessageBox(string text, Action ok)
    {
        MessageBox(text, ok, null);
    }

    public void MessageBox(string text, Action ok, Action cancel)
    {
        messageText = text;
        messageOk = ok;
        messageCancel = cancel;
    }

    public void SetLoginButtonState(bool enabled)
    {
        loginButtonEnabled = enabled;
    }

    /// <summary>
    /// Starts loading the game from save_data; the game's scenes are not part of this code, so it
    /// logs the save that it loads.
    /// </summary>
    public void startLoad()
    {
        byte[] save = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetByteArray("save_data");
        Debug.Log("startLoad: " + (save.Length == 0 ? "new game" : System.Text.Encoding.UTF8.GetString(save)));
    }
}
