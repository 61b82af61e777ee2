/*
 * Captures every Unity log message into a static list with a timestamp, adding stack traces for
 * errors and exceptions. On quit, a component writes the list to debuglogs.txt in the data folder.
 * The handler can be attached statically through Enable or by an enabled component, and a shared
 * flag stops it from being attached twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Logger : MonoBehaviour
{
    const int AMOUNT_LINES = 28;
    /// <summary>
    /// 28 is only the initial capacity; HandleLog appends without trimming.
    /// </summary>
    private static List<string> list = new List<string>(AMOUNT_LINES);
    private static bool handlerAttached;
    private static Application.LogCallback onLog;
    private static Application.LogCallback offLog;
    private static Application.LogCallback dstLog;

    private static string firstError = null;
    private static bool showFirstError = true;

    public static void Enable()
    {
        if (handlerAttached == false)
        {
            handlerAttached = true;
            if (onLog == null)
            {
                onLog = new Application.LogCallback(HandleLog);
            }
            Application.logMessageReceived += onLog;
        }
    }

    void OnEnable()
    {
        if (handlerAttached == false)
        {
            handlerAttached = true;
            if (offLog == null)
            {
                offLog = new Application.LogCallback(HandleLog);
            }
            Application.logMessageReceived += offLog;
        }
    }

    void OnDisable()
    {
        if (dstLog == null)
        {
            dstLog = new Application.LogCallback(HandleLog);
        }
        Application.logMessageReceived -= dstLog;
        // Clearing the shared flag lets either Enable or OnEnable attach the handler again.
        handlerAttached = false;
    }

    static void HandleLog(string message, string stackTrace, LogType type)
    {
        // At 12.5 seconds, a message "x" becomes "12.5000 - x".
        string s = Time.time.ToString("F4") + " - " + message;
        if (type == LogType.Error || type == LogType.Exception)
        {
            s += "\n" + stackTrace;

            if (type == LogType.Error)
            {
                // Keeps only the earliest plain error; exceptions never fill this field.
                if (string.IsNullOrEmpty(firstError))
                {
                    firstError = s;
                }
            }
        }
        list.Add(s);
    }

    void OnApplicationQuit()
    {
        SaveLines();
    }

    private void SaveLines()
    {
        try
        {
            // Any write failure is caught and ignored, and the lines are not saved.
            System.IO.File.WriteAllLines(Application.dataPath + "/debuglogs.txt", list.ToArray());
        }
        catch (System.Exception)
        {
        }
    }

    public void ClearLogs()
    {
        list.Clear();
    }
}
