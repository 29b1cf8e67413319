/*
 * Each method sends a one-entry Hashtable whose key is a stat prefix followed by the slot number.
 * The int value goes out directly, and state and team enums go out as their int values. Each call
 * carries only its own key, and no method reads a value back.
 */
using ExitGames.Client.Photon;

// Each stat of each character slot is one custom property of the player, e.g. "hp0".
public static class HPExtensions
{
    public static void SetHP(this PhotonPlayer player, int slot, int hp)
    {
        // For example, slot 2 with 150 sets the key hp2 to 150.
        player.SetCustomProperties(new Hashtable { { "hp" + slot, hp } });
    }

    public static void SetAdditionalHP(this PhotonPlayer player, int slot, int hp)
    {
        player.SetCustomProperties(new Hashtable { { "addhp" + slot, hp } });
    }
}

public static class ExpInBattleExtension
{
    public static void SetExpInBattle(this PhotonPlayer player, int slot, int exp)
    {
        player.SetCustomProperties(new Hashtable { { "exp" + slot, exp } });
    }
}

public static class InventoryExtensions
{
    public static void SetCurrentWeapon(this PhotonPlayer player, int slot, int weapon)
    {
        player.SetCustomProperties(new Hashtable { { "weapon" + slot, weapon } });
    }
}

public static class ScoreExtensions
{
    public static void SetKillCount(this PhotonPlayer player, int slot, int count)
    {
        player.SetCustomProperties(new Hashtable { { "kill" + slot, count } });
    }

    public static void SetDieCount(this PhotonPlayer player, int slot, int count)
    {
        player.SetCustomProperties(new Hashtable { { "die" + slot, count } });
    }

    public static void SetAssistCount(this PhotonPlayer player, int slot, int count)
    {
        player.SetCustomProperties(new Hashtable { { "assist" + slot, count } });
    }

    public static void SetScore(this PhotonPlayer player, int slot, int score)
    {
        player.SetCustomProperties(new Hashtable { { "score" + slot, score } });
    }
}

public static class StateExtensions
{
    public static void SetState(this PhotonPlayer player, int slot, CharacterStateType state)
    {
        // RESPAWNED is the first enum member, so it goes out as 0.
        player.SetCustomProperties(new Hashtable { { "state" + slot, (int)state } });
    }
}

public static class TeamExtension
{
    public static void SetTeam(this PhotonPlayer player, int slot, CharacterTeamType team)
    {
        // NONE is the only member and goes out as 0.
        player.SetCustomProperties(new Hashtable { { "team" + slot, (int)team } });
    }
}
