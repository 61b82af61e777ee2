using System;

/// <summary>
/// Cheat switches for builds that allow cheating.
/// </summary>
public static class Cheats
{
    private static bool _silhouettesEnabled = true;

    /// <summary>
    /// True when the active build type allows cheats.
    /// </summary>
    public static bool HasCheatsEnabled
    {
        get
        {
            return Data.allowCheating;
        }
    }

    /// <summary>
    /// Whether entities keep their team-coloured silhouette; switching it off hides the team colour.
    /// </summary>
    public static bool SilhouettesEnabled
    {
        get { return _silhouettesEnabled; }
    }

    /// <summary>
    /// Raised with the new state whenever the silhouettes are switched.
    /// </summary>
    public static event Action<bool> EventOnToggleSilhouette;

    public static void ToggleSilhouette(bool enabled)
    {
        if (_silhouettesEnabled == enabled)
            return;

        _silhouettesEnabled = enabled;

        if (EventOnToggleSilhouette != null)
        {
            EventOnToggleSilhouette(enabled);
        }
    }
}
