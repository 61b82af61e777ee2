/*
 * Declares WaveInformation, a serializable class with no fields or members.
 */
using System;
using UnityEngine;

[Serializable]
public class WaveInformation
{
}
