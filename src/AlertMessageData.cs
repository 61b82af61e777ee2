/*
 * Per-type alert settings: a localisation key, a colour, whether copies may stack and a minimum
 * on-screen time, plus timestamps and positions that AlertManager appends when the alert is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlertMessageData
{
    public float DelayTime;
    private string _messageKey;

    public enum ColorType
    {
        Default,
        Warning
    }
    public ColorType colorType;
    /// <summary>
    /// Stays far below any realtimeSinceStartup value until ShowAlert stamps it.
    /// </summary>
    public float LastTimeUsed = -9999;
    public bool CanHaveMultipleInstances;
    public List<TimeLocation> timeLocations = new List<TimeLocation>();
    public Vector3? lastLocation;
    public AlertMessageData(string messageKey, ColorType colorType, bool canHaveMultipleInstances = true, float delayTime = 0)
    {
        this.DelayTime = delayTime;
        this._messageKey = messageKey;
        this.colorType = colorType;
        this.CanHaveMultipleInstances = canHaveMultipleInstances;
    }

    /// <summary>
    /// Looked up on every read, so the text follows the current language.
    /// </summary>
    public string Message => Language.Get(_messageKey);

    public struct TimeLocation
    {
        public float time;
        public Vector3? location;
        public TimeLocation(float time, Vector3? location)
        {
            this.time = time;
            this.location = location;
        }
    }
}
