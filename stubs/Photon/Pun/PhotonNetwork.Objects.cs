// Stand-in for Photon PUN 2 (Photon Unity Networking): PhotonNetwork views, Instantiate/Destroy, RPCs, events, LoadLevel and serialization.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Pun
{
	public static partial class PhotonNetwork
	{
		public const byte RpcEventCode = 200;
		public const byte CloseConnectionEventCode = 203;
		private const string CurrentSceneProperty = "curScn";

		private static readonly Dictionary<int, PhotonView> photonViewList = new Dictionary<int, PhotonView>();
		private static readonly Dictionary<int, int> lastUsedViewSubId = new Dictionary<int, int>();
		private static AsyncOperation levelLoadingOperation;
		private static float levelLoadingProgress;
		private static bool loadingLevelAndPausedNetwork;
		private static float serializeTimer;

		private static void ResetObjects()
		{
			photonViewList.Clear();
			lastUsedViewSubId.Clear();
			levelLoadingOperation = null;
			levelLoadingProgress = 0f;
			loadingLevelAndPausedNetwork = false;
			serializeTimer = 0f;
		}

		#region Views

		public static PhotonView GetPhotonView(int viewID)
		{
			PhotonView result;
			photonViewList.TryGetValue(viewID, out result);
			if (result != null) return result;
			return null;
		}

		internal static void RegisterPhotonView(PhotonView view)
		{
			PhotonView existing;
			if (photonViewList.TryGetValue(view.RawViewID, out existing) && existing != view && existing != null)
			{
				Debug.LogError(string.Format("PhotonView ID duplicate found: {0}. New: {1} old: {2}. Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'. Destroying old entry, adding new.", view.RawViewID, view, existing));
				existing.registered = false;
			}
			photonViewList[view.RawViewID] = view;
			view.registered = true;
		}

		internal static void LocalCleanPhotonView(PhotonView view)
		{
			PhotonView existing;
			if (photonViewList.TryGetValue(view.RawViewID, out existing) && ReferenceEquals(existing, view))
			{
				photonViewList.Remove(view.RawViewID);
			}
			view.registered = false;
		}

		/// <summary>The next free view id of an owner's range (owner * MAX_VIEW_IDS + 1 .. + 999); owner 0 is the scene/room range.</summary>
		public static int AllocateViewID(int ownerId)
		{
			int last;
			lastUsedViewSubId.TryGetValue(ownerId, out last);
			for (int i = 1; i < MAX_VIEW_IDS; i++)
			{
				int subId = (last + i) % MAX_VIEW_IDS;
				if (subId == 0) continue;
				int viewId = subId + ownerId * MAX_VIEW_IDS;
				if (!photonViewList.ContainsKey(viewId))
				{
					lastUsedViewSubId[ownerId] = subId;
					return viewId;
				}
			}
			throw new Exception(string.Format("AllocateViewID() failed. The user {0} is out of view IDs. It seems all available are in use.", ownerId));
		}

		#endregion

		#region Instantiate and Destroy

		public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
		{
			if (CurrentRoom == null)
			{
				Debug.LogError("Can not Instantiate before the client joined/created a room. State: " + NetworkClientState);
				return null;
			}
			return NetworkInstantiate(prefabName, position, rotation, group, data, false);
		}

		/// <summary>This client's instantiation: view ids of its range (or the room's), sent to the others, made here at once.</summary>
		private static GameObject NetworkInstantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data, bool roomObject)
		{
			GameObject prefab = LoadNetworkPrefab(prefabName);
			if (prefab == null) return null;
			Player creator = LocalPlayer;
			int owner = roomObject ? 0 : creator.ActorNumber;
			int[] viewIds = AllocateInstantiationViewIDs(prefab, owner);
			Room room = CurrentRoom;
			// sent once the views are registered here, before the object wakes (its Awake may send RPCs)
			Action send = () => UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message
			{
				Kind = UnityStandIn.PhotonSim.MessageKind.Instantiate,
				Sender = creator.ActorNumber,
				ViewID = viewIds[0],
				Method = prefabName,
				Args = data
			}, 0, true);
			return InstantiateWithViewIDs(prefab, position, rotation, group, data, viewIds, owner, creator, ServerTimestamp, send);
		}

		/// <summary>
		/// A remote player's instantiation (PhotonSim): its view ids come from the sender's range (the
		/// room's for a room object); the server passes it to the room's other remote players and keeps
		/// it in the room's cache; this client makes the object when the message arrives (next frame,
		/// after a paused message queue runs again, or when it joins the room later). Returns the
		/// instantiation id (the first view's id).
		/// </summary>
		internal static int RemoteInstantiate(Room room, Player creator, string prefabName, Vector3 position, Quaternion rotation, object[] data, bool roomObject)
		{
			GameObject prefab = LoadNetworkPrefab(prefabName);
			if (prefab == null) throw new ArgumentException("No prefab \"" + prefabName + "\" in Resources.");
			int owner = roomObject ? 0 : creator.ActorNumber;
			int[] viewIds = AllocateInstantiationViewIDs(prefab, owner);
			int timestamp = ServerTimestamp;
			UnityStandIn.PhotonSim.Message message = new UnityStandIn.PhotonSim.Message
			{
				Kind = UnityStandIn.PhotonSim.MessageKind.Instantiate,
				Sender = creator.ActorNumber,
				ViewID = viewIds[0],
				Method = prefabName,
				Args = data,
				Arrival = () => InstantiateWithViewIDs(prefab, position, rotation, 0, data, viewIds, owner, creator, timestamp, null)
			};
			UnityStandIn.PhotonSim.Deliver(room, null, message, creator.ActorNumber, true);
			if (LocalIsIn(room)) EnqueueForConnection(message.Arrival);
			return viewIds[0];
		}

		/// <summary>
		/// A remote player's PhotonNetwork.Destroy (PhotonSim): the server drops the instantiation from the
		/// room's cache and passes the destroy on; this client destroys its copy when the message arrives.
		/// </summary>
		internal static void RemoteDestroy(Room room, Player sender, int instantiationId)
		{
			UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message
			{
				Kind = UnityStandIn.PhotonSim.MessageKind.Destroy,
				Sender = sender.ActorNumber,
				ViewID = instantiationId
			}, sender.ActorNumber);
			UnityStandIn.PhotonSim.RemoveFromCache(room, instantiationId);
			if (!LocalIsIn(room)) return;
			EnqueueForConnection(() =>
			{
				PhotonView view = GetPhotonView(instantiationId);
				if (view != null) RemoveInstantiatedGO(view.gameObject, true);
			});
		}

		private static GameObject LoadNetworkPrefab(string prefabName)
		{
			GameObject prefab = Resources.Load<GameObject>(prefabName);
			if (prefab == null) Debug.LogError("DefaultPool failed to load \"" + prefabName + "\". Make sure it's in a \"Resources\" folder.");
			return prefab;
		}

		/// <summary>One view id of the owner's range per PhotonView of the prefab (one when it has none).</summary>
		private static int[] AllocateInstantiationViewIDs(GameObject prefab, int owner)
		{
			int[] viewIds = new int[Math.Max(1, prefab.GetComponentsInChildren<PhotonView>(true).Length)];
			for (int i = 0; i < viewIds.Length; i++) viewIds[i] = AllocateViewID(owner);
			return viewIds;
		}

		/// <summary>
		/// Clones the prefab inactive, gives its PhotonViews the view ids, owner and instantiation data,
		/// then activates it (Awake sees all of that) and calls IPunInstantiateMagicCallback.OnPhotonInstantiate.
		/// </summary>
		private static GameObject InstantiateWithViewIDs(GameObject prefab, Vector3 position, Quaternion rotation, byte group, object[] data, int[] viewIds, int owner, Player creator, int timestamp, Action beforeActivation)
		{
			bool wasActive = prefab.activeSelf;
			if (wasActive) prefab.SetActive(false);
			GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
			if (wasActive) prefab.SetActive(true);

			PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
			if (views.Length == 0)
			{
				Debug.LogWarning("Prefab \"" + prefab.name + "\" has no PhotonView; the instance gets one (PUN needs it on the prefab).");
				views = new PhotonView[] { go.AddComponent<PhotonView>() };
			}
			for (int i = 0; i < views.Length; i++)
			{
				PhotonView view = views[i];
				view.ViewID = viewIds[i];
				view.OwnerActorNr = owner;
				view.InstantiationId = viewIds[0];
				view.InstantiationData = data;
				view.isRuntimeInstantiated = true;
				view.Group = group;
				view.Prefix = currentLevelPrefix;
			}
			if (beforeActivation != null) beforeActivation();

			if (wasActive) go.SetActive(true);

			PhotonMessageInfo info = new PhotonMessageInfo(creator, timestamp, views[0]);
			foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
			{
				IPunInstantiateMagicCallback callback = behaviour as IPunInstantiateMagicCallback;
				if (callback != null) callback.OnPhotonInstantiate(info);
			}
			return go;
		}

		public static void Destroy(GameObject targetGo)
		{
			RemoveInstantiatedGO(targetGo, !InRoom);
		}

		private static void RemoveInstantiatedGO(GameObject go, bool localOnly)
		{
			if (go == null)
			{
				Debug.LogError("Failed to 'network-remove' GameObject because it's null.");
				return;
			}
			PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
			if (views.Length == 0)
			{
				Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + go);
				return;
			}
			PhotonView viewZero = views[0];
			if (!localOnly && !viewZero.IsMine)
			{
				Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + viewZero);
				return;
			}
			if (viewZero.InstantiationId < 1)
			{
				Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + viewZero + ". Not Destroying GameObject or PhotonViews!");
				return;
			}
			if (!localOnly)
			{
				UnityStandIn.PhotonSim.Deliver(CurrentRoom, null, new UnityStandIn.PhotonSim.Message
				{
					Kind = UnityStandIn.PhotonSim.MessageKind.Destroy,
					Sender = LocalPlayer.ActorNumber,
					ViewID = viewZero.InstantiationId
				});
				UnityStandIn.PhotonSim.RemoveFromCache(CurrentRoom, viewZero.InstantiationId);
			}
			foreach (PhotonView view in views)
			{
				view.removedFromList = true;
				LocalCleanPhotonView(view);
			}
			UnityEngine.Object.Destroy(go);
		}

		/// <summary>Destroys (locally) the objects that a player who left had instantiated.</summary>
		private static void DestroyPlayerObjects(int actorNumber)
		{
			foreach (PhotonView view in photonViewList.Values.ToList())
			{
				if (view != null && view.isRuntimeInstantiated && view.CreatorActorNr == actorNumber && view.InstantiationId == view.ViewID)
				{
					RemoveInstantiatedGO(view.gameObject, true);
				}
			}
		}

		/// <summary>Leaving a room destroys what PhotonNetwork.Instantiate made in it (when the room cleans up).</summary>
		private static void LeftRoomCleanup(Room room)
		{
			if (levelLoadingOperation != null)
			{
				levelLoadingOperation.allowSceneActivation = false;
				levelLoadingOperation = null;
			}
			if (room == null || !(room.AutoCleanUp || room.IsOffline)) return;
			foreach (PhotonView view in photonViewList.Values.ToList())
			{
				if (view == null)
				{
					continue;
				}
				if (view.isRuntimeInstantiated && view.InstantiationId == view.ViewID)
				{
					RemoveInstantiatedGO(view.gameObject, true);
				}
			}
		}

		#endregion

		#region RPCs

		/// <summary>
		/// The encrypt argument is never read in this stub; PUN sends the RPC encrypted when it is
		/// true.
		/// </summary>
		internal static void RPC(PhotonView view, string methodName, RpcTarget target, bool encrypt, params object[] parameters)
		{
			if (string.IsNullOrEmpty(methodName))
			{
				Debug.LogError("RPC method name cannot be null or empty.");
				return;
			}
			if (CurrentRoom == null)
			{
				Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
				return;
			}
			if (parameters == null) parameters = new object[0];
			Player local = LocalPlayer;
			int timestamp = ServerTimestamp;
			bool buffered = target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered || target == RpcTarget.AllBufferedViaServer;

			// the others in the room (simulated remote peers) get it through the server
			if (target != RpcTarget.MasterClient || !IsMasterClient)
			{
				int[] only = target == RpcTarget.MasterClient ? new int[] { CurrentRoom.MasterClientId } : null;
				UnityStandIn.PhotonSim.Deliver(CurrentRoom, only, new UnityStandIn.PhotonSim.Message
				{
					Kind = UnityStandIn.PhotonSim.MessageKind.Rpc,
					Sender = local.ActorNumber,
					ViewID = view.ViewID,
					Method = methodName,
					Args = parameters
				}, local.ActorNumber, buffered);
			}

			switch (target)
			{
				case RpcTarget.All:
				case RpcTarget.AllBuffered:
					RpcInvoker.Execute(view, methodName, parameters, local, timestamp);
					break;
				case RpcTarget.MasterClient:
					if (IsMasterClient) RpcInvoker.Execute(view, methodName, parameters, local, timestamp);
					break;
				case RpcTarget.AllViaServer:
				case RpcTarget.AllBufferedViaServer:
					if (OfflineMode)
					{
						RpcInvoker.Execute(view, methodName, parameters, local, timestamp);
					}
					else
					{
						int viewId = view.ViewID;
						EnqueueForConnection(() =>
						{
							PhotonView target2 = GetPhotonView(viewId);
							if (target2 == null)
							{
								Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
								return;
							}
							RpcInvoker.Execute(target2, methodName, parameters, local, timestamp);
						});
					}
					break;
				case RpcTarget.Others:
				case RpcTarget.OthersBuffered:
					break;
			}
		}

		/// <summary>
		/// Here too encrypt is ignored, while PUN encrypts the RPC when it is set.
		/// </summary>
		internal static void RPC(PhotonView view, string methodName, Player targetPlayer, bool encrypt, params object[] parameters)
		{
			if (CurrentRoom == null)
			{
				Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
				return;
			}
			if (targetPlayer == null)
			{
				Debug.LogError("RPC can't be sent to target Player being null! Did not send \"" + methodName + "\" call.");
				return;
			}
			if (parameters == null) parameters = new object[0];
			if (targetPlayer.IsLocal || (OfflineMode && targetPlayer.ActorNumber == LocalPlayer.ActorNumber))
			{
				RpcInvoker.Execute(view, methodName, parameters, LocalPlayer, ServerTimestamp);
				return;
			}
			UnityStandIn.PhotonSim.Deliver(CurrentRoom, new int[] { targetPlayer.ActorNumber }, new UnityStandIn.PhotonSim.Message
			{
				Kind = UnityStandIn.PhotonSim.MessageKind.Rpc,
				Sender = LocalPlayer.ActorNumber,
				ViewID = view.ViewID,
				Method = methodName,
				Args = parameters
			});
		}

		/// <summary>Runs an RPC that arrived as event 200 (PUN's RPC event): view id, method (or shortcut) and arguments.</summary>
		private static void ExecuteRpcEvent(Hashtable rpcData, Player sender)
		{
			if (rpcData == null || !(rpcData[(byte)0] is int))
			{
				Debug.LogError("Malformed RPC; this should never occur. Content: " + rpcData);
				return;
			}
			int viewId = (int)rpcData[(byte)0];
			int timestamp = rpcData[(byte)2] is int ? (int)rpcData[(byte)2] : ServerTimestamp;
			string methodName;
			if (rpcData.ContainsKey((byte)5))
			{
				int index = (byte)rpcData[(byte)5];
				List<string> rpcList = PhotonServerSettings.RpcList;
				if (rpcShortcuts == null || index >= rpcList.Count)
				{
					Debug.LogError("Could not find RPC with index: " + index + ". Going to ignore! Check PhotonServerSettings.RpcList");
					return;
				}
				methodName = rpcList[index];
			}
			else
			{
				methodName = (string)rpcData[(byte)3];
			}
			object[] args = rpcData[(byte)4] as object[] ?? new object[0];
			PhotonView view = GetPhotonView(viewId);
			if (view == null)
			{
				Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
				return;
			}
			RpcInvoker.Execute(view, methodName, args, sender, timestamp);
		}

		#endregion

		#region Events

		/// <summary>
		/// Raises an event in the room. Local IOnEventCallback targets get it when the receivers include
		/// this client (All, MasterClient when master, or listed in TargetActors); simulated remote peers
		/// record it. Event 200 runs the RPC it describes.
		/// </summary>
		public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
		{
			// Code 200 gets through this check so that RPC events can be raised here; PUN's
			// RaiseEvent refuses every code from 200 up. The sendOptions argument is never read in
			// this stub, while PUN uses it for reliability, channel and encryption.
			if (CurrentRoom == null || eventCode >= 200 && eventCode != RpcEventCode)
			{
				Debug.LogWarning("RaiseEvent(" + eventCode + ") failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
				return false;
			}
			RaiseEventOptions options = raiseEventOptions ?? RaiseEventOptions.Default;
			Room room = CurrentRoom;
			Player local = LocalPlayer;
			bool toLocal;
			int[] remoteTargets = null;
			if (options.TargetActors != null)
			{
				toLocal = Array.IndexOf(options.TargetActors, local.ActorNumber) >= 0;
				remoteTargets = options.TargetActors.Where(a => a != local.ActorNumber).ToArray();
			}
			else
			{
				switch (options.Receivers)
				{
					case ReceiverGroup.All:
						toLocal = true;
						break;
					case ReceiverGroup.MasterClient:
						toLocal = IsMasterClient;
						if (!toLocal) remoteTargets = new int[] { room.MasterClientId };
						break;
					default:
						toLocal = false;
						break;
				}
			}
			if (OfflineMode)
			{
				if (toLocal) DeliverEvent(eventCode, eventContent, local.ActorNumber);
				return true;
			}
			if (options.Receivers != ReceiverGroup.MasterClient || remoteTargets != null)
			{
				bool cached = options.CachingOption == EventCaching.AddToRoomCache || options.CachingOption == EventCaching.AddToRoomCacheGlobal;
				UnityStandIn.PhotonSim.Deliver(room, remoteTargets, new UnityStandIn.PhotonSim.Message
				{
					Kind = UnityStandIn.PhotonSim.MessageKind.Event,
					Sender = local.ActorNumber,
					Code = eventCode,
					Content = eventContent
				}, local.ActorNumber, cached);
			}
			if (toLocal)
			{
				int sender = local.ActorNumber;
				EnqueueForConnection(() => DeliverEvent(eventCode, eventContent, sender));
			}
			return true;
		}

		/// <summary>An event reaches this client: PUN's own codes are handled, then every IOnEventCallback target gets it.</summary>
		internal static void DeliverEvent(byte eventCode, object content, int senderActor)
		{
			Room room = CurrentRoom;
			Player sender = room != null ? room.GetPlayer(senderActor) : null;
			if (eventCode == RpcEventCode)
			{
				ExecuteRpcEvent(content as Hashtable, sender);
			}
			else if (eventCode == CloseConnectionEventCode)
			{
				if (sender != null && sender.IsMasterClient && !OfflineMode) BeginDisconnect(DisconnectCause.DisconnectByServerLogic);
			}
			EventData eventData = new EventData { Code = eventCode };
			eventData.Parameters[EventData.SenderKey] = senderActor;
			eventData.Parameters[EventData.CustomDataKey] = content;
			NetworkingClient.RaiseEventReceived(eventData);
			Callback<IOnEventCallback>(t => t.OnEvent(eventData));
		}

		#endregion

		#region Level loading

		/// <summary>Loads a scene asynchronously and pauses the message queue until it is loaded (as PUN does).</summary>
		public static void LoadLevel(string levelName)
		{
			if (automaticallySyncScene) SetLevelInPropsIfSynced(levelName);
			IsMessageQueueRunning = false;
			loadingLevelAndPausedNetwork = true;
			levelLoadingProgress = 0f;
			levelLoadingOperation = SceneManager.LoadSceneAsync(levelName, LoadSceneMode.Single);
			if (levelLoadingOperation == null) FinishLevelLoading();
		}

		public static void LoadLevel(int levelNumber)
		{
			if (automaticallySyncScene) SetLevelInPropsIfSynced(levelNumber);
			IsMessageQueueRunning = false;
			loadingLevelAndPausedNetwork = true;
			levelLoadingProgress = 0f;
			levelLoadingOperation = SceneManager.LoadSceneAsync(levelNumber, LoadSceneMode.Single);
			if (levelLoadingOperation == null) FinishLevelLoading();
		}

		/// <summary>Progress of the scene that LoadLevel loads: 0 before, the operation's progress while loading, 1 when done.</summary>
		public static float LevelLoadingProgress
		{
			get
			{
				if (levelLoadingOperation != null)
				{
					levelLoadingProgress = levelLoadingOperation.isDone ? 1f : levelLoadingOperation.progress;
				}
				else if (levelLoadingProgress > 0f)
				{
					levelLoadingProgress = 1f;
				}
				return levelLoadingProgress;
			}
		}

		private static void UpdateLevelLoading()
		{
			if (levelLoadingOperation != null && levelLoadingOperation.isDone) FinishLevelLoading();
		}

		private static void FinishLevelLoading()
		{
			levelLoadingOperation = null;
			levelLoadingProgress = 1f;
			if (loadingLevelAndPausedNetwork)
			{
				loadingLevelAndPausedNetwork = false;
				IsMessageQueueRunning = true;
			}
		}

		/// <summary>The master client stores the scene it loads in the room, so that joining clients load it too.</summary>
		private static void SetLevelInPropsIfSynced(object levelId)
		{
			if (!automaticallySyncScene || !IsMasterClient || CurrentRoom == null) return;
			object current = CurrentRoom.CustomProperties[CurrentSceneProperty];
			if (current != null && current.Equals(levelId)) return;
			CurrentRoom.SetCustomProperties(new Hashtable { { CurrentSceneProperty, levelId } });
		}

		/// <summary>A client that joins a room with a synced scene loads it.</summary>
		private static void LoadLevelIfSynced()
		{
			if (!automaticallySyncScene || IsMasterClient || CurrentRoom == null) return;
			object sceneId = CurrentRoom.CustomProperties[CurrentSceneProperty];
			if (sceneId is string)
			{
				if (SceneManager.GetActiveScene().name != (string)sceneId) LoadLevel((string)sceneId);
			}
			else if (sceneId is int)
			{
				if (SceneManager.GetActiveScene().buildIndex != (int)sceneId) LoadLevel((int)sceneId);
			}
		}

		#endregion

		#region Serialization (OnPhotonSerializeView)

		/// <summary>
		/// At SerializationRate, the views this client controls write their observed components'
		/// state; it goes to the other players (simulated remote peers record it). Nothing is written
		/// offline or while alone in the room, as in PUN.
		/// </summary>
		private static void RunViewUpdate()
		{
			Room room = CurrentRoom;
			if (OfflineMode || room == null || room.Players.Count <= 1 || !isMessageQueueRunning) return;
			serializeTimer += UnityEngine.Time.unscaledDeltaTime * 1000f;
			if (serializeTimer < serializationFrequency) return;
			serializeTimer = 0f;
			int timestamp = ServerTimestamp;
			foreach (PhotonView view in photonViewList.Values.ToList())
			{
				if (view == null || !view.IsMine || view.Synchronization == ViewSynchronization.Off) continue;
				if (!view.isActiveAndEnabled) continue;
				object[] data;
				try
				{
					data = SerializeView(view, new PhotonMessageInfo(LocalPlayer, timestamp, view));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					continue;
				}
				if (data == null || data.Length == 0) continue;
				UnityStandIn.PhotonSim.Deliver(room, null, new UnityStandIn.PhotonSim.Message
				{
					Kind = UnityStandIn.PhotonSim.MessageKind.Serialize,
					Sender = LocalPlayer.ActorNumber,
					ViewID = view.ViewID,
					Args = data
				}, LocalPlayer.ActorNumber);
			}
		}

		internal static object[] SerializeView(PhotonView view, PhotonMessageInfo info)
		{
			if (view.ObservedComponents == null || view.ObservedComponents.Count == 0) return null;
			PhotonStream stream = new PhotonStream(true, null);
			foreach (Component component in view.ObservedComponents)
			{
				IPunObservable observable = component as IPunObservable;
				if (observable != null && component != null) observable.OnPhotonSerializeView(stream, info);
			}
			return stream.ToArray();
		}

		#endregion
	}
}
