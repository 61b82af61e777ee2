/*
 * Resolves named Unity layers to their indices and single-bit masks, then ORs them into the
 * combined masks that queries use. Init is called from Data.Init; until it runs every field is 0,
 * so masks read earlier match only layer 0 or nothing. Each mask is recomputed from the names on
 * every Init call.
 */
using UnityEngine;

public static class LayerData
{
    public static int team1;
    public static int team1Mask;
    public static int team1Projectiles;
    public static int team1ProjectilesMask;
    public static int team2;
    public static int team2Mask;
    public static int team2Projectiles;
    public static int team2ProjectilesMask;
    public static int team3;
    public static int team3Mask;
    public static int team3Projectiles;
    public static int team3ProjectilesMask;
    public static int throwables;
    public static int throwablesMask;
    public static int team1Blocker;
    public static int team1BlockerMask;
    public static int camera;
    public static int cameraMask;
    public static int world;
    public static int worldMask;
    public static int worldOneWay;
    public static int worldOneWayMask;
    public static int worldOneWayTemp;
    public static int worldOneWayTempMask;
    public static int destructableWalkthrough;
    public static int destructableWalkthroughMask;
    public static int destructableCollision;
    public static int destructableCollisionMask;
    public static int prop;
    public static int propMask;
    public static int unitTrigger;
    public static int unitTriggerMask;
    public static int team1Trigger;
    public static int team1TriggerMask;
    public static int cameraTrigger;
    public static int cameraTriggerMask;
    public static int water;
    public static int waterMask;
    public static int destructableMask;
    public static int collisionMask;
    public static int allWorldOneWayMask;
    public static int damageableMask;
    public static int obstaclesMask;

    public static void Init()
    {
        team1 = LayerMask.NameToLayer("Team1");
        // A mask sets the bit at the layer index, e.g. layer 8 gives 1 << 8 = 256; for an
        // undefined name NameToLayer gives -1, and because C# uses only the low five bits of the
        // shift count, 1 << -1 sets bit 31.
        team1Mask = 1 << team1;
        team1Projectiles = LayerMask.NameToLayer("Team1Projectiles");
        team1ProjectilesMask = 1 << team1Projectiles;
        team2 = LayerMask.NameToLayer("Team2");
        team2Mask = 1 << team2;
        team2Projectiles = LayerMask.NameToLayer("Team2Projectiles");
        team2ProjectilesMask = 1 << team2Projectiles;
        team3 = LayerMask.NameToLayer("Team3");
        team3Mask = 1 << team3;
        team3Projectiles = LayerMask.NameToLayer("Team3Projectiles");
        team3ProjectilesMask = 1 << team3Projectiles;
        throwables = LayerMask.NameToLayer("Throwables");
        throwablesMask = 1 << throwables;
        team1Blocker = LayerMask.NameToLayer("Team1Blocker");
        team1BlockerMask = 1 << team1Blocker;
        camera = LayerMask.NameToLayer("Camera");
        cameraMask = 1 << camera;
        world = LayerMask.NameToLayer("World");
        worldMask = 1 << world;
        worldOneWay = LayerMask.NameToLayer("WorldOneWay");
        worldOneWayMask = 1 << worldOneWay;
        worldOneWayTemp = LayerMask.NameToLayer("WorldOneWayTemp");
        worldOneWayTempMask = 1 << worldOneWayTemp;
        destructableWalkthrough = LayerMask.NameToLayer("DestructableWalkthrough");
        destructableWalkthroughMask = 1 << destructableWalkthrough;
        destructableCollision = LayerMask.NameToLayer("DestructableCollision");
        destructableCollisionMask = 1 << destructableCollision;
        prop = LayerMask.NameToLayer("Prop");
        propMask = 1 << prop;
        unitTrigger = LayerMask.NameToLayer("UnitTrigger");
        unitTriggerMask = 1 << unitTrigger;
        team1Trigger = LayerMask.NameToLayer("Team1Trigger");
        team1TriggerMask = 1 << team1Trigger;
        cameraTrigger = LayerMask.NameToLayer("CameraTrigger");
        cameraTriggerMask = 1 << cameraTrigger;
        water = LayerMask.NameToLayer("Water");
        waterMask = 1 << water;

        // The combined masks must come after every single mask they use has been assigned above.
        destructableMask = destructableWalkthroughMask | destructableCollisionMask;
        collisionMask = worldMask | destructableCollisionMask;
        allWorldOneWayMask = worldOneWayMask | worldOneWayTempMask;
        // Covers the three team layers and both destructable layers; projectile, trigger, prop and
        // water layers are not included.
        damageableMask = team1Mask | team2Mask | team3Mask | destructableMask;
        // Holds the same bits as collisionMask.
        obstaclesMask = destructableCollisionMask | worldMask;
    }
}
