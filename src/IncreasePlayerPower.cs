/*
 * On the server, calls the owner's PlayerPowersHandler.IncreasePowerAmount every
 * IncreasePlayerPowerDelay seconds. Start caches that handler only when the entity has an owner
 * that carries the component.
 */
using Photon.Pun;
using UnityEngine;

public class IncreasePlayerPower : WarpartyNetworkBehaviour
{
    float _increaseTimer = 0;
    public float IncreasePlayerPowerDelay = 3;
    PlayerPowersHandler _powerHandler;

    protected override void Start()
    {
        base.Start();
        var entity = GetComponent<BaseEntity>();
        if (entity && entity.HasOwner &&
            entity.GetOwner().GetComponent<PlayerPowersHandler>())
        {
            _powerHandler = GetComponent<BaseEntity>().GetOwner().GetComponent<PlayerPowersHandler>();
        }
    }


    void Update()
    {
        if (!isServer || _powerHandler == null)
        {
            return;
        }

        _increaseTimer += Time.deltaTime;
        if (_increaseTimer > IncreasePlayerPowerDelay)
        {
            // The timer resets to zero rather than subtracting the delay, so leftover frame time
            // is dropped and each gain comes slightly after the delay has passed.
            _increaseTimer = 0;
            _powerHandler.IncreasePowerAmount();
        }
    }
}
