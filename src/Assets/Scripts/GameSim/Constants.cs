/*
 * Holds fixed game tables keyed by enum ids: fabricator recipes, the parts of multi-part
 * collectables, the value of each fluid at a goal sink, and the research cost of each substrate.
 * The tables are static, so every World reads the same ones.
 */
using System.Collections.Generic;

public static class Constants
{
    // Keyed by the item a recipe makes.
    public static readonly Dictionary<InventoryItemPrototypeId, SlotCrafterRecipe> fabricatorRecipes = new Dictionary<InventoryItemPrototypeId, SlotCrafterRecipe>
    {
        { InventoryItemPrototypeId.HackSpike, new SlotCrafterRecipe { craftTime = 60 * 10, inputId = InventoryItemPrototypeId.Scrap, inputAmount = 2, outputId = InventoryItemPrototypeId.HackSpike, outputAmount = 1, requiredFluid = FluidPrototypeId.Spark, slotsAvailable = 4 } },
        { InventoryItemPrototypeId.Socket, new SlotCrafterRecipe { craftTime = 60 * 30, inputId = InventoryItemPrototypeId.Scrap, inputAmount = 5, outputId = InventoryItemPrototypeId.Socket, outputAmount = 1, requiredFluid = FluidPrototypeId.Nanites, slotsAvailable = 2 } },
    };

    /// <summary>
    /// Each prop kind maps to its parts in index order; a part with no neededItem keeps the default
    /// None.
    /// </summary>
    public static readonly Dictionary<PropPrototypeId, CollectablePartData[]> multiPartCollectableMap = new Dictionary<PropPrototypeId, CollectablePartData[]>
    {
        {
            PropPrototypeId.MultiPartCollectable, new CollectablePartData[]
            {
                new CollectablePartData { requiredResearchId = ResearchId.Base, obtainedItem = InventoryItemPrototypeId.Scrap, obtainedAmount = 3 },
                new CollectablePartData { requiredResearchId = ResearchId.Pipes, obtainedItem = InventoryItemPrototypeId.Socket, obtainedAmount = 1 },
                new CollectablePartData { requiredResearchId = ResearchId.Base, neededItem = InventoryItemPrototypeId.HackSpike, obtainedItem = InventoryItemPrototypeId.DisintegratorCharge, obtainedAmount = 2 },
            }
        },
    };

    /// <summary>
    /// Only three fluids have a value; None has no entry.
    /// </summary>
    public static readonly Dictionary<FluidPrototypeId, int> goalSinkNodeValues = new Dictionary<FluidPrototypeId, int>
    {
        { FluidPrototypeId.Spark, 10 },
        { FluidPrototypeId.Oxygen, 25 },
        { FluidPrototypeId.Nanites, 50 },
    };

    // Research points needed for each substrate; the last is never reached.
    public static readonly long[] substrateCosts = { 100, 1000, 5000, 20000, 100000, long.MaxValue };
}

public class SlotCrafterRecipe
{
    /// <summary>
    /// Measured in simulation ticks: 60 * 10 is 600 ticks, which is ten seconds at the 60 fixed
    /// steps a second that SystemHolder runs.
    /// </summary>
    public int craftTime;
    public InventoryItemPrototypeId inputId;
    public int inputAmount;
    public InventoryItemPrototypeId outputId;
    public int outputAmount;
    public FluidPrototypeId requiredFluid;
    public int slotsAvailable;
}

public class CollectablePartData
{
    public ResearchId requiredResearchId;
    /// <summary>
    /// Left as None when a part needs no item, as in the first two MultiPartCollectable parts.
    /// </summary>
    public InventoryItemPrototypeId neededItem;
    public InventoryItemPrototypeId obtainedItem;
    public int obtainedAmount;
}
