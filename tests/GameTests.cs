/*
 * xUnit tests for GameService and its data, BigDouble and PiecewiseLinearFunction. Each test
 * builds its own container with Scene.NewContainer. Because the container makes one instance per
 * class, the services a test resolves are the ones any injected class received, so a test sets
 * state through them and reads derived values back from GameService. Frame-driven behaviour is
 * stepped by calling MainThreadDispatcher.Update by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Xunit;
using Zenject;

static class Scene {
    // Joins the classes as the example program does.
    public static DiContainer NewContainer() {
        DiContainer container = new DiContainer();
        container.BindInstance(new GameObject(), "Root");
        return container;
    }
}

public class GameServiceTests {
    [Fact]
    public void EconomyDataIsParsedAtInjection() {
        Economies economies = Scene.NewContainer().Resolve<Economies>();

        Assert.Equal(Enumerable.Range(0, Economies.SlotAmount), economies.AgentSlots.Select(s => s.slot));
        // 27 has exponent 1, inside the plain-digit range, so it prints as "27".
        Assert.Equal("27", economies.AgentEconomies.Single(e => e.slot == 3).lps.ToString());
        Assert.Equal(Economies.SlotAmount, economies.Agents.Count);
        Assert.Equal(Enumerable.Range(0, Economies.SlotAmount), economies.Milestones.Keys);
        Assert.NotNull(economies.TapMilestones);
        Assert.NotNull(economies.CoinUpgrades);
    }

    [Fact]
    public void ActiveSlotsGiveEarningsAndAgentCounts() {
        GameService game = Scene.NewContainer().Resolve<GameService>();
        Assert.Equal("0", game.TotalEarningsPerSecond.Value.ToString());

        game.EconomyRunners[0].myState.Active.Value = true;
        game.EconomyRunners[3].myState.Active.Value = true;
        game.EconomyRunners[0].myState.UnlockedTimes.Value = 3;
        game.EconomyRunners[1].myState.UnlockedTimes.Value = 1;

        // Slot 3 alone gives 27, its lps times the default multiplier 1; with slot 0 also active,
        // the expected total is 28.
        Assert.Equal("28", game.TotalEarningsPerSecond.Value.ToString());
        // Two slots have nonzero UnlockedTimes, 3 and 1; both counts expect 2, not their sum 4.
        Assert.Equal(2, game.UnlockedAgents.Value);
        Assert.Equal(2, game.MostAgentsUnlocked.Value);
    }

    [Fact]
    public void FollowersAndViewers() {
        DiContainer container = Scene.NewContainer();
        GameService game = container.Resolve<GameService>();
        Assert.Equal("3", game.Viewers.Value.ToString());

        game.Player.PrestigeLikes.Value = 1e6;
        game.Player.Level.LevelNumber.Value = 41;
        Assert.Equal(12, game.EarnedFollowersFromLikes.Value);
        Assert.Equal(2, game.DefeatedBosses.Value);
        // 14 is the 12 followers from likes plus the 2 defeated bosses.
        Assert.Equal(14, game.TotalEarnedFollowers.Value);

        game.Player.Followers.Value = 10;
        game.EconomyRunners[0].myState.Active.Value = true;
        container.Resolve<SkillRunner>().SkillLPSMultiplier.Value = 2;
        container.Resolve<TappingService>().TappingIntensity.Value = 0.5f;
        Assert.Equal("30", game.Viewers.Value.ToString());
    }

    [Fact]
    public void ProfitsLeaveOutTheSkillBoostAndAddTheCoStarBonus() {
        DiContainer container = Scene.NewContainer();
        GameService game = container.Resolve<GameService>();
        game.EconomyRunners[1].myState.Active.Value = true;
        container.Resolve<SkillRunner>().SkillLPSMultiplier.Value = 2;

        // 30 over 10 seconds is 3 per second despite the skill multiplier of 2; 5 co-star seconds
        // add 15, another 5 seconds at 3.
        Assert.Equal("30", game.calculateFutureProfits(10, 0).ToString());
        Assert.Equal("45", game.calculateFutureProfits(10, 5).ToString());

        game.Player.LastSaved = container.Resolve<TimeService>().NowTicks() - TimeSpan.FromSeconds(100).Ticks;
        container.Resolve<CoStarRunner>().LastSecsAwayWithCoStar.Value = 5;
        // 100 seconds away at 3 per second is 300, and 5 co-star seconds add 15, giving 315.
        Assert.Equal("315", game.TotalLikesWhileAway.Value.ToString());

        game.Player.CoStarTimer.Value = 1;
        // With CoStarTimer running, the co-star extra is expected to drop out, leaving 30.
        Assert.Equal("30", game.calculateFutureProfits(10, 5).ToString());
        game.Player.LastSaved = DateTime.UtcNow.AddHours(1).Ticks;
        // A save time an hour ahead is expected to give 0, not a negative amount.
        Assert.Equal("0", game.calculateIdleProfits(0).ToString());
    }

    [Fact]
    public void AddingFunds() {
        GameService game = Scene.NewContainer().Resolve<GameService>();

        game.AddFundsFollowers(int.MaxValue - 1, "test");
        game.AddFundsFollowers(5, "test");
        // int.MaxValue - 1 plus 5 would overflow; the expected result stops at int.MaxValue.
        Assert.Equal(int.MaxValue, game.Player.Followers.Value);

        game.AddCloth("shirt_tee");
        game.AddCloth("shirt_tee");
        Assert.Equal(new[] { "shirt_tee" }, game.Player.OwnedItems);

        game.AddFundsBufferedLikes(5, "no stage is active");
        // StageActivated is still false here, and LifetimeLikes is expected to stay 0.
        Assert.Equal("0", game.Player.LifetimeLikes.Value.ToString());
    }

    [Fact]
    public void BuyingTakesThePrice() {
        GameService game = Scene.NewContainer().Resolve<GameService>();
        game.Player.Coins.Value = 100;
        game.Player.Gems.Value = 10;
        FundsSpent spent = null;
        game.Spend.Subscribe(s => spent = s);
        bool bought = false;

        Assert.True(game.BuyWithGold(30, "hat", () => bought = true));
        Assert.True(bought);
        Assert.Equal("70", game.Player.Coins.Value.ToString());
        Assert.Equal(new Dictionary<string, string> { { "Amount", "30" }, { "Currency", "Coin" }, { "SpendType", "hat" } },
            spent.asDictionary());

        game.BuyWithGems(4, "boost", () => { });
        Assert.Equal(6, game.Player.Gems.Value);

        bought = false;
        // 71 exceeds the 70 coins left and 7 exceeds the 6 gems, so neither buy may run its action
        // or change a balance.
        Assert.False(game.BuyWithGold(71, "coat", () => bought = true));
        Assert.False(game.BuyWithGems(7, "shield", () => bought = true));
        Assert.False(bought);
        Assert.Equal("70", game.Player.Coins.Value.ToString());
        Assert.Equal(6, game.Player.Gems.Value);
        // spent still holding "boost" shows that the failed buys published nothing.
        Assert.Equal("boost", spent.SpendType);
    }

    [Fact]
    public void RandomHelpersStayInRange() {
        for(int i = 0; i < 1000; i++) {
            double d = GameService.RandomDouble(10, 12);
            Assert.True(d >= 10 && d < 12);
            // Upper bounds are exclusive: doubles fall in [10, 12) and integers are 1 or 2.
            Assert.InRange(GameService.RandomNumber(1, 3), 1, 2);
        }
    }
}

public class BigDoubleTests {
    [Fact]
    public void ArithmeticPastDoublesRange() {
        // Numerators 1 × 1 and exponents 300 + 300 give 1e600 without any double exceeding its
        // range.
        BigDouble huge = new BigDouble(1e300) * 1e300;

        Assert.Equal("1e600", huge.ToString());
        Assert.Equal("2e600", (huge + huge).ToString());
        Assert.Equal("1e300", (huge / 1e300).ToString());
        // The difference has numerator 0, which the constructor pairs with exponent 0, so it
        // prints "0".
        Assert.Equal("0", (huge - huge).ToString());
        Assert.Equal("70", (new BigDouble(100) - 30).ToString());
        Assert.True(huge > 1e308);
        Assert.True(0 - huge < 1);
        Assert.Equal("5", BigDouble.Min(huge, 5).ToString());
        Assert.Equal("1e600", BigDouble.Max(huge, 5).ToString());
    }
}

public class PiecewiseLinearFunctionTests {
    [Fact]
    public void FromJSONArray() {
        PiecewiseLinearFunction f =
            PiecewiseLinearFunction.FromJSONArray(new JSONObject("[{\"x\": 0, \"y\": 0}, {\"x\": 10, \"y\": 20}]"));

        // x = 5 lies halfway between (0, 0) and (10, 20), giving 10; 15 and -5 are expected to
        // hold the end values 20 and 0.
        Assert.Equal(10f, f.Evaluate(5));
        Assert.Equal(20f, f.Evaluate(15));
        Assert.Equal(0f, f.Evaluate(-5));
        Assert.Throws<SystemException>(() => PiecewiseLinearFunction.FromJSONArray(new JSONObject("[]")));
        Assert.Throws<SystemException>(() => PiecewiseLinearFunction.FromJSONArray(new JSONObject("[{\"x\": 1}]")));
    }
}

// The frame pump is static, so every test that needs Initialize or frames sits here and runs in turn.
public class FrameTests {
    [Fact]
    public void StartIsHandledOneFrameAfterInitialize() {
        GameService game = Scene.NewContainer().Resolve<GameService>();
        game.Initialize();
        Assert.False(game.SceneStarted.Value);

        MainThreadDispatcher.Update(0.02f);
        // SceneStarted turns true only at the first frame after Initialize, not during Initialize.
        Assert.True(game.SceneStarted.Value);
    }

    [Fact]
    public void AnOutfitHidesShirtAndPantsTags() {
        GameService game = Scene.NewContainer().Resolve<GameService>();
        game.Initialize();
        game.Player.TutorialStep.Value = 2;
        Assert.Empty(game.EquippedTags.Value);

        // The Shirt key already exists, so this assignment publishes a replace event; the tag
        // lists come from Resources/Items.json.
        game.Player.Avatar.EquippedItems[EquippableItemType.Shirt] = "shirt_tee";
        Assert.Equal(new[] { "casual" }, game.EquippedTags.Value[EquippableItemType.Shirt]);

        game.Player.Avatar.EquippedItems[EquippableItemType.Outfit] = "outfit_suit";
        Assert.Equal(new[] { "formal" }, game.EquippedTags.Value[EquippableItemType.Outfit]);
        // Once an outfit is equipped, the shirt's tags are expected to be empty, though the shirt
        // entry still holds its id.
        Assert.Empty(game.EquippedTags.Value[EquippableItemType.Shirt]);
    }

    [Fact]
    public void AgentsMakeLikesFromTutorialStep20UpToTheStageTarget() {
        DiContainer container = Scene.NewContainer();
        GameService game = container.Resolve<GameService>();
        LevelRunner levelRunner = container.Resolve<LevelRunner>();
        FametubeService fametube = container.Resolve<FametubeService>();
        // Changing a field of the held LevelData publishes nothing, since the runner's value is
        // still the same object.
        levelRunner.CurrentData.Value.LikesToCompleteStage = 100;
        levelRunner.StageActivated.Value = true;
        game.EconomyRunners[2].myState.Active.Value = true;
        game.Initialize();

        game.Player.TutorialStep.Value = 19;
        MainThreadDispatcher.Update(1);
        Assert.Equal("0", game.Player.BufferedLikes.Value.ToString());

        game.Player.TutorialStep.Value = 20;
        MainThreadDispatcher.Update(1);
        // One one-second frame at step 20 adds 9, with only slot 2 active.
        Assert.Equal("9", game.Player.BufferedLikes.Value.ToString());

        fametube.PrestigeOnGoing.Value = true;
        MainThreadDispatcher.Update(1);
        fametube.PrestigeOnGoing.Value = false;
        levelRunner.StageActivated.Value = false;
        MainThreadDispatcher.Update(1);
        // Neither the frame during prestige nor the frame with the stage inactive adds likes.
        Assert.Equal("9", game.Player.BufferedLikes.Value.ToString());

        levelRunner.StageActivated.Value = true;
        MainThreadDispatcher.Update(100);
        // At 9 per second, a 100-second frame would add 900; the total is expected to stop at the
        // stage's 100.
        Assert.Equal("100", game.Player.BufferedLikes.Value.ToString());
    }
}
