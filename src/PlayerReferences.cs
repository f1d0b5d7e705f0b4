using UnityEngine;

// The local player's object, set by PlayerNetworkSetup.
public static class PlayerReferences
{
    public static GameObject localPlayer;
}
