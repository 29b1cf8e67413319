public enum PurchaseType
{
    CASH = 1
}

// Public fields so that LitJson can write and read it for the server and the "LostOrder" key.
public class PurchaseData
{
    public string productID;
    public string orderID;
    public int type;
    public string receipt;
    public string isoCurrencyCode;
    public int localizedPrice;
}

public class CoinBundleModel
{
    public string id;
    public string priceInRealMoney;
    public int givingAmount;
}

public class HeroModel
{
    public string heroID;
    public int skinID;
    public string rank;
    public int ArrangeNum;
    public bool isPossessed;
    public bool isHidden;
    public bool isNew;
}

public class GameConstantConfig
{
    public int forbid_player_create_room_ping;
}

// One box reward as the server sends it: type 0 coins, 1 boxes, 2 a hero, as mail attachments.
public class OpenBoxModel
{
    public int type;
    public string content;
}

public enum GameplayModeType
{
    DEATH_MATCH,
    TEAM_ARENA
}

public enum ServerModeType
{
    RELEASE,
    DEVELOP
}

public enum CharacterStateType
{
    RESPAWNED
}

public enum CharacterTeamType
{
    NONE
}
