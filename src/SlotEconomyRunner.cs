using System.Linq;
using UniRx;
using Zenject;
using Big;

public class SlotState {
    public ReactiveProperty<bool> Active = new ReactiveProperty<bool>(false);
    public ReactiveProperty<int> UnlockedTimes = new ReactiveProperty<int>(0);
}

/// <summary>
/// Earnings of one agent slot: its likes per second times the skill multiplier while the slot is active, else 0.
/// </summary>
public class SlotEconomyRunner : IInitializable {
    [Inject]
    Economies economies;

    [Inject]
    SkillRunner skillRunner;

    readonly int slot;
    public SlotState myState = new SlotState();
    public ReactiveProperty<BigDouble> EarningsPerSecond;

    public SlotEconomyRunner(int slot) {
        this.slot = slot;
    }

    public void Initialize() {
        BigDouble lps = economies.AgentEconomies.First(e => e.slot == slot).lps;
        EarningsPerSecond = myState.Active
                                   .CombineLatest(skillRunner.SkillLPSMultiplier,
                                       (active, multiplier) => active ? lps * multiplier : 0)
                                   .ToReactiveProperty();
    }
}
