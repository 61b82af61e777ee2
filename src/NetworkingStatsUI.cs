/*
 * Unity component holding box width, line height and margin settings.
 */
using UnityEngine;
using Rewired;

public class NetworkingStatsUI : MonoBehaviour
{
    public int BoxWidth = 200;
    public int lineHeight = 20;  
    public int margin = 5;
}
