using UnityEngine;

/// <summary>
/// By utilizing the deltatime of a tick its possible to generate a amount of food at some interval time.
/// This allows for a more continuous food generation rather than just in large bursts. 
/// </summary>
public class EntityFoodGeneratorComponent : BaseEntityComponent
{
    protected float fTimeStampSinceLastTick;
    protected float fLeftOverFoodFromprevTicks;

    [Header("Food Generation Settings")]
    public float fFoodGeneratedPerSecond = 2f;
    public float fFoodGenerationInterval = 3f;

    protected override void ServerSideUpdate()
    {
        base.ServerSideUpdate();
        if (Time.time > fTimeStampSinceLastTick + fFoodGenerationInterval)
        {
            Tick();
        }
    }

    protected void Tick()
    {
        if (GetOwner() != null)
        {
            // Whole food is paid out and the fraction carried over, so 2 per second over 3 seconds
            // gives 6; at 0.5 per second over 3 seconds it gives 1, keeping 0.5 for the next tick.
            int tempFoodAmount = (int)(fFoodGeneratedPerSecond * fFoodGenerationInterval + fLeftOverFoodFromprevTicks);
            fLeftOverFoodFromprevTicks = fFoodGeneratedPerSecond * fFoodGenerationInterval + fLeftOverFoodFromprevTicks - tempFoodAmount;

            GetOwner().oPlayerResources.ChangeFoodAmount(tempFoodAmount);
        }

        // The timestamp moves even without an owner, so food is never paid in a burst later.
        fTimeStampSinceLastTick = Time.time;
    }
}
