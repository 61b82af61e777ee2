/*
 * Moves a payload along one team's waypoint path while only that team's living units stand in its
 * trigger. The server tracks units per team through OnTriggerEnter and OnTriggerExit. Each frame,
 * Update decides whether the payload is neutral, returning or capturing, and moves it. Owner
 * changes and resets go out through RpcMoveToPosition, so pure clients restart the same path from
 * the sent position and interpolate toward each waypoint themselves. Reaching the last waypoint
 * clears every tracked team and puts the payload back at its starting center.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Units of one team currently inside the payload's trigger. The server removes null or dead
/// entries at the start of its Update pass.
/// </summary>
[System.Serializable]
public class Teams
{
    [SerializeField]
    public int TeamId;
    [SerializeField]
    public List<BaseEntity> Entities = new List<BaseEntity>();
}

/// <summary>
/// One team's path. Start reverses the list in place, so index 0 is then the last waypoint as
/// listed.
/// </summary>
[System.Serializable]
public class WayPointsPerTeam
{
    [SerializeField]
    public int TeamId;
    [SerializeField]
    public List<Transform> WayPoints = new List<Transform>();
}

[System.Serializable]
public class PayloadLogic:WarpartyNetworkBehaviour
{
    /// <summary>
    /// Neutral means no team, or more than one team, is on the payload. Returning sends it to its
    /// center for a new owner. Capturing pushes it along the owner's path.
    /// </summary>
    public enum PayLoadState
    {
        PLS_Capturing, PLS_Returning, PLS_Neutral
    }
    /// <summary>
    /// Path of the current owner, copied from TeamWayPoints. Null means the payload is not being
    /// moved.
    /// </summary>
    Transform[] _wayPoints;
    [SerializeField]
    public List<WayPointsPerTeam> TeamWayPoints = new List<WayPointsPerTeam>();


    float MovementSpeed = 0.0001f;

    /// <summary>
    /// Starting position, which also serves as the return and reset point.
    /// </summary>
    Vector3 _centerPosition;
    int _currentWayPointPosition;
    PayLoadState _payLoadState = PayLoadState.PLS_Neutral;
    float _lerp = 0;
    List<Teams> _teams = new List<Teams>();
    /// <summary>
    /// -1 means no owner. _prevTeamOwner keeps the last owner a path was set up for, so a change
    /// can be detected.
    /// </summary>
    int _currentTeamOwner = -1;
    int _prevTeamOwner = -1;

    /// <summary>
    /// Start point of the client's current interpolation leg.
    /// </summary>
    Vector3 _originalReturnPosition = Vector3.zero;

    protected override void Start()
    {
        base.Start();
        _centerPosition = this.transform.position;
        foreach(WayPointsPerTeam wayPoints in TeamWayPoints)
        {
            wayPoints.WayPoints.Reverse();
        }
    }

    void RpcMoveToPosition(int teamId, Vector3 currentPosition)
    {
        // Forwards the owner team and the server's current position as a network call to
        // PUNRpcMoveToPosition.
        RPC(nameof(PUNRpcMoveToPosition), teamId, currentPosition);
    }

    [Photon.Pun.PunRPC]
    protected void PUNRpcMoveToPosition(int teamId, Vector3 currentPosition)
    {
        // Only pure clients apply this. They jump to the sent position and restart the path at
        // index 0 from there. Team -1 matches no entry and clears the path, so the client stops
        // moving it.
        if (isClient && !isServer)
        {
            this.transform.position = currentPosition;
            _currentWayPointPosition = 0;
            _lerp = 0;
            _originalReturnPosition = currentPosition;
            foreach (WayPointsPerTeam wayPoints in TeamWayPoints)
            {
                if (wayPoints.TeamId == teamId)
                {
                    _wayPoints = wayPoints.WayPoints.ToArray();
                }
            }

            if (teamId == -1)
            {
                _wayPoints = null;
            }
        }
    }

    void Update()
    {
        // Grows on server and client alike; each side resets it to 0 whenever a waypoint comes
        // within 3 units.
        _lerp += Time.deltaTime * MovementSpeed;
        if(isClient && !isServer)
        {
            if (_wayPoints == null)
                return;
            // Past the last waypoint, the client holds the payload at the center until the server
            // sends a new path.
            if(_wayPoints.Length-1 < _currentWayPointPosition)
            {
                this.transform.position = _centerPosition;
                return;
            }
            // Interpolates from the fixed start of the leg, so at _lerp 0.5 the payload stands
            // halfway to the waypoint.
            this.transform.position = Vector3.Lerp(_originalReturnPosition, _wayPoints[_currentWayPointPosition].position, _lerp);
            if (Vector3.Distance(this.transform.position, _wayPoints[_currentWayPointPosition].position) < 3f)
            {
                _lerp = 0;
                _originalReturnPosition = this.transform.position;
                _currentWayPointPosition++;
            }
            return;
        }

        if (isServer)
        {
            // One pass removes dead entries and makes the first team with units the owner. Any
            // later team with units contests it and sets the owner to -1. Example: A with 2 units,
            // B with 0, C with 1 gives A first, then -1, and the state goes Neutral.
            bool FoundTheTeamWithTheMostUnits = false;
            bool blockedByOtherTeam = false;
            for (int i = 0; i < _teams.Count; i++)
            {
                for (int j = _teams[i].Entities.Count - 1; j >= 0; j--)
                {
                    if (_teams[i].Entities[j] == null || _teams[i].Entities[j].AnimatorHandler.IsDead)
                    {
                        _teams[i].Entities.RemoveAt(j);
                    }
                }

                if (!FoundTheTeamWithTheMostUnits && _teams[i].Entities.Count > 0)
                {
                    _currentTeamOwner = _teams[i].TeamId;
                    FoundTheTeamWithTheMostUnits = true;
                }
                else if(_teams[i].Entities.Count > 0 && _teams[i].TeamId != _currentTeamOwner)
                {
                    _currentTeamOwner = -1;
                    blockedByOtherTeam = true;
                }
            }
            if (blockedByOtherTeam)
            {
                _payLoadState = PayLoadState.PLS_Neutral;
            }
            else if (FoundTheTeamWithTheMostUnits && _payLoadState != PayLoadState.PLS_Returning && _payLoadState != PayLoadState.PLS_Capturing)
            {
                if (_currentTeamOwner != _prevTeamOwner)
                {
                    _payLoadState = PayLoadState.PLS_Returning;
                }
                else
                {
                    _payLoadState = PayLoadState.PLS_Capturing;
                }
            }
            else if (!FoundTheTeamWithTheMostUnits)
            {
                _payLoadState = PayLoadState.PLS_Neutral;
            }

            switch (_payLoadState)
            {
                case PayLoadState.PLS_Capturing:

                    // Waypoints are picked, and clients told, once per owner change; like the
                    // clients, the path starts again from its first waypoint.
                    if (_wayPoints == null || _currentTeamOwner != _prevTeamOwner)
                    {
                        _prevTeamOwner = _currentTeamOwner;
                        _currentWayPointPosition = 0;
                        _lerp = 0;
                        // Clients are told before the server copies the path, using the same owner
                        // id and position, so both sides start from index 0 together.
                        this.RpcMoveToPosition(_currentTeamOwner, this.transform.position);
                        foreach (WayPointsPerTeam wayPoints in TeamWayPoints)
                        {
                            if (wayPoints.TeamId == _currentTeamOwner)
                            {
                                _wayPoints = wayPoints.WayPoints.ToArray();
                            }
                        }
                    }
                    HandleCaptureState();
                    break;
                case PayLoadState.PLS_Returning:
                    HandleReturnState();
                    break;
                case PayLoadState.PLS_Neutral:
                    // Sent on every neutral frame, which keeps clients' paths cleared as well.
                    _wayPoints = null;
                    _currentTeamOwner = -1;
                    this.RpcMoveToPosition(_currentTeamOwner, this.transform.position);
                    break;
            }
        }
    }

    void HandleCaptureState()
    {
        if (_wayPoints == null || _wayPoints.Length == 0)
            return;

        // Path finished. Owner, tracked units and position are reset and clients get owner -1. The
        // next Update then finds no units and goes Neutral until units enter the trigger again.
        if (_wayPoints.Length-1 < _currentWayPointPosition)
        {
            _currentWayPointPosition = 0;
            _currentTeamOwner = -1;
            _teams.Clear();
            this.transform.position = _centerPosition;
            this.RpcMoveToPosition(_currentTeamOwner, this.transform.position);
            return;
        }

        // Lerps from the current position, not a fixed start, so each frame covers the fraction
        // _lerp of the remaining distance.
        this.transform.position = Vector3.Lerp(this.transform.position, _wayPoints[_currentWayPointPosition].position, _lerp);
        if (Vector3.Distance(this.transform.position, _wayPoints[_currentWayPointPosition].position) < 3f)
        {
            _lerp = 0;
            _originalReturnPosition = this.transform.position;
            _currentWayPointPosition++;
        }
    }

    void HandleReturnState()
    {
        // The payload is placed at the center directly, so the distance check passes within the
        // same call. The state becomes Capturing with _prevTeamOwner already equal to the new
        // owner.
        this.transform.position = _centerPosition;
        if (Vector3.Distance(this.transform.position, _centerPosition) < 3f)
        {
            _originalReturnPosition = this.transform.position;
            _prevTeamOwner = _currentTeamOwner;
            _payLoadState = PayLoadState.PLS_Capturing;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // Ignores colliders without a BaseEntity and entities without an owner.
        BaseEntity entity = other.GetComponent<BaseEntity>();
        if (!entity || !entity.HasOwner)
            return;

        bool foundtheTeam = false;
        foreach (Teams team in _teams)
        {
            if (team.TeamId == entity.GetOwner().iTeamID)
            {
                foundtheTeam = true;
                // Contains keeps each entity listed once per team. A new team entry is created on
                // that team's first arrival.
                if(!team.Entities.Contains(entity))
                {
                    team.Entities.Add(entity);
                }
            }
        }
        if (!foundtheTeam)
        {
            _teams.Add(new Teams() { TeamId = entity.GetOwner().iTeamID, Entities = new List<BaseEntity>() { entity } });
        }
    }

    public void OnTriggerExit(Collider other)
    {
        BaseEntity entity = other.GetComponent<BaseEntity>();
        if (!entity || !entity.HasOwner)
            return;

        // Walks backwards so RemoveAt does not skip entries. Null team slots and destroyed
        // entities of the leaving team are pruned before the entity is removed. Empty team entries
        // stay in the list.
        for(int i = _teams.Count - 1; i >= 0; i--)
        {
            if (_teams[i] == null)
            {
                _teams.RemoveAt(i);
                continue;
            }

            if (_teams[i].TeamId == entity.GetOwner().iTeamID)
            {
                for (int j = _teams[i].Entities.Count - 1; j >= 0; j--)
                {
                    if(_teams[i].Entities[j] == null)
                    {
                        _teams[i].Entities.RemoveAt(j);
                    }
                }
                if (_teams[i].Entities.Contains(entity))
                {
                    _teams[i].Entities.Remove(entity);
                }
            }
        }
    }
}
