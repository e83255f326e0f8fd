/*
 * Tests for goals and the steps around them. They cover sinks assigned to the nearest goal and the
 * research and life support rates that follow, substrate thresholds and claiming, buying,
 * collecting parts and stacks, disintegration and prop bounds. Each test builds a fresh world with
 * start, places props by prototype and sets node flags or inventory by hand. It then calls
 * PropLogic directly or runs fixed steps and checks the outcome. place and run work on
 * SystemHolder.instance, so start must come first in every test.
 */
using UnityEngine;
using Xunit;
using static InventoryItemPrototypeId;
using static PropPrototypeId;
using static Station;

public unsafe class GoalTests
{
    [Fact]
    public void sinksFeedTheirNearestGoal()
    {
        World world = start();
        // The maker at x 0 and life support at x 100 are the goals; the sinks at 40 and 60 are
        // each nearer a different one (40 versus 60 away).
        Prop *maker = place(SubstrateMaker, 0);
        Prop *lifeSupport = place(LifeSupport, 100);
        Prop *nearMaker = place(EndGoalSink, 40);
        Prop *nearLifeSupport = place(EndGoalSink, 60);
        // Two Sockets pay for the two upgrade slots filled next, since trySetUpgradeSlot takes a
        // Socket from the inventory.
        world.data.inventory.adjustCount(Socket, 2);
        PropLogic.trySetUpgradeSlot(world, nearMaker, 0, true);
        PropLogic.trySetUpgradeSlot(world, nearMaker, 1, true);
        node(nearMaker, 0)->satisfied = true;
        node(nearMaker, 2)->satisfied = true;
        node(nearLifeSupport, 1)->satisfied = true;

        // Goal assignments are only rebuilt by this call, so it must follow the flag changes above
        // for the rates below to see them.
        PropLogic.recalculateGoalAssignments(world);
        // Goals are expected in placement order, maker first.
        Assert.Equal(new[] { maker->getHandleToSelf(), lifeSupport->getHandleToSelf() }, world.goals);
        Assert.Equal(maker->getHandleToSelf(), world.goalSinkToGoalMap[nearMaker->getHandleToSelf()]);
        Assert.Equal(lifeSupport->getHandleToSelf(), world.goalSinkToGoalMap[nearLifeSupport->getHandleToSelf()]);
        int spark = Constants.goalSinkNodeValues[FluidPrototypeId.Spark];
        int nanites = Constants.goalSinkNodeValues[FluidPrototypeId.Nanites];
        int oxygen = Constants.goalSinkNodeValues[FluidPrototypeId.Oxygen];
        // The two satisfied nodes of the sink by the maker are expected to count as spark plus
        // nanites, times four with both its upgrade slots filled, on top of a base rate of one.
        Assert.Equal(1 + (spark + nanites) * 4, PropLogic.calculateResearchPointsProducedPerSecond(world));
        // The life support's own sink contributes only its oxygen node, again on a base of one.
        Assert.Equal(1 + oxygen, PropLogic.calculateGoalJuicePerSecond(world, lifeSupport->getHandleToSelf()));
    }

    [Fact]
    public void lifeSupportDecaysSlowerTheMoreItIsFed()
    {
        World world = start();
        // With no life support placed the decay rate is expected to be 1e18.
        Assert.Equal(1e18, PropLogic.calculateLifeSupportDecayPerSecond(world));

        place(LifeSupport);
        // One step is needed so the goal data exists before the rate is read.
        run(1);
        const double month = 30d * 24d * 60d * 60d;
        const double fed = 1d / 2000000d;
        double unfed = PropLogic.calculateLifeSupportDecayPerSecond(world);
        // The expected rate is rebuilt from the same constants and compared to 12 decimal places,
        // since floating point division may differ in the last bits.
        Assert.Equal(month / ((month * (1 - fed)) + (400d * 365d * 24d * 60d * 60d * fed)), unfed, 12);
        // Seconds remaining are the remaining points divided by the per-second decay.
        Assert.Equal(world.data.goalData.lifeSupportPointsRemaining / unfed, PropLogic.calculateLifeSupportSecondsRemaining(world));

        // A sink at x 1 has only the life support to feed; one satisfied node is enough to slow
        // decay once assignments are recalculated.
        node(place(EndGoalSink, 1), 1)->satisfied = true;
        PropLogic.recalculateGoalAssignments(world);
        Assert.True(PropLogic.calculateLifeSupportDecayPerSecond(world) < unfed);
    }

    [Fact]
    public void researchStopsWhileASubstrateWaitsToBeClaimed()
    {
        World world = start();
        place(SubstrateMaker);
        // 61 steps run ticks 0 to 60, so the once-a-second update fires at ticks 0 and 60 and
        // yields 2 points at one point per second.
        run(61);
        Assert.Equal(2, world.data.goalData.researchPointsProduced);

        long first = Constants.substrateCosts[0];
        // Reaching the first cost makes a substrate available; while it stays unclaimed the next
        // 60 steps add nothing.
        world.data.goalData.researchPointsProduced = first;
        run(60);
        Assert.Equal(first, world.data.goalData.researchPointsProduced);
        // Claiming it lets production resume, giving one point in the next second.
        world.data.goalData.substratesClaimed = 1;
        run(60);
        Assert.Equal(first + 1, world.data.goalData.researchPointsProduced);
    }

    [Fact]
    public void substratesFollowTheirCosts()
    {
        World world = start();
        long[] costs = Constants.substrateCosts;
        // A negative index is expected to fall back to the first cost, and an index past the table
        // to give long.MaxValue.
        Assert.Equal(costs[0], PropLogic.getResearchPointsRequired(-1));
        Assert.Equal(costs[2], PropLogic.getResearchPointsRequired(2));
        Assert.Equal(long.MaxValue, PropLogic.getResearchPointsRequired(costs.Length + 3));
        Assert.Equal(0, PropLogic.getTotalSubstratesAtResearchLevel(costs[0] - 1));
        // Costs act as cumulative thresholds: reaching costs[1] counts as two substrates, one
        // below costs[0] as none.
        Assert.Equal(2, PropLogic.getTotalSubstratesAtResearchLevel(costs[1]));
        Assert.Equal(costs.Length, PropLogic.getTotalSubstratesAtResearchLevel(long.MaxValue));

        place(SubstrateMaker);
        run(1);
        world.data.goalData.substratesClaimed = 1;
        // With one substrate claimed and 300 points past the first cost, nothing is available yet.
        world.data.goalData.researchPointsProduced = costs[0] + 300;
        Assert.Equal(0, PropLogic.getAvailableSubstrates(world));
        Assert.Equal(costs[2], PropLogic.getResearchPointsRequiredForNextSubstrate(world));
        // At one point per second, the seconds left equal the points still needed to reach
        // costs[1].
        Assert.Equal(costs[1] - costs[0] - 300, PropLogic.GetSecondsUntilNextSubstrate(world));
        // Completion is progress within the current interval, e.g. 300 out of costs[1] - costs[0].
        Assert.Equal(300f / (costs[1] - costs[0]), PropLogic.GetNextSubstrateCompletion(world));
        world.data.goalData.substratesClaimed = 0;
        world.data.goalData.researchPointsProduced = 30;
        // With nothing claimed the interval starts at zero, so 30 points give 30 / costs[0].
        Assert.Equal(30f / costs[0], PropLogic.GetNextSubstrateCompletion(world));
        world.data.goalData.substratesClaimed = costs.Length;
        // Once every substrate is claimed completion is expected to stay at 0.
        Assert.Equal(0f, PropLogic.GetNextSubstrateCompletion(world));
    }

    [Fact]
    public void buyingTakesTheItemsCostInObtainium()
    {
        World world = start();
        int cost = InventoryItemPrototypes.instance[HackSpike].recipe.cost;
        // One Obtainium short of two purchases: the first buy leaves cost - 1, the second is
        // refused.
        world.data.inventory.adjustCount(Obtainium, (cost * 2) - 1);
        PropLogic.tryBuyItem(world, HackSpike);
        PropLogic.tryBuyItem(world, HackSpike);
        // Buying Obtainium itself leaves the count unchanged at cost - 1.
        PropLogic.tryBuyItem(world, Obtainium);
        Assert.Equal(1, world.data.inventory.getCount(HackSpike));
        Assert.Equal(cost - 1, world.data.inventory.getCount(Obtainium));
    }

    [Fact]
    public void partsNeedTheirResearchAndItem()
    {
        World world = start();
        Prop *panel = place(MultiPartCollectable);
        CollectablePartData[] parts = Constants.multiPartCollectableMap[MultiPartCollectable];
        // One step runs the first update, which unlocks Base research before any part is
        // collected.
        run(1);
        PropLogic.tryCollectPart(world, panel, 0);
        PropLogic.tryCollectPart(world, panel, 1);
        PropLogic.tryCollectPart(world, panel, 2);
        Assert.Equal(parts[0].obtainedAmount, world.data.inventory.getCount(parts[0].obtainedItem));
        Assert.Equal(0, world.data.inventory.getCount(parts[1].obtainedItem));
        Assert.Equal(0, world.data.inventory.getCount(parts[2].obtainedItem));

        // Part 2 is taken once its needed item is in the inventory, and that item is used up.
        world.data.inventory.adjustCount(parts[2].neededItem, 1);
        PropLogic.tryCollectPart(world, panel, 2);
        Assert.Equal(parts[2].obtainedAmount, world.data.inventory.getCount(parts[2].obtainedItem));
        Assert.Equal(0, world.data.inventory.getCount(parts[2].neededItem));
    }

    [Fact]
    public void collectablesGiveTheirStack()
    {
        World world = start();
        Prop *collectable = place(Collectable);
        collectable->data.collectable.givenItem = Scrap;
        collectable->data.collectable.amount = 2;
        PropLogic.CollectCollectable(world, collectable);
        // The amount is counted in stacks, so the inventory receives amount times stackMod.
        Assert.Equal(2 * InventoryItemPrototypes.instance[Scrap].stackMod, world.data.inventory.getCount(Scrap));
    }

    [Fact]
    public void disintegratingJunkLampsAndRacks()
    {
        World world = start();
        Prop *junk = place(JunkObject);
        junk->data.junk.givenItem = Socket;
        // Junk with no needed item disintegrates at once; once a needed item is set it needs one
        // in the inventory, used up on success.
        Assert.True(PropLogic.tryDisintegrateJunk(world, junk));
        junk->data.junk.neededItem = HackSpike;
        Assert.False(PropLogic.tryDisintegrateJunk(world, junk));
        world.data.inventory.adjustCount(HackSpike, 1);
        Assert.True(PropLogic.tryDisintegrateJunk(world, junk));
        Assert.Equal(2, world.data.inventory.getCount(Socket));
        Assert.Equal(0, world.data.inventory.getCount(HackSpike));

        Prop *lamp = place(PlaceableLamp);
        // A lamp needs a DisintegratorCharge and is expected to give 60 Obtainium.
        Assert.False(PropLogic.tryDisintegrateJunk(world, lamp));
        world.data.inventory.adjustCount(DisintegratorCharge, 1);
        Assert.True(PropLogic.tryDisintegrateJunk(world, lamp));
        Assert.Equal(0, world.data.inventory.getCount(DisintegratorCharge));
        Assert.Equal(60, world.data.inventory.getCount(Obtainium));

        Prop *rack = placeRack(CanisterRack, 2, 1, 7);
        rack->eulerRotation = new Vector3(0, 90, 0);
        rack->data.refreshable.setCollected(1, true);
        // The rack succeeds with no charge left; its one filled slot gives 1 Scrap and it adds 30
        // Obtainium, bringing the total to 90.
        Assert.True(PropLogic.tryDisintegrateJunk(world, rack));
        Assert.Equal(1, world.data.inventory.getCount(Scrap));
        Assert.Equal(90, world.data.inventory.getCount(Obtainium));

        // Disintegrating the rack is expected to append a SourceSmall that copies the rack's x
        // position and y rotation and owns its nodes.
        Prop *source = world.props.slabs.get(world.props.slabs.size - 1);
        Assert.Equal(SourceSmall, source->prototypeId);
        Assert.Equal(7, source->position.x);
        Assert.Equal(90, source->eulerRotation.y);
        Assert.Equal(source->getHandleToSelf(), node(source, 0)->owner);
    }

    [Fact]
    public void boundsHoldEveryVertex()
    {
        PropBounds bounds = PropBounds.initial();
        bounds.expand(new Vector3(1, -2, 3));
        bounds.expand(new Vector3(-4, 5, 0));
        // Each axis keeps the smallest and largest coordinate seen, e.g. x from 1 and -4 gives -4
        // to 1.
        Assert.Equal((-4f, 1f, -2f, 5f, 0f, 3f), (bounds.xMin, bounds.xMax, bounds.yMin, bounds.yMax, bounds.zMin, bounds.zMax));
    }
}
