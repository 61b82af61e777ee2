/*
 * Syncs an object's position and Y rotation over Photon with one packed struct per serialization
 * tick. The owner sends its position, its movement since the last send and its yaw. Remote copies
 * push the received position forward by the message lag, then Update moves them toward it each
 * frame, covering about three quarters of the gap per tick.
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(PhotonView))]
public class WarpartyTransformView : MonoBehaviour, IPunObservable
{
    private const float LAG_COMPENSATION = 0.75f;

    public float serializationStep = 0.15f;

    private float m_Distance;
    private float m_Angle;

    private PhotonView m_PhotonView;
    
    private Vector3 m_Direction;
    private Vector3 m_NetworkPosition;

    private Vector3 m_StoredPosition;
    
    // Direction, position and rotation so we don't use so much bandwith
    private CondensedTransformView m_CachedPosition; 

    private Vector3 m_NetworkRotation;

    public void Awake()
    {
        m_PhotonView = GetComponent<PhotonView>();

        m_StoredPosition = transform.position;
        m_NetworkPosition = Vector3.zero;
        m_NetworkRotation = transform.rotation.eulerAngles;

        // With a send rate of 10 per second this gives 0.1 seconds, overriding any inspector
        // value.
        serializationStep = 1f / PhotonNetwork.SerializationRate;
    }

    public void Update()
    {
        if (!m_PhotonView.IsMine)
        {
            // The step size is fixed by the distance measured when the packet arrived: distance 2,
            // step 0.1 and a 0.02 frame give 2*0.75*0.2 = 0.3 units per frame.
            transform.position = Vector3.MoveTowards(transform.position, m_NetworkPosition, m_Distance * LAG_COMPENSATION * (Time.deltaTime / serializationStep));
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.Euler(m_NetworkRotation), m_Angle * LAG_COMPENSATION * (Time.deltaTime / serializationStep));
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // This object is being controlled by the computer owning the object
        if (stream.IsWriting) {
            // Calculate direction.
            m_Direction = transform.position - m_StoredPosition;
            // Direction is the displacement since the previous send; the first send measures from
            // the position stored in Awake.
            m_StoredPosition = transform.position;

            // Store the cache
            m_CachedPosition.position = m_StoredPosition;
            m_CachedPosition.direction = m_Direction;
            m_CachedPosition.rotation = transform.rotation.eulerAngles.y;

            // We send the cache
            stream.SendNext(m_CachedPosition);
        } else {
            m_CachedPosition = (CondensedTransformView)stream.ReceiveNext();

            m_NetworkPosition = m_CachedPosition.position;
            m_Direction = m_CachedPosition.direction;

            // When the level does not sync height, the local Y is kept and vertical motion is
            // dropped.
            if (!LevelGameState.Instance.levelType.syncHeight)
            {
                m_Direction.y = 0;
                m_NetworkPosition.y = transform.position.y;
            }

            // Abs keeps the lag non-negative when the local clock reads earlier than the send
            // time.
            float lag = Mathf.Abs((float)(PhotonNetwork.Time - info.SentServerTime));
            m_NetworkPosition += m_Direction * lag;

            m_Distance = Vector3.Distance(transform.position, m_NetworkPosition);

            m_NetworkRotation.y = m_CachedPosition.rotation;
            m_Angle = Quaternion.Angle(transform.rotation, Quaternion.Euler(m_NetworkRotation));
        }
    }

    // Simple struct for our custom network sync design
    public struct CondensedTransformView
    {
        public Vector3 position;
        public Vector3 direction;
        public float rotation;
    }
}
