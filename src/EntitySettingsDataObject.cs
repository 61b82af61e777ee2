/*
 * Bundles a component ID with its settings as string-to-string pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntitySettingsDataObject
{
    public string sUniqueComponentID = "DEFAULT";
    public Dictionary<string, string> oSettingsCollection = new Dictionary<string, string>();
}
