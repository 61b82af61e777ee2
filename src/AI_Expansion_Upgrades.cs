/*
 * Declares the AI_Expansion_Upgrades class, which holds no members.
 */
using Photon.Pun;
using UnityEngine;

public class AI_Expansion_Upgrades
{
}
