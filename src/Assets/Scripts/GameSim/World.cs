/*
 * World owns the three slab allocators, the shared WorldData and the goal lookups, and its handles
 * point into those allocators. WorldData bundles the tick, research unlocks, goal progress and
 * inventory, and its maps return default values for keys never set.
 */
using System.Collections.Generic;

public unsafe class World
{
    public readonly SlabAllocator<Prop> props = new SlabAllocator<Prop>();
    public readonly SlabAllocator<Node> nodes = new SlabAllocator<Node>();
    public readonly SlabAllocator<ConnectionPoint> connectionPoints = new SlabAllocator<ConnectionPoint>();
    public readonly WorldData data = new WorldData();

    public readonly List<PropHandle> goals = new List<PropHandle>();
    /// <summary>
    /// Keys compare by pointer address, through Handle's Equals and GetHashCode.
    /// </summary>
    public readonly Dictionary<PropHandle, PropHandle> goalSinkToGoalMap = new Dictionary<PropHandle, PropHandle>();

    public T *get<T>(Handle<T> handle) where T : unmanaged
    {
        // Does no check; a Null handle gives a null pointer.
        return handle.p;
    }

    // Null for PropHandle.Null and for a slot that is not allocated.
    public Prop *tryGet(PropHandle handle)
    {
        return handle.p != null && handle.p->slabHeader.allocated ? handle.p : null;
    }
}

public class WorldData
{
    public ulong currentTick;
    public ResearchData researchData = new ResearchData();
    public GoalData goalData = new GoalData();
    public Inventory inventory = new Inventory();
    public bool dirty;
}

public class GoalData
{
    /// <summary>
    /// 30 * 24 * 60 * 60 = 2,592,000.
    /// </summary>
    public double lifeSupportPointsRemaining = 30d * 24d * 60d * 60d; // A month
    public long researchPointsProduced;
    public int substratesClaimed;
    public bool debugTechCheat;
    public bool hasEverUnlockedPipes;
}

public class Inventory
{
    private readonly Dictionary<InventoryItemPrototypeId, int> counts = new Dictionary<InventoryItemPrototypeId, int>();

    public int getCount(InventoryItemPrototypeId item)
    {
        return counts.GetValueOrDefault(item);
    }

    public void adjustCount(InventoryItemPrototypeId item, int amount)
    {
        // A missing item counts as 0, so adjusting Scrap by 3 from nothing stores 3; amount may be
        // negative.
        counts[item] = getCount(item) + amount;
    }
}

public class ResearchData
{
    private readonly Dictionary<ResearchId, bool> unlocked = new Dictionary<ResearchId, bool>();

    public bool getUnlocked(ResearchId id)
    {
        // Research that was never set reads as locked.
        return unlocked.GetValueOrDefault(id);
    }

    public void setUnlocked(ResearchId id, bool value)
    {
        unlocked[id] = value;
    }
}
