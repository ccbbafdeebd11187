/*
 * The game's prefabs (the player, the in-game GUI, the round manager) and its levels, built in
 * code. Build() makes the prefabs once and registers one level builder for every
 * "Level{L}_Hole{H}" scene name; the client's menu and the game server hand the prefabs on.
 */
using UnityEngine;

public static class GameScene
{
    public static GameObject PlayerPrefab { get; private set; }
    public static GameObject GuiPrefab { get; private set; }
    public static GameObject RoundManagerPrefab { get; private set; }

    public static void Build()
    {
    }
}
