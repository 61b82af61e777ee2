// Stand-in for Photon PUN 2 (Photon Unity Networking): PhotonView, the network identity of a GameObject.
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
	/// <summary>
	/// Identifies a GameObject on the network (ViewID), knows its owner and controller, sends RPCs
	/// and names the components whose OnPhotonSerializeView is synchronized.
	/// </summary>
	public class PhotonView : MonoBehaviour
	{
		[SerializeField] private int viewIdField = 0;
		public int sceneViewId = 0;
		public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
		public List<Component> ObservedComponents;
		public byte Group = 0;

		// runtime state: not copied when the GameObject is cloned (as Unity copies only serialized fields)
		[System.NonSerialized] private int ownerActorNr;
		private int prefixField = -1;
		[System.NonSerialized] internal bool registered;
		[System.NonSerialized] internal bool removedFromList;
		[System.NonSerialized] internal bool isRuntimeInstantiated;

		[field: System.NonSerialized] public int InstantiationId { get; internal set; }
		[field: System.NonSerialized] public object[] InstantiationData { get; set; }

		public int ViewID
		{
			get
			{
				if (!registered) EnsureSceneViewId();
				return viewIdField;
			}
			set
			{
				if (value != 0 && viewIdField != 0 && registered)
				{
					Debug.LogWarning("Changing a ViewID while it's in use is not possible (except setting it to 0 (not being used). Current ViewID: " + viewIdField);
					return;
				}
				if (value == 0 && viewIdField != 0)
				{
					PhotonNetwork.LocalCleanPhotonView(this);
				}
				viewIdField = value;
				ownerActorNr = value / PhotonNetwork.MAX_VIEW_IDS;
				if (value != 0)
				{
					PhotonNetwork.RegisterPhotonView(this);
				}
			}
		}

		/// <summary>The id as stored, without registering a scene view on first read.</summary>
		internal int RawViewID { get { return viewIdField; } }

		public int Prefix
		{
			get
			{
				if (prefixField == -1) prefixField = PhotonNetwork.currentLevelPrefix;
				return prefixField;
			}
			set { prefixField = value; }
		}

		/// <summary>Actor number of the player who created the view (0 for scene and room objects).</summary>
		public int CreatorActorNr { get { return viewIdField / PhotonNetwork.MAX_VIEW_IDS; } }

		public bool IsRoomView { get { return CreatorActorNr == 0; } }

		public int OwnerActorNr
		{
			get { return ownerActorNr; }
			set { ownerActorNr = value; }
		}

		/// <summary>The owning player, or null for room and scene objects (or an owner not in the room).</summary>
		public Player Owner
		{
			get
			{
				Room room = PhotonNetwork.CurrentRoom;
				if (ownerActorNr == 0 || room == null) return null;
				return room.GetPlayer(ownerActorNr);
			}
		}

		public bool IsOwnerActive { get { Player owner = Owner; return owner != null && !owner.IsInactive; } }

		/// <summary>The active owner; room objects and objects of inactive owners are controlled by the master client.</summary>
		public Player Controller
		{
			get { return IsOwnerActive ? Owner : PhotonNetwork.MasterClient; }
		}

		public bool IsMine
		{
			get
			{
				Player controller = Controller;
				return controller != null && controller.IsLocal;
			}
		}

		protected internal void Awake()
		{
			EnsureSceneViewId();
			FindObservables();
		}

		protected internal void OnDestroy()
		{
			removedFromList = true;
			PhotonNetwork.LocalCleanPhotonView(this);
		}

		/// <summary>
		/// A view of a live scene object registers its serialized id (or sceneViewId); one without an
		/// id gets the next free scene id. This happens in Awake, or earlier when another component's
		/// Awake asks for the id first. Network-instantiated views get their id before activation.
		/// </summary>
		private void EnsureSceneViewId()
		{
			if (registered || removedFromList || isRuntimeInstantiated) return;
			if (!gameObject.activeInHierarchy || !gameObject.scene.IsValid()) return;
			int id = viewIdField != 0 ? viewIdField : sceneViewId != 0 ? sceneViewId : PhotonNetwork.AllocateViewID(0);
			viewIdField = 0;
			ViewID = id;
		}

		/// <summary>With no observed components listed, every IPunObservable on the GameObject is observed.</summary>
		public void FindObservables(bool force = false)
		{
			if (!force && ObservedComponents != null && ObservedComponents.Count > 0) return;
			if (ObservedComponents == null) ObservedComponents = new List<Component>();
			ObservedComponents.Clear();
			foreach (MonoBehaviour component in GetComponents<MonoBehaviour>())
			{
				if (component is IPunObservable && !(component is PhotonView))
				{
					ObservedComponents.Add(component);
				}
			}
		}

		public void RPC(string methodName, RpcTarget target, params object[] parameters)
		{
			PhotonNetwork.RPC(this, methodName, target, false, parameters);
		}

		public void RPC(string methodName, Player targetPlayer, params object[] parameters)
		{
			PhotonNetwork.RPC(this, methodName, targetPlayer, false, parameters);
		}

		public static PhotonView Find(int viewID)
		{
			return PhotonNetwork.GetPhotonView(viewID);
		}

		public static PhotonView Get(Component component)
		{
			return component.GetComponentInParent<PhotonView>(true);
		}

		public override string ToString()
		{
			return string.Format("View {0}{3} on {1} {2}", ViewID, this != null && gameObject != null ? gameObject.name : "GO==null", IsRoomView ? "(scene)" : string.Empty, Prefix > 0 ? "lvl" + Prefix : "");
		}
	}
}
