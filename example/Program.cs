/*
 * Builds a World through SystemHolder, places four props by writing their prototype and position
 * straight into slab memory, and steps the simulation. It then pulls each rack part and prints the
 * tick, every inventory count, the research output and the remaining life support.
 */
using System;
using UnityEngine;

// Does Unity's part: creates the start, places props as a scene would, and runs one minute of fixed steps.
unsafe
{
    SystemHolder holder = new SystemHolder();
    holder.Awake();
    World world = holder.world;

    Prop *place(PropPrototypeId id, Vector3 position)
    {
        // The pointer from world.get stays usable after later allocations because slab blocks
        // never move.
        Prop *prop = world.get(world.props.allocate());
        prop->prototypeId = id;
        prop->position = position;
        return prop;
    }

    PropLogic.setupProp(world, place(PropPrototypeId.LifeSupport, new Vector3(0, 0, 0)));
    PropLogic.setupProp(world, place(PropPrototypeId.SubstrateMaker, new Vector3(20, 0, 0)));
    PropLogic.setupProp(world, place(PropPrototypeId.EndGoalSink, new Vector3(18, 0, 0)));
    Prop *rack = place(PropPrototypeId.ToolRack, new Vector3(5, 0, 5));
    rack->data.refreshable.maxAmount = 3;
    rack->data.refreshable.amountPerPull = 1;
    rack->data.refreshable.givenItem = InventoryItemPrototypeId.Scrap;
    PropLogic.setupProp(world, rack);

    // There are 3600 calls; each runs PropLogic.update and then advances currentTick by one.
    for (int i = 0; i < 60 * 60; i++)
    {
        holder.FixedUpdate();
    }

    // Tries part indices 0, 1 and 2, one for each unit of maxAmount (3).
    for (int i = 0; i < rack->data.refreshable.maxAmount; i++)
    {
        PropLogic.tryCollectPart(world, rack, i);
    }

    Console.WriteLine($"tick: {world.data.currentTick}");
    foreach (InventoryItemPrototypeId item in Enum.GetValues<InventoryItemPrototypeId>())
    {
        Console.WriteLine($"inventory {item}: {world.data.inventory.getCount(item)}");
    }
    Console.WriteLine($"research points produced: {world.data.goalData.researchPointsProduced}");
    Console.WriteLine($"life support seconds remaining: {PropLogic.calculateLifeSupportSecondsRemaining(world):F0}");
}
