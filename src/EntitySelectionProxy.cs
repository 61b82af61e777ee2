/*
 * Holds one EntityUIComponent reference, marked NotNull, that this object stands for.
 */
using UnityEngine;

public class EntitySelectionProxy : MonoBehaviour
{
	[NotNull]
	public EntityUIComponent ProxiedUIComponent;
}
