/*
 * Builds economy data from sections of Resources/Economy.json. Section parses the file on first
 * use and caches it in a static field, so every later call, even from a new container, reuses that
 * parse. A missing section throws SystemException naming it. Slot reads an entry's slot, throwing
 * when it is absent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the sections of Resources/Economy.json.
/// </summary>
public static class AgentEconomyParser {
    public static List<AgentEconomy> parseEconomies() {
        return Section("agentEconomies").list.Select(e => new AgentEconomy {
            slot = Slot(e),
            lps = e.asFloat("lps", e.toError<float>("An agent economy has no lps"))
        }).ToList();
    }

    public static List<AgentSlot> parseAgentSlots() {
        return Section("agentSlots").list.Select(e => new AgentSlot { slot = Slot(e) }).ToList();
    }

    public static List<Agent> parseAgents() {
        return Section("agents").list.Select(_ => new Agent()).ToList();
    }

    internal static int Slot(JSONObject entry) {
        // JSON numbers arrive as float and the cast truncates, so 3.9 gives slot 3.
        return (int) entry.asFloat("slot", entry.toError<float>("An economy entry has no slot"));
    }

    static JSONObject economy;

    internal static JSONObject Section(string name) {
        if(economy == null) {
            economy = new JSONObject(Resources.Load<TextAsset>("Economy").text);
        }
        return economy.GetField(name) ?? economy.toError<JSONObject>("The economy has no " + name)();
    }
}

public class MilestoneParser {
    public Dictionary<int, CycledMilestone> parseMilestones() {
        // ToDictionary throws on a repeated slot, so milestone slots must be distinct.
        return AgentEconomyParser.Section("milestones").list.ToDictionary(AgentEconomyParser.Slot, _ => new CycledMilestone());
    }

    public CycledMilestone parseTapMilestones() {
        // Only checks that the section exists; its content is not read.
        AgentEconomyParser.Section("tapMilestones");
        return new CycledMilestone();
    }
}

public class UpgradeParser {
    public CycledUpgrade parseCoinUpgrades() {
        AgentEconomyParser.Section("coinUpgrades");
        return new CycledUpgrade();
    }
}
