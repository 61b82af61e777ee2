/*
 * Checks at startup whether the running application version is listed in a file fetched from a
 * server. It also checks whether the assembly was linked fewer than a set number of days ago.
 * Start records the time and launches Validate in non-editor builds whose build type enables
 * SafetyCheck; otherwise it destroys its object. Validate downloads and compares the version list
 * and reads the link time through GetLinkerTime. If either test fails, DelayedExit waits five
 * seconds and then invokes, through reflection, a parameterless Application method whose name
 * ConvertChar derives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class Verchsioneck : MonoBehaviour
{
    Texture2D blackPixel;

    //reaction delay
    float startTime;
    /// <summary>
    /// Counted from the time recorded in Start, so the download must finish within this many
    /// seconds of startup.
    /// </summary>
    float maxWaitTime = 5.0F;

    // safety checks
    int maxDaysAllowedForEachVersion = 10;

    void Start()
    {
        //save current time
        startTime = Time.realtimeSinceStartup;

        blackPixel = new Texture2D(1,1);
        blackPixel.SetPixel(0, 0, Color.black);
        blackPixel.Apply();

        // The whole GameObject is destroyed when the check does not apply, not just this
        // component.
        if (Application.isEditor == false && Data.ActiveBuildType.SafetyCheck == true)
        {
            StartCoroutine(this.Validate());
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /**
     * 
     * Safety check
     * 
     * check if the running version is listed by the server
     * 
     * check if the build is too old
     * 
     * **/
    IEnumerator Validate()
    {
        bool currentVersionAllowed = false;

        //request server file
        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(ConvertChar(@"iuuq;00xxx/xbsqbsuzhbnf/dpn0cvjmewfstjpot/uyu"));

        www.SendWebRequest();

        //if not loaded in awhile exit
        while (!www.isDone && (Time.realtimeSinceStartup - startTime) < maxWaitTime)
        {
            yield return null;
        }

        //document reached
        if (!www.isNetworkError && www.isDone)
        {
            // Entries are split on semicolons and compared exactly with Application.version, so
            // surrounding whitespace or line breaks prevent a match.
            string[] serverVersions = www.downloadHandler.text.Split(';');

            //checking if user version is in server list
            foreach (var versions in serverVersions)
            {
                if ( versions.Equals(Application.version) )
                {
                    currentVersionAllowed = true;
                }
            }
        }

        DateTime  linkTimeLocal   = Assembly.GetExecutingAssembly().GetLinkerTime(TimeZoneInfo.Utc);

        TimeSpan timeDifference = DateTime.Now - linkTimeLocal;


        // Only whole days count: 9 days and 23 hours gives Days 9, which passes the limit of 10.
        bool dateIsOk = timeDifference.Days < maxDaysAllowedForEachVersion;

        if (!(dateIsOk && currentVersionAllowed))
        {
            StartCoroutine(DelayedExit());
        }
    }


    /**
     * Closes the game after a 5 second delay
     * **/
    IEnumerator DelayedExit()
    {
        WaitForSeconds CoroutineDelay = new WaitForSeconds(5);
        yield return CoroutineDelay;

        Type type = typeof(UnityEngine.Application);
        MethodInfo method = type.GetMethod(ConvertChar("Rvju"));
        method.Invoke(null, null);
    }


    /// <summary>
    /// Shifts every character down by one code point, so 'b' becomes 'a'. An empty input gives an
    /// empty result.
    /// </summary>
    private string ConvertChar(string mes)
    {
        string plainText = string.Empty;

        foreach (char c in mes)
        {
            int charString = Convert.ToInt32(c);
            charString -= 1;
            plainText += Convert.ToChar(charString);
        }

        return plainText;
    }
}



public static class DateExtension
{
/// <summary>
/// Reads the first 2048 bytes of the assembly file and takes the PE header position from the 32-bit
/// value at offset 60. It then reads the link timestamp 8 bytes past that position as seconds since
/// 1970 UTC and converts it to target, or to the local zone when target is null.
/// </summary>
public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
    {
        var filePath = assembly.Location;
        const int c_PeHeaderOffset = 60;
        const int c_LinkageTimeOffset = 8;

        var buffer = new byte[2048];

        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            stream.Read(buffer, 0, 2048);

        var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
        var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkageTimeOffset);
        var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

        var tz = target ?? TimeZoneInfo.Local;
        var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

        return localTime;
    }
}
