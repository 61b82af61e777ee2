/*
 * Counts frames in half-second windows of real time and draws the resulting frames-per-second
 * figure as small red text in the top-right corner. Update does the measuring, and OnGUI only
 * shows the last finished result.
 */
using UnityEngine;

public class FPSInfo : MonoBehaviour
{
    private const float fpsMeasurePeriod = 0.5f;

    public bool EnableFps = true;

    private int m_FpsAccumulator;

    private float m_FpsNextPeriod;

    private int m_CurrentFps;

    private readonly GUIStyle guiStyleHeader = new GUIStyle();

    private void Awake()
    {
        m_FpsNextPeriod = Time.realtimeSinceStartup + fpsMeasurePeriod;
        guiStyleHeader.fontSize = 12;
        guiStyleHeader.normal.textColor = new Color(1f, 0f, 0f);
        guiStyleHeader.alignment = TextAnchor.UpperRight;
    }

    private void OnGUI()
    {
        if (EnableFps)
        {
            // When Master.HIDE_GUI_DEBUG is set, the label is still drawn but fully transparent.
            GUI.color = (Master.HIDE_GUI_DEBUG ? Color.clear : Color.white);
            Rect r = new Rect(Screen.width - 100, 0f, 100f, 15f);
            GUI.Label(r, m_CurrentFps.ToString(), guiStyleHeader);
        }
    }

    private void Update()
    {
        m_FpsAccumulator++;
        if (Time.realtimeSinceStartup > m_FpsNextPeriod)
        {
            // Frames counted over 0.5 s are scaled to a per-second rate: 30 frames in one window
            // gives 30 / 0.5 = 60.
            m_CurrentFps = (int)((float)m_FpsAccumulator / fpsMeasurePeriod);
            m_FpsAccumulator = 0;
            // The window end moves forward by one period instead of jumping to now. After a stall
            // longer than a period, the next few frames each close a window until it catches up
            // with real time.
            m_FpsNextPeriod += fpsMeasurePeriod;
        }
    }
}
