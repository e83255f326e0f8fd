/*
 * Builds the static prototype tables the simulation reads. PropPrototypes.instance holds one
 * PropPrototype per PropPrototypeId, with its nodes and upgrade slots, and
 * InventoryItemPrototypes.instance holds cost and stack data for the items that can be bought.
 * Node prototypes are lists of input and output connection points, the form NodeLogic.addNode
 * takes. Each table is built once, when its class is first used, and shared afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class PropPrototypes
{
    public static readonly Dictionary<PropPrototypeId, PropPrototype> instance = create();

    private static Dictionary<PropPrototypeId, PropPrototype> create()
    {
        Dictionary<PropPrototypeId, PropPrototype> prototypes = new Dictionary<PropPrototypeId, PropPrototype>();
        foreach (PropPrototypeId id in Enum.GetValues<PropPrototypeId>())
        {
            // Every enum value, None included, gets an entry before any node or slot is added, so
            // indexing by any declared id succeeds.
            prototypes[id] = new PropPrototype { id = id };
        }

        // The Fabricator's input takes the fluid of its recipe.
        addNode(prototypes[PropPrototypeId.Fabricator], input(FluidPrototypeId.None));
        // Creates three separate nodes with one Spark input each, unlike ResearchNode, which gets
        // a single node with three points.
        for (int i = 0; i < 3; i++)
        {
            addNode(prototypes[PropPrototypeId.Consolidator], input(FluidPrototypeId.Spark));
        }
        // One node per fluid, in the same order as the keys of Constants.goalSinkNodeValues.
        addNode(prototypes[PropPrototypeId.EndGoalSink], input(FluidPrototypeId.Spark));
        addNode(prototypes[PropPrototypeId.EndGoalSink], input(FluidPrototypeId.Oxygen));
        addNode(prototypes[PropPrototypeId.EndGoalSink], input(FluidPrototypeId.Nanites));
        // Points are listed inputs first, then outputs; this order becomes each point's
        // indexInOwner.
        addNode(prototypes[PropPrototypeId.ResearchNode], input(FluidPrototypeId.Spark), input(FluidPrototypeId.Oxygen), output(FluidPrototypeId.Spark));
        addNode(prototypes[PropPrototypeId.BioVat], input(FluidPrototypeId.Spark), input(FluidPrototypeId.Nanites), output(FluidPrototypeId.Spark), output(FluidPrototypeId.Oxygen));
        addNode(prototypes[PropPrototypeId.NanitePress], input(FluidPrototypeId.Spark), output(FluidPrototypeId.Spark), output(FluidPrototypeId.Nanites));
        addNode(prototypes[PropPrototypeId.SourceSpark], output(FluidPrototypeId.Spark), output(FluidPrototypeId.Spark));
        addNode(prototypes[PropPrototypeId.SourceMultiOperations], output(FluidPrototypeId.Spark), output(FluidPrototypeId.Oxygen));
        addNode(prototypes[PropPrototypeId.SourceMulti], output(FluidPrototypeId.Spark), output(FluidPrototypeId.Oxygen), output(FluidPrototypeId.Nanites));
        addNode(prototypes[PropPrototypeId.SourceSmall], output(FluidPrototypeId.Spark));

        addUpgradeSlots(prototypes[PropPrototypeId.OverheadLocker], InventoryItemPrototypeId.HackSpike, 1);
        addUpgradeSlots(prototypes[PropPrototypeId.LootablePanel], InventoryItemPrototypeId.HackSpike, 1);
        addUpgradeSlots(prototypes[PropPrototypeId.Consolidator], InventoryItemPrototypeId.Socket, 1);
        addUpgradeSlots(prototypes[PropPrototypeId.ResearchNode], InventoryItemPrototypeId.None, 1);
        addUpgradeSlots(prototypes[PropPrototypeId.EndGoalSink], InventoryItemPrototypeId.Socket, 2);
        addUpgradeSlots(prototypes[PropPrototypeId.SourceMulti], InventoryItemPrototypeId.Socket, 2);
        return prototypes;
    }

    private static ConnectionPointPrototype input(FluidPrototypeId fluid)
    {
        return new ConnectionPointPrototype { connectionType = ConnectionPointType.Input, staticItemType = fluid };
    }

    private static ConnectionPointPrototype output(FluidPrototypeId fluid)
    {
        return new ConnectionPointPrototype { connectionType = ConnectionPointType.Output, staticItemType = fluid };
    }

    /// <summary>
    /// params lets each call pass any number of points; ToList copies them into a new List for the
    /// node prototype.
    /// </summary>
    private static void addNode(PropPrototype prototype, params ConnectionPointPrototype[] connections)
    {
        prototype.nodes.Add(new NodePrototype { connections = connections.ToList() });
    }

    /// <summary>
    /// Appends count identical slots, so EndGoalSink and SourceMulti each end up with two Socket
    /// slots.
    /// </summary>
    private static void addUpgradeSlots(PropPrototype prototype, InventoryItemPrototypeId itemType, int count)
    {
        for (int i = 0; i < count; i++)
        {
            prototype.upgradeSlots.Add(new UpgradeSlotPrototype { itemType = itemType });
        }
    }
}

public class InventoryItemPrototype
{
    public ItemRecipe recipe;
    /// <summary>
    /// Scrap is the only item here with a stackMod other than the default 1; it has 5.
    /// </summary>
    public int stackMod = 1;
}

public class ItemRecipe
{
    public int cost;
}

public class InventoryItemPrototypes
{
    public static readonly InventoryItemPrototypes instance = new InventoryItemPrototypes();

    // Items that are not listed have no prototype and can't be bought.
    private readonly Dictionary<InventoryItemPrototypeId, InventoryItemPrototype> prototypes = new Dictionary<InventoryItemPrototypeId, InventoryItemPrototype>
    {
        { InventoryItemPrototypeId.LightUnit, new InventoryItemPrototype { recipe = new ItemRecipe { cost = 20 } } },
        { InventoryItemPrototypeId.HackSpike, new InventoryItemPrototype { recipe = new ItemRecipe { cost = 40 } } },
        { InventoryItemPrototypeId.Socket, new InventoryItemPrototype { recipe = new ItemRecipe { cost = 100 } } },
        { InventoryItemPrototypeId.DisintegratorCharge, new InventoryItemPrototype { recipe = new ItemRecipe { cost = 30 } } },
        { InventoryItemPrototypeId.Scrap, new InventoryItemPrototype { recipe = new ItemRecipe { cost = 5 }, stackMod = 5 } },
    };

    /// <summary>
    /// GetValueOrDefault returns null for Obtainium, None and any other unlisted id, so callers get
    /// null rather than an exception.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] => prototypes.GetValueOrDefault(id);
}
