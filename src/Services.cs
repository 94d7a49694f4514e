/*
 * Services holding shared reactive state, plus two that act on GameService. The container gives
 * each class one instance, sets its [Inject] fields, then calls its [Inject] methods, so
 * AvatarAssetManager.Init runs once per container. RewardService turns an addToLikes reward into
 * buffered likes, and ApplicationStateService sets SceneStarted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

public class ApplicationStateService {
    [Inject]
    GameService gameService;

    public void HandleStart() {
        gameService.SceneStarted.Value = true;
    }
}

/// <summary>
/// The item catalogue, parsed once at injection from Resources/Items.json.
/// </summary>
public class AvatarAssetManager {
    Dictionary<string, EquippableItemData> items;

    [Inject]
    void Init() {
        // Keys are item ids: a repeated id makes ToDictionary throw, and a type string that names
        // no EquippableItemType makes Enum.Parse throw.
        items = new JSONObject(Resources.Load<TextAsset>("Items").text).list
            .ToDictionary(i => i.GetField("id").str, i => new EquippableItemData {
                type = Enum.Parse<EquippableItemType>(i.GetField("type").str),
                tags = i.GetField("tags").list.Select(t => t.str).ToList()
            });
    }

    public Dictionary<string, EquippableItemData> GetPlayerEquippableItems(Avatar avatar) {
        return items;
    }
}

public class LevelRunner {
    /// <summary>
    /// Changing fields of the held LevelData publishes nothing; only assigning Value does.
    /// </summary>
    public ReactiveProperty<LevelData> CurrentData = new ReactiveProperty<LevelData>(new LevelData());
    public ReactiveProperty<bool> StageActivated = new ReactiveProperty<bool>(false);
}

public class TimeService {
    /// <summary>
    /// UTC ticks, 100 ns each, on the same clock as PlayerData.LastSaved.
    /// </summary>
    public long NowTicks() {
        return DateTime.UtcNow.Ticks;
    }
}

public class FametubeService {
    public ReactiveProperty<bool> PrestigeOnGoing = new ReactiveProperty<bool>(false);
}

public class RewardService {
    [Inject]
    GameService gameService;

    public void GiveReward(Reward reward, IncomeType income) {
        if(reward.Type == RewardType.addToLikes) {
            gameService.AddFundsBufferedLikes(reward.Amount, income.ToString());
        }
    }
}

public class TappingService {
    public ReactiveProperty<float> TappingIntensity = new ReactiveProperty<float>(0);
}

public class SkillRunner {
    public ReactiveProperty<float> SkillLPSMultiplier = new ReactiveProperty<float>(1);
}

public class CoStarRunner {
    public ReactiveProperty<float> LastSecsAwayWithCoStar = new ReactiveProperty<float>(0);
}
