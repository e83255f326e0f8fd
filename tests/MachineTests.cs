/*
 * Tests for machines driven by fixed steps and PropLogic calls: racks and lockers refilling slots,
 * fabricators crafting from loaded slots, consolidators storing Obtainium, upgrade slots, research
 * nodes and which connection points count as satisfied or consuming. Timings are checked by
 * running an exact number of steps, then one more, to show the step on which a change lands. Flags
 * set straight on a prop, node or point stand in for pipes, power and upgrades.
 */
using Xunit;
using static InventoryItemPrototypeId;
using static PropPrototypeId;
using static Station;

public unsafe class MachineTests
{
    [Fact]
    public void rackRefillsEmptySlotsOneAtATimeAndIsCollected()
    {
        World world = start();
        // Three slots giving two Scrap per pull; slot 0 starts filled and slots 1 and 2 empty.
        Prop *rack = placeRack(ToolRack, 3, 2);
        rack->data.refreshable.setCollected(0, true);

        // 3600 steps, a minute at 60 steps per second, are not yet enough for a refill; the next
        // step fills exactly one slot.
        run(60 * 30 * 2);
        Assert.False(rack->data.refreshable.getCollected(1));
        run(1);
        Assert.True(rack->data.refreshable.getCollected(1));
        Assert.False(rack->data.refreshable.getCollected(2));

        PropLogic.tryCollectPart(world, rack, 0);
        // The second collection finds slot 0 empty, so Scrap stays at one pull of 2.
        PropLogic.tryCollectPart(world, rack, 0);
        Assert.False(rack->data.refreshable.getCollected(0));
        Assert.Equal(2, world.data.inventory.getCount(Scrap));
    }

    [Fact]
    public void hackedLockerDoesNotRefillUntilTheHackWearsOff()
    {
        World world = start();
        Prop *locker = placeRack(OverheadLocker, 1, 1);
        world.data.inventory.adjustCount(HackSpike, 1);
        // Hacking with the HackSpike is expected to set lastOpened to 3600 at once.
        PropLogic.trySetUpgradeSlot(world, locker, 0, true);
        Assert.Equal(3600ul, locker->data.refreshable.lastOpened);

        // After 7201 steps the hack still holds and the slot stays empty; by 1801 steps later it
        // has worn off and the slot has refilled.
        run(7201);
        Assert.True(locker->getUpgraded(0));
        Assert.False(locker->data.refreshable.getCollected(0));
        run(1801);
        Assert.False(locker->getUpgraded(0));
        Assert.True(locker->data.refreshable.getCollected(0));
    }

    [Fact]
    public void fabricatorCraftsLoadedSlotsOnlyWhenPowered()
    {
        World world = start();
        Prop *fabricator = place(Fabricator);
        SlotCrafterRecipe recipe = Constants.fabricatorRecipes[HackSpike];
        // One more input than a single slot needs: slot 0 loads, slot 1 is refused and 1 item
        // stays in the inventory.
        world.data.inventory.adjustCount(recipe.inputId, recipe.inputAmount + 1);
        PropLogic.trySetSlotCrafterInput(world, fabricator, 0, true);
        PropLogic.trySetSlotCrafterInput(world, fabricator, 1, true);
        Assert.True(fabricator->data.slotCrafter.getInput(0));
        Assert.False(fabricator->data.slotCrafter.getInput(1));
        Assert.Equal(1, world.data.inventory.getCount(recipe.inputId));

        run(10);
        // Without power no craft is scheduled, so nextMakeTick stays at ulong.MaxValue.
        Assert.Equal(ulong.MaxValue, fabricator->data.slotCrafter.nextMakeTick);
        node(fabricator, 0)->satisfied = true;
        // Once powered, the output appears on the step after craftTime steps, and the used input
        // is cleared.
        run(recipe.craftTime);
        Assert.False(fabricator->data.slotCrafter.getOutput(0));
        run(1);
        Assert.True(fabricator->data.slotCrafter.getOutput(0));
        Assert.False(fabricator->data.slotCrafter.getInput(0));

        PropLogic.tryCollectSlotCrafterOutput(world, fabricator, 0);
        Assert.False(fabricator->data.slotCrafter.getOutput(0));
        Assert.Equal(recipe.outputAmount, world.data.inventory.getCount(recipe.outputId));
    }

    [Fact]
    public void switchingRecipeReturnsInputsCollectsOutputsAndRetypesTheInput()
    {
        World world = start();
        Prop *fabricator = place(Fabricator);
        SlotCrafterRecipe spike = Constants.fabricatorRecipes[HackSpike];
        SlotCrafterRecipe socket = Constants.fabricatorRecipes[Socket];
        world.data.inventory.adjustCount(spike.inputId, spike.inputAmount);
        PropLogic.trySetSlotCrafterInput(world, fabricator, 0, true);
        // Output slot 1 is set directly to have a finished item waiting when the recipe changes.
        fabricator->data.slotCrafter.setOutput(1, true);

        // Switching recipe returns loaded inputs, collects waiting outputs into the inventory, and
        // resets the input point type and slot count from the new recipe.
        PropLogic.trySetSlotCrafterRecipe(world, fabricator, Socket);
        Assert.False(fabricator->data.slotCrafter.getInput(0));
        Assert.False(fabricator->data.slotCrafter.getOutput(1));
        Assert.Equal(spike.inputAmount, world.data.inventory.getCount(spike.inputId));
        Assert.Equal(spike.outputAmount, world.data.inventory.getCount(spike.outputId));
        Assert.Equal(socket.requiredFluid, point(fabricator, 0, 0)->staticItemType);
        Assert.Equal(socket.slotsAvailable, fabricator->data.slotCrafter.slotCount);
    }

    [Fact]
    public void consolidatorStoresObtainiumAtTheRateOfItsSatisfiedNodes()
    {
        World world = start();
        Prop *consolidator = place(Consolidator);
        // With no satisfied nodes nothing is stored, however long it runs.
        run(2000);
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);

        node(consolidator, 0)->satisfied = true;
        node(consolidator, 1)->satisfied = true;
        // With two nodes satisfied the first item lands on step 721.
        run(720);
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        run(1);
        Assert.Equal(1, consolidator->data.itemMaker.storedCount);
        // 100 is maxStored for an unupgraded consolidator, so the store stays full and adds
        // nothing more.
        consolidator->data.itemMaker.storedCount = 100;
        run(720);
        Assert.Equal(100, consolidator->data.itemMaker.storedCount);

        // Collecting moves the whole stored count into the inventory as Obtainium.
        PropLogic.tryCollectItems(world, consolidator);
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        Assert.Equal(100, world.data.inventory.getCount(Obtainium));
    }

    [Fact]
    public void upgradedConsolidatorStoresMoreFasterAndIsEmptiedWhenTheUpgradeIsTaken()
    {
        World world = start();
        Prop *consolidator = place(Consolidator);
        world.data.inventory.adjustCount(Socket, 1);
        PropLogic.trySetUpgradeSlot(world, consolidator, 0, true);
        // A Socket upgrade raises the cap from 100 to 300.
        Assert.Equal(300, consolidator->data.itemMaker.maxStored);

        node(consolidator, 0)->satisfied = true;
        // With one node satisfied and the upgrade in, the first item lands within 1153 steps.
        run(1153);
        Assert.Equal(1, consolidator->data.itemMaker.storedCount);

        // Taking the upgrade out restores the cap to 100, empties the store into the inventory and
        // gives the Socket back.
        PropLogic.trySetUpgradeSlot(world, consolidator, 0, false);
        Assert.Equal(100, consolidator->data.itemMaker.maxStored);
        Assert.Equal(0, consolidator->data.itemMaker.storedCount);
        Assert.Equal(1, world.data.inventory.getCount(Obtainium));
        Assert.Equal(1, world.data.inventory.getCount(Socket));
    }

    [Fact]
    public void upgradeSlotsTakeTheirItemAndGiveItBack()
    {
        World world = start();
        Prop *source = place(SourceSpark);
        // Without a Socket the upgrade is refused and the world is not marked dirty.
        PropLogic.trySetUpgradeSlot(world, source, 1, true);
        Assert.False(source->getUpgraded(1));
        Assert.False(world.data.dirty);

        world.data.inventory.adjustCount(Socket, 1);
        PropLogic.trySetUpgradeSlot(world, source, 1, true);
        Assert.True(source->getUpgraded(1));
        Assert.True(world.data.dirty);
        Assert.Equal(0, world.data.inventory.getCount(Socket));

        PropLogic.trySetUpgradeSlot(world, source, 1, false);
        Assert.False(source->getUpgraded(1));
        Assert.Equal(1, world.data.inventory.getCount(Socket));

        Prop *research = place(ResearchNode);
        // The research node's slot takes its upgrade even though the inventory holds no Socket.
        PropLogic.trySetUpgradeSlot(world, research, 0, true);
        Assert.True(research->getUpgraded(0));
    }

    [Fact]
    public void researchNodeUnlocksWhenUpgradedWithItsTypedInputsSatisfied()
    {
        World world = start();
        Prop *research = place(ResearchNode);
        // setUpgraded bypasses the inventory, so the upgrade needs no item here.
        research->data.researchNode.researchId = ResearchId.Pipes;
        research->setUpgraded(0, true);
        point(research, 0, 0)->satisfied = true;
        run(1);
        // One satisfied input out of two does not unlock the research.
        Assert.False(world.data.researchData.getUnlocked(ResearchId.Pipes));

        // The debug cheat unlocks the research without inputs but does not set
        // hasEverUnlockedPipes.
        world.data.goalData.debugTechCheat = true;
        run(1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Pipes));
        Assert.False(world.data.goalData.hasEverUnlockedPipes);

        world.data.goalData.debugTechCheat = false;
        point(research, 0, 1)->satisfied = true;
        // With both typed inputs satisfied and no cheat, Pipes unlocks, the ever-unlocked flag is
        // set and Base stays unlocked.
        run(1);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Pipes));
        Assert.True(world.data.goalData.hasEverUnlockedPipes);
        Assert.True(world.data.researchData.getUnlocked(ResearchId.Base));

        research->setUpgraded(0, false);
        // Unlocks are recomputed each update, so removing the upgrade locks Pipes again after one
        // step.
        run(1);
        Assert.False(world.data.researchData.getUnlocked(ResearchId.Pipes));
    }

    [Fact]
    public void specialOutputsFollowResearchUpgradesAndSpark()
    {
        World world = start();
        Prop *research = place(ResearchNode);
        research->data.researchNode.researchId = ResearchId.Pipes;
        run(1);
        // Point 2 of the research node counts as satisfied only once its research is unlocked.
        Assert.False(PropLogic.outputPointSatisfied(world, point(research, 0, 2)));
        world.data.goalData.debugTechCheat = true;
        run(1);
        Assert.True(PropLogic.outputPointSatisfied(world, point(research, 0, 2)));

        Prop *source = place(SourceSpark);
        source->setUpgraded(1, true);
        // With slot 1 upgraded, the spark source's point 1 is satisfied and point 0 is not.
        Assert.False(PropLogic.outputPointSatisfied(world, point(source, 0, 0)));
        Assert.True(PropLogic.outputPointSatisfied(world, point(source, 0, 1)));

        Prop *multi = place(SourceMulti);
        multi->setUpgraded(1, true);
        // The multi source with slot 1 upgraded satisfies points 0 and 2 but not 1.
        Assert.True(PropLogic.outputPointSatisfied(world, point(multi, 0, 0)));
        Assert.False(PropLogic.outputPointSatisfied(world, point(multi, 0, 1)));
        Assert.True(PropLogic.outputPointSatisfied(world, point(multi, 0, 2)));

        Prop *vat = place(BioVat);
        point(vat, 0, 0)->satisfied = true;
        // With its first input satisfied the vat satisfies point 2 but not point 3.
        Assert.True(PropLogic.outputPointSatisfied(world, point(vat, 0, 2)));
        Assert.False(PropLogic.outputPointSatisfied(world, point(vat, 0, 3)));
    }

    [Fact]
    public void plainNodesPassOnWhenAllInputsAreSatisfiedAndConsumeWhenAsked()
    {
        World world = start();
        // A node made from the NanitePress prototype's connections with no prop behind it shows
        // the plain rules.
        Node *loose = world.get(NodeLogic.addNode(world, PropPrototypes.instance[NanitePress].nodes[0].connections));
        ConnectionPoint *input = world.get(loose->getConnectionPoint(0));
        Assert.False(PropLogic.outputPointSatisfied(world, world.get(loose->getConnectionPoint(2))));
        Assert.False(PropLogic.inputPointConsuming(world, input));

        input->satisfied = true;
        // Its output follows its input's satisfied flag, while consuming follows only the input's
        // own consuming flag.
        Assert.True(PropLogic.outputPointSatisfied(world, world.get(loose->getConnectionPoint(2))));
        Assert.False(PropLogic.inputPointConsuming(world, input));
        input->consuming = true;
        Assert.True(PropLogic.inputPointConsuming(world, input));

        Prop *research = place(ResearchNode);
        point(research, 0, 0)->satisfied = true;
        // Research nodes and small sources report a satisfied input as consuming without the flag.
        Assert.True(PropLogic.inputPointConsuming(world, point(research, 0, 0)));
        Prop *source = place(SourceSmall);
        point(source, 0, 0)->satisfied = true;
        Assert.True(PropLogic.inputPointConsuming(world, point(source, 0, 0)));
    }
}
