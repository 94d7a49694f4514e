/*
 * Data types for the economy and the player's save. PlayerData keeps balances and progress as
 * reactive properties so observers hear each change, with likes and coins as BigDouble, gems as
 * long and followers as int. Level and Avatar nest more reactive state. The other classes are
 * enums and small records, some filled by AgentEconomyParser.
 */
using System;
using System.Collections.Generic;
using UniRx;
using Big;

public enum CurrencyType { Coin, Gem }

public enum EquippableItemType { Outfit, Shirt, Pants }

public enum RewardType { addToLikes }

/// <summary>
/// RewardService passes the member's name, such as "Agents", as the source label.
/// </summary>
public enum IncomeType { Agents }

public class EquippableItemData {
    public EquippableItemType type;
    public List<string> tags;
}

public class Reward {
    public RewardType Type;
    public BigDouble Amount;
}

public class LevelData {
    public BigDouble LikesToCompleteStage;
}

public class AgentSlot {
    public int slot;
}

public class AgentEconomy {
    public int slot;
    /// <summary>
    /// Parsed from JSON as a float, so it carries only float precision before becoming a BigDouble.
    /// </summary>
    public BigDouble lps;
}

public class Agent {
}

public class CycledMilestone {
}

public class CycledUpgrade {
}

public class GameSettings {
    public bool DebugBuild = true;
    public float CoStarActiveMultiplier = 2;
    public float PrestigePointFormulaStep = 2;
    public int PrestigePointFormulaIntersect = 0;
    public float PrestigeStarChallengeBonusMultiplier = 1;
    public float PrestigeStarChallengeBonusExponent = 1;
    public int PrestigeStarChallengeBonusIntersect = 0;
}

/// <summary>
/// A new player's values.
/// </summary>
public class PlayerData {
    /// <summary>
    /// Unset BigDouble properties start at numerator 0 and exponent 0, the normalized zero.
    /// </summary>
    public BigDoubleReactiveProperty PrestigeLikes = new BigDoubleReactiveProperty();
    public BigDoubleReactiveProperty LifetimeLikes = new BigDoubleReactiveProperty();
    public BigDoubleReactiveProperty BufferedLikes = new BigDoubleReactiveProperty();
    public BigDoubleReactiveProperty Coins = new BigDoubleReactiveProperty();
    public LongReactiveProperty Gems = new LongReactiveProperty();
    public LongReactiveProperty LifetimeGems = new LongReactiveProperty();
    public ReactiveProperty<int> Followers = new ReactiveProperty<int>();
    public ReactiveProperty<int> TutorialStep = new ReactiveProperty<int>();
    public ReactiveProperty<float> CoStarTimer = new ReactiveProperty<float>();
    public Level Level = new Level();
    public Avatar Avatar = new Avatar();
    public List<string> OwnedItems = new List<string>();
    /// <summary>
    /// UTC ticks from creation, so a new player counts as saved now; TimeService.NowTicks reads the
    /// same clock.
    /// </summary>
    public long LastSaved = DateTime.UtcNow.Ticks;
}

public class Level {
    public ReactiveProperty<int> LevelNumber = new ReactiveProperty<int>(1);
}

public class Avatar {
    // Every slot is present; an empty id means nothing is equipped there.
    public ReactiveDictionary<EquippableItemType, string> EquippedItems =
        new ReactiveDictionary<EquippableItemType, string> {
            { EquippableItemType.Outfit, "" },
            { EquippableItemType.Shirt, "" },
            { EquippableItemType.Pants, "" }
        };
}
