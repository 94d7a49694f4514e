/*
 * Loads every economy table once, at injection. Agent economies, slots and agents come from static
 * AgentEconomyParser calls. Milestone, tap-milestone and coin-upgrade tables come from the
 * injected parser instances, so those parsers must be bound before Init runs.
 */
using System.Collections.Generic;
using Zenject;
using UnityModule;
using UnityEngine;
using Big;

public class Economies {
    [Inject]
    UpgradeParser upgradeParser;
    [Inject]
    MilestoneParser milestoneParser;

	public Dictionary<int, CycledMilestone> Milestones;
    public CycledMilestone TapMilestones;

    public List<AgentEconomy> AgentEconomies;
	public List<AgentSlot> AgentSlots;
	public List<Agent> Agents;

	public const int SlotAmount = 8;

    public CycledUpgrade CoinUpgrades;

	[Inject]
	void Init() {

		AgentEconomies = AgentEconomyParser.parseEconomies();
		AgentSlots = AgentEconomyParser.parseAgentSlots();
		Agents = AgentEconomyParser.parseAgents();

		Milestones = milestoneParser.parseMilestones();
        TapMilestones = milestoneParser.parseTapMilestones();

        CoinUpgrades = upgradeParser.parseCoinUpgrades();
	}
}
