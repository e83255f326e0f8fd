/// <summary>
/// Ids for prop kinds, items, fluids, research and connection directions; in the first three None
/// is 0, so a zeroed slab item reads as None.
/// </summary>
public enum PropPrototypeId
{
    None = 0,
    ToolRack,
    OverheadLocker,
    OxyRack,
    LootablePanel,
    CanisterRack,
    PlaceableLamp,
    Consolidator,
    Fabricator,
    ResearchNode,
    SubstrateMaker,
    LifeSupport,
    EndGoalSink,
    BioVat,
    NanitePress,
    SourceSpark,
    SourceMultiOperations,
    SourceMulti,
    JunkObject,
    Collectable,
    SourceSmall,
    MultiPartCollectable,
}

public enum InventoryItemPrototypeId
{
    None = 0,
    LightUnit,
    HackSpike,
    Socket,
    Obtainium,
    DisintegratorCharge,
    Scrap,
}

public enum FluidPrototypeId
{
    None = 0,
    Spark,
    Oxygen,
    Nanites,
}

public enum ResearchId
{
    /// <summary>
    /// Base is 0, the value a zeroed field holds.
    /// </summary>
    Base,
    Pipes,
}

public enum ConnectionPointType
{
    Input,
    Output,
}
