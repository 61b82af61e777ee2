/*
 * Base for tripwires: holds the debug log switch and starts CheckForErrors with an empty list that
 * subclasses add to.
 */
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BaseTripwire : WarpartyNetworkBehaviour
{
	public bool enableDebugLogs;

	public virtual List<TripwireError> CheckForErrors()
	{
		List<TripwireError> buffer = new List<TripwireError>();

		return buffer;
	}
}
