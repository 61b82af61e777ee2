/*
 * Declares a Power subclass that adds one public integer field and no behaviour.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class ShieldPower : Power
{
    public int ThisScriptIsCurrentlyNotIMplemented;
}
