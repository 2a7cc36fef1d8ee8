/*
 * Serializable leaderboard row: rank, score, display name, id, and a flag marking the local
 * player.
 */
using UnityEngine;

[System.Serializable]
public struct LeaderboardParticipant
{
    public int rank;
    public int score;
    public string displayName;
    public string id;
    public bool isLocalPlayer;
}
