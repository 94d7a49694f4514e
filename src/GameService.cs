/*
 * Derives the game's aggregate reactive state from per-slot economy runners and player data,
 * credits currencies, runs purchases, and computes idle and prestige rewards. The injected Init
 * runs during injection and builds one SlotEconomyRunner per agent slot, then combines their
 * streams into totals. Zenject calls Initialize afterwards, once the container is built. It
 * attaches subscriptions whose lifetime is tied to the root GameObject. Purchases go through
 * buyWith, which deducts the price before announcing it on Spend and running the caller's action.
 */
using UnityEngine;
using UniRx;
using System.Collections.Generic;
using Zenject;
using UnityModule;
using System;
using System.Linq;
using Big;

public class GameService: IInitializable {
    [Inject]
    public GameSettings settings;

    [Inject]
    public PlayerData Player;

    [Inject]
    public Economies economies;

    [Inject]
    DiContainer Container;
    
    [Inject(Id = "Root")]
    public GameObject root;

    [Inject]
    ApplicationStateService applicationStateService;

    [Inject]
    AvatarAssetManager avatarAssetManager;


    [Inject]
    LevelRunner levelRunner;

    [Inject]
    TimeService timeService;

    [Inject]
    FametubeService fametubeService;

    [Inject]
    RewardService rewards;

    [Inject]
    TappingService tapping;

    [Inject]
    SkillRunner skillRunner;
    
    [Inject]
    CoStarRunner coStarRunner;

    /// <summary>
    /// Keyed by slot number and filled only in Init, so it is null until injection completes.
    /// </summary>
    public Dictionary<int, SlotEconomyRunner> EconomyRunners;

    public ReactiveProperty<int> UnlockedAgents;
    public ReadOnlyReactiveProperty<int> MostAgentsUnlocked;
    public ReactiveProperty<BigDouble> TotalEarningsPerSecond;

    public ReactiveProperty<BigDouble> TotalLikesWhileAway;

    public ReactiveProperty<BigDouble> Viewers;
    public ReactiveProperty<int> EarnedFollowersFromLikes;
    public ReactiveProperty<int> DefeatedBosses;
    public ReactiveProperty<int> EarnedFollowersFromBosses;
    public ReactiveProperty<int> TotalEarnedFollowers;


    /// <summary>
    /// Built from a never-emitting source with no initial value, so subscribers receive nothing
    /// until Value is assigned.
    /// </summary>
    public ReactiveProperty<bool> SceneStarted = Observable.Never<bool>().ToReactiveProperty();

    /// <summary>
    /// Replaced by a new property in Initialize, so anything subscribed to this instance before
    /// then never hears of equipment changes.
    /// </summary>
    public ReactiveProperty<Dictionary<EquippableItemType, List<string>>> EquippedTags = Observable
        .Never<Dictionary<EquippableItemType, List<string>>>().ToReactiveProperty();

    /// <summary>
    /// Emits once per successful purchase, after the currency has been reduced and before the
    /// purchase action runs.
    /// </summary>
    public Subject<FundsSpent> Spend = new Subject<FundsSpent>();
    public BoolReactiveProperty WelcomeBackActive = new BoolReactiveProperty(false);
    /// <summary>
    /// Each generator has its own lock because System.Random is not thread-safe.
    /// </summary>
    private static readonly System.Random random = new System.Random();
    private static readonly object syncLock = new object();
    private static readonly System.Random randomDouble = new System.Random();
    private static readonly object syncLockDouble = new object();
    
    [Inject]
    void Init() {
        // Each runner gets its dependencies injected before Initialize, which is why
        // Container.Inject comes first. A repeated slot number in AgentSlots would make
        // ToDictionary throw.
        EconomyRunners = economies.AgentSlots
            .ToDictionary(ss => ss.slot, ss => {
                SlotEconomyRunner r = new SlotEconomyRunner(ss.slot);
                Container.Inject(r);
                r.Initialize();
                return r;
            });
        // Adds up the latest likes-per-second from every runner into one total.
        TotalEarningsPerSecond = EconomyRunners.Values
                                               .Select(r => r.EarningsPerSecond.AsObservable())
                                               .CombineLatest((a, b) => a + b).ToReactiveProperty();
        // Each active runner counts as 1, so the value is the number of currently active slots.
        UnlockedAgents = EconomyRunners.Values
                                       .Select(r => r.myState.Active.Select(a => a ? 1 : 0))
                                       .CombineLatest((a, b) => a + b).ToReactiveProperty();
        // UnlockedTimes is capped at 1, so a slot unlocked three times still counts once, giving
        // how many slots were ever unlocked.
        MostAgentsUnlocked = EconomyRunners.Values
                                           .Select(r => r.myState.UnlockedTimes
                                                         .Select(e => Math.Min(1, e)))
                                           .CombineLatest((a, b) => a + b).ToReadOnlyReactiveProperty();

        TotalLikesWhileAway = coStarRunner.LastSecsAwayWithCoStar.Select(s => calculateIdleProfits((long) s))
                                          .ToReactiveProperty();
        EarnedFollowersFromLikes = Player.PrestigeLikes.Select(pl => calculateNewPrestigePoints(pl))
                                         .ToReactiveProperty();
        // One boss per 20 levels: levels 1 to 20 give 0, level 21 gives 1, level 41 gives 2.
        DefeatedBosses = Player.Level.LevelNumber.Select(l => (l - 1) / 20)
                               .ToReactiveProperty();
        EarnedFollowersFromBosses = DefeatedBosses.Select(calculateFollowerBonusFromBossesWon)
                                                  .ToReactiveProperty();
        TotalEarnedFollowers =
            EarnedFollowersFromLikes.CombineLatest(EarnedFollowersFromBosses, (fl, fb) => fl + fb).ToReactiveProperty();

        // Viewers are followers + v × (1 + 2t), where v is five times earnings but at least 3. For
        // example, 10 likes/s and intensity 0.5 give v = 50 and followers + 100. Followers are
        // read only when earnings or intensity change.
        Viewers = TotalEarningsPerSecond.Select(e => BigDouble.Max(3, e * 5))
                                        .CombineLatest(tapping.TappingIntensity,
                                            (v, t) => Player.Followers.Value + v + t * 2f * v)
                                        .ToReactiveProperty();
    }

    public void Initialize() {
        if(settings.DebugBuild) {
            Debuggable.debug(this, "Initialize");

            SceneStarted.Subscribe(_ => { Debuggable.debug(this, "Game started"); })
                        .AddTo(root);
        }

        // Agent income starts once, the first time the tutorial step reaches 20.
        Player.TutorialStep.Select(ts => ts >= 20)
              .Where(start => start)
              .Take(1)
              .Subscribe(_ => startGeneratingLikesFromAgents())
              .AddTo(root);

        // Unused assets are unloaded once, one second after the scene first reports it started.
        SceneStarted.Delay(TimeSpan.FromSeconds(1))
                    .Take(1)
                    .Subscribe(_ => { Resources.UnloadUnusedAssets(); })
                    .AddTo(root);

        // HandleStart is put off by one frame, so it runs after the current frame's setup.
        Observable.TimerFrame(1)
                  .Subscribe(_ => { applicationStateService.HandleStart(); })
                  .AddTo(root);

        // Tags are recomputed on every replacement in the equipped-item map, plus once when the
        // tutorial step first reaches 2.
        EquippedTags = Player.Avatar.EquippedItems.ObserveReplace()
                             .Select(_ => true)
                             .Merge(Player.TutorialStep.Where(ts => ts >= 2)
                                          .Select(_ => true)
                                          .Take(1))
                             .Select(_ => GetEquippedTags())
                             .ToReactiveProperty();
    }

    public BigDouble calculateIdleProfits(long secsAwayWithCoStar) {
        // Tick difference since the last save, floored at 0 so a clock set back gives no idle
        // time; 36,000,000,000 ticks become 3600 seconds.
        long secsAway = (long) TimeSpan.FromTicks(Math.Max(0, timeService.NowTicks() - Player.LastSaved))
                                       .TotalSeconds;
        if(settings.DebugBuild) {
            Debuggable.debug(this, "Seconds away from the game : " + secsAway);
        }

        return calculateProfits(secsAway, secsAwayWithCoStar);
    }

    /// <summary>
    /// Same calculation, but the caller supplies the away time instead of measuring it from the
    /// last save.
    /// </summary>
    public BigDouble calculateFutureProfits(long secsAway, long secsAwayWithCoStar) {
        return calculateProfits(secsAway, secsAwayWithCoStar);
    }

    private BigDouble calculateProfits(long secsAway, long secsAwayWithCoStar) {
        // Base idle income is divided by the skill multiplier, with values under 1 treated as 1.
        // For example, 100/s for 60 s at multiplier 2 gives 3000.
        BigDouble profits = TotalEarningsPerSecond.Value * secsAway / Math.Max(1.0f, skillRunner.SkillLPSMultiplier.Value);

        // Bonus applies only with co-star seconds and an elapsed co-star timer. Its rate is
        // earnings × max(1, CoStarActiveMultiplier − 1), so multiplier 3 adds twice the base rate
        // per co-star second.
        if(secsAwayWithCoStar > 0 && Player.CoStarTimer.Value < Mathf.Epsilon) {
            BigDouble coStarEarningsPerSecond = TotalEarningsPerSecond.Value *
                                                Math.Max(1.0f, settings.CoStarActiveMultiplier - 1.0f) /
                                                Math.Max(1.0f, skillRunner.SkillLPSMultiplier.Value);
            profits += coStarEarningsPerSecond * secsAwayWithCoStar;
        }

        return profits;
    }
    
    
    /// <summary>
    /// Each frame's share is capped at the likes still needed to finish the stage. Nothing is
    /// granted while the stage is inactive or a prestige is running.
    /// </summary>
    void startGeneratingLikesFromAgents() {
        // Generate likes. (+agents * deltaFrame)
        Observable.EveryUpdate()
                  .Select(_ => Time.deltaTime * TotalEarningsPerSecond.Value)
                  .Where(likeAmount => likeAmount > 0)
                  .Select(likeAmount => BigDouble.Min(likeAmount,
                      levelRunner.CurrentData.Value.LikesToCompleteStage -
                      Player.BufferedLikes.Value))
                  .Where(likeAmount => levelRunner.StageActivated.Value && !fametubeService.PrestigeOnGoing.Value)
                  .Subscribe(likeAmount => rewards.GiveReward(new Reward {
                      Type = RewardType.addToLikes,
                      Amount = likeAmount
                  }, IncomeType.Agents))
                  .AddTo(root);
    }

    /// <summary>
    /// Equipped ids missing from the player's item catalog are skipped. Two equipped items of the
    /// same type would make ToDictionary throw.
    /// </summary>
    Dictionary<EquippableItemType, List<string>> GetEquippedTags() {
        Dictionary<string, EquippableItemData> items = avatarAssetManager.GetPlayerEquippableItems(Player.Avatar);

        // With a known outfit equipped, shirt and pants contribute empty tag lists, so only the
        // outfit's tags describe the body.
        if(!string.IsNullOrEmpty(Player.Avatar.EquippedItems[EquippableItemType.Outfit]) &&
           items.ContainsKey(Player.Avatar.EquippedItems[EquippableItemType.Outfit])) {
            return Player.Avatar.EquippedItems.Select(i => i.Value)
                         .Where(iv => items.ContainsKey(iv))
                         .Select(iv => items[iv])
                         .ToDictionary(item => item.type,
                             item => item.type == EquippableItemType.Shirt || item.type == EquippableItemType.Pants
                                 ? new List<string>()
                                 : item.tags);
        }

        return Player.Avatar.EquippedItems.Select(i => i.Value)
                     .Where(iv => items.ContainsKey(iv))
                     .Select(iv => items[iv])
                     .ToDictionary(item => item.type, item => item.tags);
    }

    #region Buying

    /// <summary>
    /// Likes count only while a stage is active and no prestige runs; they go to lifetime, prestige
    /// and the stage buffer alike.
    /// </summary>
    public void AddFundsBufferedLikes(BigDouble amount, string reason) {
        if(levelRunner.StageActivated.Value && !fametubeService.PrestigeOnGoing.Value) {
            Player.LifetimeLikes.Value += amount;
            Player.PrestigeLikes.Value += amount;
            Player.BufferedLikes.Value += amount;
        }
    }

    /// <summary>
    /// Unlike buffered likes, this skips the stage check and leaves BufferedLikes untouched.
    /// </summary>
    public void AddFundsPrestigeLikes(BigDouble amount, string reason) {
        if(!fametubeService.PrestigeOnGoing.Value) {
            Player.LifetimeLikes.Value += amount;
            Player.PrestigeLikes.Value += amount;
        }
    }

    public void AddFundsCoins(BigDouble amount, string reason) {
        Player.Coins.Value += amount;
    }

    public void AddFundsFollowers(int amount, string reason) {
        // The sum is done in long and capped, so 10 added to 2,147,483,640 stores 2,147,483,647
        // instead of wrapping.
        long safeSum = Math.Min((long) amount + Player.Followers.Value, Int32.MaxValue);
        Player.Followers.Value = (int) safeSum;
    }

    public void AddFundsGems(long amount, string reason) {
        // Gems also raise the lifetime total.
        Player.LifetimeGems.Value += amount;
        Player.Gems.Value += amount;
    }


    public void AddCloth(string id) {
        // Keeps OwnedItems free of duplicate ids.
        if(!Player.OwnedItems.Contains(id)) {
            Player.OwnedItems.Add(id);
        }
    }

    /// <summary>
    /// The price is taken from the currency, the spend event fires, then the action runs.
    /// Returns false, and buys nothing, when the currency holds less than the price.
    /// </summary>
    private bool buyWith(BigDoubleReactiveProperty currency, BigDouble price, CurrencyType ct, string reason,
                         Action a) {
        if(currency.Value < price) {
            return false;
        }
        currency.Value -= price;
        Spend.OnNext(new FundsSpent(price, ct, reason));
        a();
        return true;
    }

    /// <summary>
    /// Long-valued twin of the BigDouble overload, used for gems, with the same order of deduct,
    /// announce, act.
    /// </summary>
    private bool buyWith(LongReactiveProperty currency, long price, CurrencyType ct, string reason, Action a) {
        if(currency.Value < price) {
            return false;
        }
        currency.Value -= price;
        Spend.OnNext(new FundsSpent(price, ct, reason));
        a();
        return true;
    }

    public bool BuyWithGold(BigDouble amount, string reason, Action action) {
        return buyWith(Player.Coins, amount, CurrencyType.Coin, reason, action);
    }

    public bool BuyWithGems(long amount, string reason, Action action) {
        return buyWith(Player.Gems, amount, CurrencyType.Gem, reason, action);
    }

    #endregion

    #region PrestigeCalculations

    /// <summary>
    /// Points are step × log10(likes) + intersect. The logarithm is exponent + log10(numerator).
    /// Likes are floored at 1, so it never falls below 0. For example, 1e6 likes at step 2 gives 12
    /// + intersect.
    /// </summary>
    public int calculateNewPrestigePoints(BigDouble prestigeLikes) {
        BigDouble safePrestigeLikes = BigDouble.Max(1, prestigeLikes);
        int intersect = settings.PrestigePointFormulaIntersect;
        BigDouble step = settings.PrestigePointFormulaStep;
        return (step * (safePrestigeLikes.exponent + Mathf.Log10((float) safePrestigeLikes.numerator)))
               .ToInt() + intersect;
    }

    private int calculateFollowerBonusFromBossesWon(int bossesWon) {
        // Convert.ToInt32 of a float rounds to nearest, ties to even. For example, 3 bosses,
        // multiplier 2 and exponent 1.5 give 6^1.5 ≈ 14.7, then 15 + intersect.
        return Convert.ToInt32(Mathf.Pow(bossesWon * settings.PrestigeStarChallengeBonusMultiplier,
            settings.PrestigeStarChallengeBonusExponent)) + settings.PrestigeStarChallengeBonusIntersect;
    }

    #endregion

    public static int RandomNumber(int min, int max) {
        lock(syncLock) {
            // The upper bound is exclusive, as with System.Random.Next.
            return random.Next(min, max);
        }
    }

    public static double RandomDouble(double min, double max) {
        lock(syncLockDouble) {
            // Returns a value in [min, max).
            return min + randomDouble.NextDouble() * (max - min);
        }
    }
}

/// <summary>
/// One purchase as published on GameService.Spend.
/// </summary>
public class FundsSpent {
    public BigDouble amount;
    public CurrencyType c;
    public string SpendType;

    public FundsSpent(BigDouble a, CurrencyType ct, string reason) {
        amount = a;
        c = ct;
        SpendType = reason;
    }

    /// <summary>
    /// If adding an entry throws, the entries already added stay, and an Error entry holds the
    /// message.
    /// </summary>
    public Dictionary<string, string> asDictionary() {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        try {
            dict.Add("Amount", amount.ToString());
            dict.Add("Currency", c.ToString());
            dict.Add("SpendType", SpendType);
        } catch(Exception e) {
            dict.Add("Error", e.Message);
        }

        return dict;
    }
}
