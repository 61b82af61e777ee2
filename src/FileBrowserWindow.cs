/*
 * Opens the file browser menu and closes this window when submit, cancel or quit is clicked.
 * Update also closes the window when the browser component has been disabled by other means while
 * this window is still Visible.
 */
using uFileBrowser;
using UnityEngine;

using static WindowManager;

public class FileBrowserWindow : UIWindow
{
    private GameObject windowroot;
    public static string PATH;
    private FileBrowser fileBrowser;

    public FileBrowserWindow()
    {
        Open();
    }

    public override void Open()
    {
        base.Open();
        windowroot = UIManager.Instance.ActivateMenu("FileBrowser", true);
        fileBrowser = windowroot.GetComponent<FileBrowser>();
        fileBrowser.m_SubmitBtn.onClick.AddListener(OnClickOk);
        fileBrowser.m_CancelBtn.onClick.AddListener(OnClickCancel);
        fileBrowser.m_QuitBtn.onClick.AddListener(OnClickCancel);
    }

    public override void Close()
    {
        base.Close();
        UIManager.Instance.ActivateMenu("FileBrowser", false);
    }

    public override void Update()
    {
        base.Update();

        // Treats a browser that was shut down from elsewhere as a submit, so this window's state
        // follows the browser.
        if (!fileBrowser.isActiveAndEnabled && Visible)
        {
            OnClickOk();
        }
    }

    private void OnClickOk()
    {
        Close();
    }

    private void OnClickCancel()
    {
        Close();
    }
}
