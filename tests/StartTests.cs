/*
 * Tests for what placing a prop sets up and what one fixed step does. Placed props get nodes and
 * points copied from their prototype plus per-type initial state; each step advances the tick, and
 * the life support loses its decay once per second.
 */
using Xunit;
using static InventoryItemPrototypeId;
using static PropPrototypeId;
using static Station;

public unsafe class StartTests
{
    [Fact]
    public void placingPropsGivesPrototypeNodesAndInitialState()
    {
        World world = start();
        Prop *sink = place(EndGoalSink);
        PropPrototype prototype = PropPrototypes.instance[EndGoalSink];

        Assert.Equal(prototype.nodes.Count, sink->nodeCount);
        // Each node points back to its prop and index, and each first point to its node, with the
        // prototype's item type.
        for (int i = 0; i < sink->nodeCount; i++)
        {
            Assert.Equal(sink->getHandleToSelf(), node(sink, i)->owner);
            Assert.Equal(i, node(sink, i)->indexInOwner);
            Assert.Equal(sink->getNode(i), point(sink, i, 0)->owner);
            Assert.Equal(prototype.nodes[i].connections[0].staticItemType, point(sink, i, 0)->staticItemType);
        }

        // No refresh is scheduled on a new rack, so nextRefreshTick starts at ulong.MaxValue.
        Assert.Equal(ulong.MaxValue, place(OxyRack)->data.refreshable.nextRefreshTick);
        Assert.Equal(LightUnit, place(PlaceableLamp)->data.junk.givenItem);
        Assert.Equal(100, place(Consolidator)->data.itemMaker.maxStored);

        Prop *fabricator = place(Fabricator);
        SlotCrafterRecipe recipe = Constants.fabricatorRecipes[HackSpike];
        Assert.Equal(HackSpike, fabricator->data.slotCrafter.recipe);
        Assert.Equal(recipe.slotsAvailable, fabricator->data.slotCrafter.slotCount);
        Assert.Equal(recipe.requiredFluid, point(fabricator, 0, 0)->staticItemType);
        Assert.Equal(ulong.MaxValue, fabricator->data.slotCrafter.nextMakeTick);
    }

    [Fact]
    public void eachFixedStepAdvancesTheTickAndUpdates()
    {
        World world = start();
        place(LifeSupport);
        double points = world.data.goalData.lifeSupportPointsRemaining;

        // The first step already applies one second of decay and unlocks Base.
        run(1);
        Assert.Equal(1ul, world.data.currentTick);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Base));
        double decay = PropLogic.calculateLifeSupportDecayPerSecond(world);
        Assert.Equal(points - decay, world.data.goalData.lifeSupportPointsRemaining);

        // No decay during the next 59 steps; the second decay lands on tick 60, with subtraction
        // error allowed to 6 decimal places.
        run(59);
        Assert.Equal(points - decay, world.data.goalData.lifeSupportPointsRemaining);
        run(1);
        Assert.Equal(points - 2 * decay, world.data.goalData.lifeSupportPointsRemaining, 6);
    }
}
