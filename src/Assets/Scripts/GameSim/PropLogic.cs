/*
 * Runs the per-tick simulation and the player actions for placed props. setupProp builds a prop's
 * nodes from its prototype and seeds its type-specific data. update runs once per tick: it
 * rebuilds research unlocks and goal assignments from scratch, then advances refreshable
 * containers, the Fabricator, Consolidators and research nodes. Every 60th tick it also drains
 * life support and adds research points. The player actions (collecting parts, toggling upgrades,
 * buying, crafting, disintegrating) edit the same prop data and world.data.inventory. Goal juice
 * comes from satisfied sinks assigned to their nearest goal; it drives both life-support decay and
 * research output, and research points are compared against the substrateCosts table.
 */
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;

public static class PropLogic
{
    /// <summary>
    /// Creates one node per prototype node entry and records this prop as its owner with the entry
    /// index, so getNode(i) lines up with prototype.nodes[i]. It then seeds per-type fields. Across
    /// this code ulong.MaxValue means "nothing scheduled"; update replaces it with a real tick once
    /// the conditions hold.
    /// </summary>
    public unsafe static void setupProp(World world, Prop *prop)
    {
        PropPrototype prototype = PropPrototypes.instance[prop->prototypeId];
        for (int i = 0; i < prototype.nodes.Count; i++)
        {
            NodeHandle newNode = NodeLogic.addNode(world, prototype.nodes[i].connections);
            world.get(newNode)->owner = prop->getHandleToSelf();
            world.get(newNode)->indexInOwner = i;
            prop->addNode(newNode);
        }

        switch(prop->prototypeId)
        {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                {
                    // Refreshables start unscheduled, and update schedules the first refill once
                    // an empty slot exists.
                    prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                }
                break;
            case PropPrototypeId.PlaceableLamp:
                {
                    prop->data.junk.givenItem = InventoryItemPrototypeId.LightUnit;
                }
                break;
            case PropPrototypeId.Consolidator:
                {
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    // Capacity follows upgrade slot 0: 300 if it is already upgraded, otherwise
                    // 100, the same values trySetUpgradeSlot applies when the slot changes.
                    prop->data.itemMaker.maxStored = prop->getUpgraded(0) ? 300 : 100;
                }
                break;
            case PropPrototypeId.Fabricator:
                {
                    prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                    // Picks the default recipe, which also sets slotCount and the required fluid
                    // on node 0's first connection point. If the recipe field already equals
                    // HackSpike, trySetSlotCrafterRecipe returns early and changes nothing.
                    trySetSlotCrafterRecipe(world, prop, InventoryItemPrototypeId.HackSpike);
                }
                break;
        }
    }

    public unsafe static void update(World world)
    {
        // Research unlocks are rebuilt from zero every tick. Base is always unlocked and each
        // ResearchNode below re-adds its own id, so removing or starving a node relocks its
        // research on the next tick.
        world.data.researchData = new ResearchData();
        world.data.researchData.setUnlocked(ResearchId.Base, true);
        // Goals and the sink-to-goal map are recomputed before any prop runs, so juice queries
        // this tick see current positions.
        recalculateGoalAssignments(world);

        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop *prop = world.props.slabs.get(i);

            if (prop->slabHeader.allocated)
            {
                switch (prop->prototypeId)
                {
                    case PropPrototypeId.ToolRack:
                    case PropPrototypeId.OverheadLocker:
                    case PropPrototypeId.OxyRack:
                    case PropPrototypeId.LootablePanel:
                    case PropPrototypeId.CanisterRack:
                        {
                            // Upgrade slot 0 pauses refilling. It is cleared automatically once
                            // currentTick passes lastOpened by more than 3600 ticks.
                            if (prop->getUpgraded(0) && world.data.currentTick > prop->data.refreshable.lastOpened + (60 * 60))
                            {
                                prop->setUpgraded(0, false);
                                prop->data.refreshable.lastOpened = ulong.MaxValue;
                            }

                            // A collected flag of true marks a filled slot that tryCollectPart can
                            // empty, so anyRemaining means at least one empty slot is waiting to
                            // be refilled.
                            bool anyRemaining = false;
                            for (int j = 0; j < prop->data.refreshable.maxAmount; j++)
                            {
                                if (!prop->data.refreshable.getCollected(j))
                                {
                                    anyRemaining = true;
                                    break;
                                }
                            }

                            // A refill is scheduled only when the container is not paused and has
                            // an empty slot. An existing schedule is kept rather than pushed back.
                            // The delay is 1800 ticks per unit of amountPerPull; for example,
                            // amountPerPull 3 gives 5400 ticks.
                            if (!prop->getUpgraded(0) && anyRemaining)
                            {
                                if (prop->data.refreshable.nextRefreshTick == ulong.MaxValue)
                                {
                                    prop->data.refreshable.nextRefreshTick = world.data.currentTick + ((ulong)(60 * 30) * (ulong)prop->data.refreshable.amountPerPull);
                                }
                            }
                            else
                            {
                                prop->data.refreshable.nextRefreshTick = ulong.MaxValue;
                            }

                            // continue moves on to the next prop, skipping only the refill below.
                            if (!(world.data.currentTick >= prop->data.refreshable.nextRefreshTick && anyRemaining))
                            {
                                continue;
                            }

                            // Fills only the first empty slot per due time and then schedules the
                            // next refill, so slots refill one at a time.
                            for (int j = 0; j < prop->data.refreshable.maxAmount; j++)
                            {
                                if (!prop->data.refreshable.getCollected(j))
                                {
                                    prop->data.refreshable.setCollected(j, true);
                                    break;
                                }
                            }

                            prop->data.refreshable.nextRefreshTick = world.data.currentTick + ((ulong)(60 * 30) * (ulong)prop->data.refreshable.amountPerPull);
                        }
                        break;
                    case PropPrototypeId.Fabricator:
                        {
                            // Counts slots that are loaded with input and have not yet produced
                            // output.
                            int inputSlotCount = 0;
                            for (int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                            {
                                if (prop->data.slotCrafter.getInput(j) && !prop->data.slotCrafter.getOutput(j))
                                {
                                    inputSlotCount++;
                                }
                            }

                            // The three branches are exclusive. A timer of the recipe's craftTime
                            // starts when node 0 is satisfied and a slot is loaded. The timer is
                            // cancelled when either condition is lost. Otherwise the craft
                            // completes on the tick that exactly equals nextMakeTick.
                            if (prop->data.slotCrafter.nextMakeTick == ulong.MaxValue && world.get(prop->getNode(0))->satisfied && inputSlotCount > 0)
                            {
                                prop->data.slotCrafter.nextMakeTick = world.data.currentTick + (ulong)Constants.fabricatorRecipes[prop->data.slotCrafter.recipe].craftTime;
                            }
                            else if (prop->data.slotCrafter.nextMakeTick < ulong.MaxValue && (!world.get(prop->getNode(0))->satisfied || inputSlotCount <= 0))
                            {
                                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                            }
                            else if (prop->data.slotCrafter.nextMakeTick == world.data.currentTick)
                            {
                                // Each completion converts only the first slot holding input into
                                // output. The timer is then cleared, and the next update restarts
                                // it if more loaded slots remain.
                                for (int j = 0; j < prop->data.slotCrafter.slotCount; j++)
                                {
                                    if (prop->data.slotCrafter.getInput(j))
                                    {
                                        prop->data.slotCrafter.setInput(j, false);
                                        prop->data.slotCrafter.setOutput(j, true);
                                        prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                                        break;
                                    }
                                }

                                prop->data.slotCrafter.nextMakeTick = ulong.MaxValue;
                            }
                        }
                        break;
                    case PropPrototypeId.Consolidator:
                        {
                            // The production rate scales with how many of the Consolidator's nodes
                            // are satisfied.
                            int count = 0;
                            for (int j = 0; j < prop->nodeCount; j++)
                            {
                                if (world.get(prop->getNode(j))->satisfied)
                                {
                                    count++;
                                }
                            }

                            // When the satisfied count changes, the wait restarts from the current
                            // tick. An unscheduled maker (after setup, collection or an upgrade
                            // change) also gets a fresh schedule here.
                            if (prop->data.itemMaker.connectionCount != count || prop->data.itemMaker.nextMakeTick == ulong.MaxValue)
                            {
                                recalculateNextMakeTick();
                                prop->data.itemMaker.connectionCount = count;
                            }

                            if (world.data.currentTick >= prop->data.itemMaker.nextMakeTick)
                            {
                                // Adds one item per due time, clamped to maxStored; the timer
                                // keeps running while storage is full.
                                prop->data.itemMaker.storedCount += 1;
                                prop->data.itemMaker.storedCount = Math.Min(prop->data.itemMaker.storedCount, prop->data.itemMaker.maxStored);
                                recalculateNextMakeTick();
                            }

                            void recalculateNextMakeTick()
                            {
                                if (count == 0)
                                {
                                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                                    return;
                                }

                                // Integer division happens before the float factor. Count 3 gives
                                // 1800/3 = 600, times 0.8 = 480 ticks, or 384 with upgrade slot 0.
                                // Count 7 gives 257 * 0.8 = 205 after truncation. Zero satisfied
                                // nodes means no production at all.
                                int ticksUntilNextMake = (int)(((60 * 30) / count) * 0.8f);
                                if (prop->getUpgraded(0))
                                {
                                    ticksUntilNextMake = (int)(ticksUntilNextMake * 0.8f);
                                }
                                prop->data.itemMaker.nextMakeTick = (ulong)ticksUntilNextMake + world.data.currentTick;
                            }
                        }
                        break;
                    case PropPrototypeId.ResearchNode:
                        {
                            // Unlocking needs upgrade slot 0, and every input point on node 0 with
                            // a nonzero staticItemType must be satisfied; inputs with type 0 are
                            // ignored.
                            bool unlocked = prop->getUpgraded(0);

                            Node *node = world.get(prop->getNode(0));
                            for (int j = 0; j < node->connectionPointCount; j++)
                            {
                                ConnectionPoint *connectionPoint = world.get(node->getConnectionPoint(j));
                                if (connectionPoint->connectionType == ConnectionPointType.Input && connectionPoint->staticItemType != 0)
                                {
                                    if (!connectionPoint->satisfied)
                                    {
                                        unlocked = false;
                                        break;
                                    }
                                }
                            }

                            // debugTechCheat unlocks the node's research regardless of its state.
                            // hasEverUnlockedPipes is set only here, is never cleared, and needs a
                            // real unlock rather than the cheat.
                            world.data.researchData.setUnlocked(prop->data.researchNode.researchId, unlocked || world.data.goalData.debugTechCheat);
                            if (unlocked && prop->data.researchNode.researchId == ResearchId.Pipes)
                            {
                                world.data.goalData.hasEverUnlockedPipes = true;
                            }
                        }
                        break;
                }
            }
        }

        // A per-second amount is applied on every 60th tick, so these totals treat 60 ticks as one
        // second.
        if (world.data.currentTick % 60 == 0)
        {
            double lifeSupportDecayPerSecond = calculateLifeSupportDecayPerSecond(world);
            world.data.goalData.lifeSupportPointsRemaining -= lifeSupportDecayPerSecond;
        }

        // Research points accrue only while every substrate earned so far has been claimed. For
        // example, with points past the second cost and only one substrate claimed, production
        // stops until the player claims the next.
        if (world.data.currentTick % 60 == 0 && world.data.goalData.substratesClaimed >= getTotalSubstratesAtCurrentResearchLevel(world))
        {
            world.data.goalData.researchPointsProduced += calculateResearchPointsProducedPerSecond(world);
        }
    }

    /// <summary>
    /// Divides the remaining points by the current per-second decay. With no life support the decay
    /// is 1e18, giving almost zero seconds.
    /// </summary>
    public static double calculateLifeSupportSecondsRemaining(World world)
    {
        return world.data.goalData.lifeSupportPointsRemaining / calculateLifeSupportDecayPerSecond(world);
    }

    /// <summary>
    /// Uses the first LifeSupport found among goals. Its juice, capped at 2,000,000, becomes a
    /// value from 0 to 1 that blends the decay period between a month and 400 years. The result is
    /// the points drained per second relative to the fastest rate.
    /// </summary>
    public unsafe static double calculateLifeSupportDecayPerSecond(World world)
    {
        Prop *lifeSupport = null;
        for (int i = 0; i < world.goals.Count; i++)
        {
            Prop *prop = world.tryGet(world.goals[i]);
            if (prop != null && prop->prototypeId == PropPrototypeId.LifeSupport)
            {
                lifeSupport = prop;
                break;
            }
        }

        if (lifeSupport == null)
        {
            // This huge decay drains all remaining points at the next 60-tick step.
            return 1e18;
        }

        double value = Math.Min(calculateGoalJuicePerSecond(world, lifeSupport->getHandleToSelf()), 2000000) / 2000000d;

        const double maxDecayRate = 30d * 24d * 60d * 60d; // A month
        const double minDecayRate = 400d * 24d * 365d * 60d * 60d; // 400 years

        // A value of 0 returns 1.0 per second. A value of 1 returns 2,592,000 / 12,614,400,000,
        // about 0.000205. Juice of 1,000,000 (value 0.5) gives a blended period of about
        // 6,308,496,000 and about 0.00041 per second.
        double currentDecayRate = (maxDecayRate * (1-value)) + (minDecayRate * value);
        return maxDecayRate / currentDecayRate;
    }

    /// <summary>
    /// Goal centers are every allocated SubstrateMaker and LifeSupport. Each EndGoalSink maps to
    /// the center with the smallest squared distance; on ties, the goal found earlier in slab order
    /// wins.
    /// </summary>
    public unsafe static void recalculateGoalAssignments(World world)
    {
        world.goals.Clear();
        world.goalSinkToGoalMap.Clear();

        // Find goal centers
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop *prop = world.props.slabs.get(i);

            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.SubstrateMaker || prop->prototypeId == PropPrototypeId.LifeSupport)
                {
                    world.goals.Add(prop->getHandleToSelf());
                }
            }
        }

        // Assign sinks to goals based on closest distance
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop *prop = world.props.slabs.get(i);

            if (prop->slabHeader.allocated)
            {
                if (prop->prototypeId == PropPrototypeId.EndGoalSink)
                {
                    // Squared distance keeps the same ordering as true distance without taking a
                    // square root.
                    double sqrMagnitude = double.MaxValue;
                    PropHandle goalMatch = PropHandle.Null;
                    foreach (PropHandle goal in world.goals)
                    {
                        Vector3 toSink = world.get(goal)->position - prop->position;
                        double sqrMag = toSink.sqrMagnitude;
                        if (sqrMag < sqrMagnitude)
                        {
                            sqrMagnitude = sqrMag;
                            goalMatch = goal;
                        }
                    }

                    if (goalMatch != null)
                    {
                        world.goalSinkToGoalMap[prop->getHandleToSelf()] = goalMatch;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Research output is the juice of the first SubstrateMaker among goals; if there is none,
    /// PropHandle.Null is passed instead.
    /// </summary>
    public unsafe static long calculateResearchPointsProducedPerSecond(World world)
    {
        PropHandle primaryConsumer = PropHandle.Null;

        for (int i = 0; i < world.goals.Count; i++)
        {
            Prop *prop = world.tryGet(world.goals[i]);
            if (prop != null && prop->prototypeId == PropPrototypeId.SubstrateMaker)
            {
                primaryConsumer = world.goals[i];
                break;
            }
        }

        return calculateGoalJuicePerSecond(world, primaryConsumer);
    }

    /// <summary>
    /// Sums over every sink assigned to goalConsumer. Each satisfied node adds the
    /// goalSinkNodeValues entry for its first connection point's static item type, doubled by
    /// upgrade slot 0 and doubled again by slot 1. For example, a base value of 10 with both
    /// upgrades adds 40. Starting at 1 keeps callers that divide by this result away from zero.
    /// </summary>
    public unsafe static long calculateGoalJuicePerSecond(World world, PropHandle goalConsumer)
    {
        long value = 1; // Minimum value of 1 always

        foreach (KeyValuePair<PropHandle, PropHandle> keyValuePair in world.goalSinkToGoalMap)
        {
            Prop *goalSink = world.get(keyValuePair.Key);

            if (world.goalSinkToGoalMap[goalSink->getHandleToSelf()] != goalConsumer)
            {
                continue;
            }

            for (int i = 0; i < goalSink->nodeCount; i++)
            {
                Node *node = world.get(goalSink->getNode(i));
                if (node->satisfied)
                {
                    int goalNodeValue = Constants.goalSinkNodeValues[world.get(node->getConnectionPoint(0))->staticItemType];
                    if (goalSink->getUpgraded(0))
                    {
                        goalNodeValue *= 2;
                    }
                    if (goalSink->getUpgraded(1))
                    {
                        goalNodeValue *= 2;
                    }
                    value += goalNodeValue;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// A point counts as consuming only when it is satisfied. Points on a ResearchNode always
    /// consume. Otherwise the node consumes if any of its input points has consuming set, or if it
    /// has no input points at all.
    /// </summary>
    public unsafe static bool inputPointConsuming(World world, ConnectionPoint *point)
    {
        if (!point->satisfied)
        {
            return false;
        }

        Node *node = world.get(point->owner);
        Prop *prop = world.tryGet(node->owner);

        if (prop != null && prop->prototypeId == PropPrototypeId.ResearchNode)
        {
            return true;
        }

        // Check if we have explicitly set consuming to true on any input points
        bool anyConsume = false;
        bool anyInputPoints = false;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPointHandle connectionHandle = node->getConnectionPoint(i);
            ConnectionPoint *connection = world.get(connectionHandle);

            if (connection->connectionType == ConnectionPointType.Input)
            {
                anyInputPoints = true;
                if (connection->consuming)
                {
                    anyConsume = true;
                }
            }
        }

        return anyConsume || !anyInputPoints;
    }

    /// <summary>
    /// Some prop types decide their outputs directly. BioVat and NanitePress Spark outputs need a
    /// satisfied Spark input on the same node. SourceSpark and SourceMultiOperations outputs follow
    /// the upgrade slot matching the point's index. SourceMulti's first output is free, and output
    /// n needs slot n-1. ResearchNode outputs follow this tick's unlock state.
    /// </summary>
    public unsafe static bool outputPointSatisfied(World world, ConnectionPoint *point)
    {
        Node *node = world.get(point->owner);
        Prop* prop = world.tryGet(node->owner);

        // Special outputs
        PropPrototypeId protoId = prop == null ? PropPrototypeId.None : prop->prototypeId;
        switch (protoId)
        {
            case PropPrototypeId.BioVat:
            case PropPrototypeId.NanitePress:
                {
                    if (point->staticItemType == FluidPrototypeId.Spark)
                    {
                        return hasConnectedSparkInput(world, node);
                    }
                }
                break;
            case PropPrototypeId.SourceSpark:
            case PropPrototypeId.SourceMultiOperations:
                return prop->getUpgraded(point->indexInOwner);
            case PropPrototypeId.SourceMulti:
                return point->indexInOwner == 0 || prop->getUpgraded(point->indexInOwner - 1);
            case PropPrototypeId.ResearchNode:
                return world.data.researchData.getUnlocked(prop->data.researchNode.researchId);
        }

        // Check that all input points on this node are full, if so, this is satisfied.
        bool allSatisfied = true;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPointHandle connectionHandle = node->getConnectionPoint(i);
            ConnectionPoint *connection = world.get(connectionHandle);

            if (connection->connectionType == ConnectionPointType.Input && !connection->satisfied)
            {
                allSatisfied = false;
                break;
            }
        }
          
        return allSatisfied;
    }

    /// <summary>
    /// Returns true as soon as one satisfied Input point carries Spark.
    /// </summary>
    private static unsafe bool hasConnectedSparkInput(World world, Node *node)
    {
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint *checkingPoint = world.get(node->getConnectionPoint(i));
            if (checkingPoint->satisfied && checkingPoint->connectionType == ConnectionPointType.Input && checkingPoint->staticItemType == FluidPrototypeId.Spark)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Inventory and research here are read from SystemHolder.instance.world, not from the world
    /// argument.
    /// </summary>
    public unsafe static void tryCollectPart(World world, Prop *prop, int index)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                {
                    // For refreshable containers, emptying a filled slot adds amountPerPull of
                    // givenItem; an empty slot does nothing.
                    if (prop->data.refreshable.getCollected(index))
                    {
                        prop->data.refreshable.setCollected(index, false);
                        SystemHolder.instance.world.data.inventory.adjustCount(prop->data.refreshable.givenItem, prop->data.refreshable.amountPerPull);
                    }
                    return;
                }
        }

        // For other types, part data is looked up by prototype and index. The part is marked
        // collected only when its research is unlocked and, if neededItem is nonzero, at least one
        // is held. The needed item is spent and the reward added only when obtainedItem is
        // nonzero.
        CollectablePartData partData = Constants.multiPartCollectableMap[prop->prototypeId][index];
        bool researched = SystemHolder.instance.world.data.researchData.getUnlocked(partData.requiredResearchId);
        bool hasItem = partData.neededItem == 0 || SystemHolder.instance.world.data.inventory.getCount(partData.neededItem) > 0;

        if (researched && hasItem)
        {
            prop->data.multiPart.setCollected(index, true);

            if (partData.obtainedItem != 0)
            {
                SystemHolder.instance.world.data.inventory.adjustCount(partData.obtainedItem, partData.obtainedAmount);
                SystemHolder.instance.world.data.inventory.adjustCount(partData.neededItem, -1);
            }
        }
    }

    /// <summary>
    /// Spends one upgrade item when the slot turns on and refunds it when the slot turns off; an
    /// item type of 0 costs nothing. SourceSpark and SourceMultiOperations use Socket for every
    /// slot, and other types use the prototype's upgradeSlots entry at index. Requesting the slot's
    /// current state does nothing.
    /// </summary>
    public unsafe static void trySetUpgradeSlot(World world, Prop *prop, int index, bool upgraded)
    {
        InventoryItemPrototypeId upgradeType;
        if (prop->prototypeId == PropPrototypeId.SourceSpark || prop->prototypeId == PropPrototypeId.SourceMultiOperations)
        {
            upgradeType = InventoryItemPrototypeId.Socket;
        }
        else
        {
            upgradeType = PropPrototypes.instance[prop->prototypeId].upgradeSlots[index].itemType;
        }

        if (upgraded && !prop->getUpgraded(index))
        {
            // Upgrading does nothing when the required item is missing.
            if (world.data.inventory.getCount(upgradeType) > 0 || upgradeType == 0)
            {
                prop->setUpgraded(index, true);
                if (upgradeType != 0)
                {
                    world.data.inventory.adjustCount(upgradeType, -1);
                }

                world.data.dirty = true;

                switch (prop->prototypeId)
                {
                    case PropPrototypeId.OverheadLocker:
                    case PropPrototypeId.LootablePanel:
                        {
                            // For these two types lastOpened is set 3600 ticks ahead; update
                            // clears the upgrade once currentTick exceeds lastOpened + 3600.
                            prop->data.refreshable.lastOpened = world.data.currentTick + (60 * 60);
                        }
                        break;
                    case PropPrototypeId.Consolidator:
                        {
                            // Raising capacity and clearing nextMakeTick makes update reschedule
                            // production from the current tick.
                            prop->data.itemMaker.maxStored = 300;
                            prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                        }
                        break;
                }
            }
        }
        else if (!upgraded && prop->getUpgraded(index))
        {
            prop->setUpgraded(index, false);
            if (upgradeType != 0)
            {
                world.data.inventory.adjustCount(upgradeType, 1);
            }

            world.data.dirty = true;

            switch (prop->prototypeId)
            {
                case PropPrototypeId.OverheadLocker:
                case PropPrototypeId.LootablePanel:
                    {
                        prop->data.refreshable.lastOpened = ulong.MaxValue;
                    }
                    break;
                case PropPrototypeId.Consolidator:
                    {
                        // Stored items are paid out before capacity drops to 100, so storage never
                        // sits above the new cap.
                        tryCollectItems(world, prop);

                        prop->data.itemMaker.maxStored = 100;
                        prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Exchanges recipe.cost Obtainium for one item. A missing prototype or too little Obtainium
    /// leaves the inventory unchanged.
    /// </summary>
    public unsafe static void tryBuyItem(World world, InventoryItemPrototypeId itemId)
    {
        InventoryItemPrototype itemProto = InventoryItemPrototypes.instance[itemId];

        if (itemProto == null)
        {
            return;
        }

        if(world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) >= itemProto.recipe.cost)
        {
            world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, itemProto.recipe.cost * -1);
            world.data.inventory.adjustCount(itemId, 1);
        }
    }

    /// <summary>
    /// Only the Fabricator has a recipe table; other types return. Loading a slot withdraws
    /// inputAmount of inputId, but only if the player can afford it, and unloading refunds the same
    /// amount. Requesting the current state is a no-op, so inputs are never charged or refunded
    /// twice.
    /// </summary>
    public unsafe static void trySetSlotCrafterInput(World world, Prop *prop, int slotIndex, bool value)
    {
        SlotCrafterRecipe recipeData = null;

        switch (prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipeData = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
                break;
        }

        if (recipeData == null)
        {
            return;
        }

        if (value)
        {
            if (prop->data.slotCrafter.getInput(slotIndex))
            {
                return;
            }

            if (world.data.inventory.getCount(recipeData.inputId) >= recipeData.inputAmount)
            {
                world.data.inventory.adjustCount(recipeData.inputId, recipeData.inputAmount * -1);
                prop->data.slotCrafter.setInput(slotIndex, true);
            }
            return;
        }
        else
        {
            if (!prop->data.slotCrafter.getInput(slotIndex))
            {
                return;
            }

            world.data.inventory.adjustCount(recipeData.inputId, recipeData.inputAmount);
            prop->data.slotCrafter.setInput(slotIndex, false);
        }
    }

    /// <summary>
    /// Pays outputAmount of outputId for a produced slot and clears it; slots without output do
    /// nothing.
    /// </summary>
    public unsafe static void tryCollectSlotCrafterOutput(World world, Prop *prop, int slotIndex)
    {
        SlotCrafterRecipe recipeData = null;

        switch (prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipeData = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];
                break;
        }

        if (recipeData == null)
        {
            return;
        }

        if (!prop->data.slotCrafter.getOutput(slotIndex))
        {
            return;
        }

        world.data.inventory.adjustCount(recipeData.outputId, recipeData.outputAmount);
        prop->data.slotCrafter.setOutput(slotIndex, false);
    }

    /// <summary>
    /// Before switching, each current slot is emptied under the old recipe: outputs are paid out
    /// and inputs refunded. This must happen before recipe is overwritten, because both helpers
    /// read it. Choosing the same recipe, or calling this on a non-Fabricator, changes nothing.
    /// </summary>
    public unsafe static void trySetSlotCrafterRecipe(World world, Prop *prop, InventoryItemPrototypeId recipeKey)
    {
        if (recipeKey == prop->data.slotCrafter.recipe)
        {
            return;
        }

        SlotCrafterRecipe recipeData = null;

        switch (prop->prototypeId)
        {
            case PropPrototypeId.Fabricator:
                recipeData = Constants.fabricatorRecipes[recipeKey];
                break;
        }

        if (recipeData == null)
        {
            return;
        }

        for (int i = 0; i < prop->data.slotCrafter.slotCount; i++)
        {
            tryCollectSlotCrafterOutput(world, prop, i);
            trySetSlotCrafterInput(world, prop, i, false);
        }

        // Node 0's first connection point then requires the new recipe's fluid, and slotCount
        // follows slotsAvailable.
        prop->getNode(0).p->getConnectionPoint(0).p->setStaticItemType(world, recipeData.requiredFluid);

        prop->data.slotCrafter.recipe = recipeKey;
        prop->data.slotCrafter.slotCount = recipeData.slotsAvailable;
    }

    /// <summary>
    /// Pays the whole Consolidator store as Obtainium and clears nextMakeTick, so update starts a
    /// new wait from the collection tick. An empty store returns early.
    /// </summary>
    public unsafe static void tryCollectItems(World world, Prop *prop)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.Consolidator:
                {
                    if (prop->data.itemMaker.storedCount == 0)
                    {
                        return;
                    }

                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, prop->data.itemMaker.storedCount);

                    prop->data.itemMaker.storedCount = 0;
                    prop->data.itemMaker.nextMakeTick = ulong.MaxValue;
                }
                break;
        }
    }

    /// <summary>
    /// Adds amount times the item's stackMod; for example, amount 3 with stackMod 5 adds 15.
    /// </summary>
    public unsafe static void CollectCollectable(World world, Prop *prop)
    {
        InventoryItemPrototypeId item = prop->data.collectable.givenItem;
        InventoryItemPrototype itemProto = InventoryItemPrototypes.instance[item];
        world.data.inventory.adjustCount(item, itemProto.stackMod * prop->data.collectable.amount);
    }

    /// <summary>
    /// Returns true when disintegration succeeded. A JunkObject is free when neededItem is 0 and
    /// otherwise costs one neededItem; either way it gives one givenItem if set. PlaceableLamp and
    /// Collectable cost one DisintegratorCharge for 60 Obtainium. Refreshable containers always
    /// succeed.
    /// </summary>
    public unsafe static bool tryDisintegrateJunk(World world, Prop *prop)
    {
        switch (prop->prototypeId)
        {
            case PropPrototypeId.JunkObject:
                {
                    if (prop->data.junk.neededItem == 0)
                    {
                        if (prop->data.junk.givenItem > 0)
                        {
                            world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                        }

                        return true;
                    }
                    else if (world.data.inventory.getCount(prop->data.junk.neededItem) > 0)
                    {
                        world.data.inventory.adjustCount(prop->data.junk.neededItem, -1);
                        if (prop->data.junk.givenItem > 0)
                        {
                            world.data.inventory.adjustCount(prop->data.junk.givenItem, 1);
                        }

                        return true;
                    }
                }
                break;
            case PropPrototypeId.PlaceableLamp:
            case PropPrototypeId.Collectable:
                {
                    if (world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge) > 0)
                    {
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.DisintegratorCharge, -1);
                        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 60);

                        return true;
                    }
                }
                break;
            case PropPrototypeId.ToolRack:
            case PropPrototypeId.OverheadLocker:
            case PropPrototypeId.OxyRack:
            case PropPrototypeId.LootablePanel:
            case PropPrototypeId.CanisterRack:
                {
                    // Collect parts
                    for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
                    {
                        tryCollectPart(world, prop, i);
                    }
                    
                    world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 30);

                    // Turn into a small source
                    Prop *newProp = world.get(world.props.allocate());
                    newProp->prototypeId = PropPrototypeId.SourceSmall;
                    newProp->position = prop->position;
                    newProp->eulerRotation = prop->eulerRotation;
                    setupProp(world, newProp);

                    return true;
                }
        }

        return false;
    }

    /// <summary>
    /// Clamps the index into substrateCosts: past the end returns the last cost, and a negative
    /// index returns the first.
    /// </summary>
    public static long getResearchPointsRequired(int substrateCount)
    {
        if (substrateCount > Constants.substrateCosts.Length - 1)
        {
            return Constants.substrateCosts.Last();
        }
        else if (substrateCount < 0)
        {
            return Constants.substrateCosts.First();
        }
        else
        {
            return Constants.substrateCosts[substrateCount];
        }
    }

    public static long getResearchPointsRequiredForNextSubstrate(World world)
    {
        return getResearchPointsRequired(world.data.goalData.substratesClaimed + 1);
    }

    public static int getTotalSubstratesAtCurrentResearchLevel(World world)
    {
        return getTotalSubstratesAtResearchLevel(world.data.goalData.researchPointsProduced);
    }

    public static int getAvailableSubstrates(World world)
    {
        return getTotalSubstratesAtCurrentResearchLevel(world) - world.data.goalData.substratesClaimed;
    }

    /// <summary>
    /// Seconds to reach the cost at index substratesClaimed at the current output. The result goes
    /// negative once points exceed that cost.
    /// </summary>
    public static double GetSecondsUntilNextSubstrate(World world)
    {
        long researchPointsRequired = getResearchPointsRequired(world.data.goalData.substratesClaimed);
        long pointsRemaining = researchPointsRequired - world.data.goalData.researchPointsProduced;

        long pointsPerSecond = calculateResearchPointsProducedPerSecond(world);

        return (double)pointsRemaining / (double)pointsPerSecond;
    }

    /// <summary>
    /// Progress from the previous threshold to the current one. Example with costs 100, 300, 700,
    /// one substrate claimed and 200 points: (200 - 100) / (300 - 100) = 0.5. With none claimed the
    /// lower bound is 0.
    /// </summary>
    public static float GetNextSubstrateCompletion(World world)
    {
        long pointsNeeded = getResearchPointsRequired(world.data.goalData.substratesClaimed);
        long prevPointsNeeded = world.data.goalData.substratesClaimed > 0 ? getResearchPointsRequired(world.data.goalData.substratesClaimed - 1) : 0;

        long pointsDone = world.data.goalData.researchPointsProduced-prevPointsNeeded;
        long pointsRequired = pointsNeeded-prevPointsNeeded;

        return pointsRequired > 0 ? (float)pointsDone / (float)pointsRequired : 0f;
    }

    /// <summary>
    /// Counts the leading entries of substrateCosts that points reach, stopping at the first one
    /// that exceeds them. With costs 100, 300, 700, 350 points give 2, and 700 or more gives 3.
    /// </summary>
    public static int getTotalSubstratesAtResearchLevel(long points)
    {
        int count = 0;
        int i = 0;
        while (i < Constants.substrateCosts.Length)
        {
            if (points < getResearchPointsRequired(i))
            {
                break;
            }

            count++;
            i++;
        }

        return count;
    }
}
