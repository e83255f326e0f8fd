/*
 * A Prop is one placed object as stored in slab memory: a prototype, a transform, up to eight node
 * pointers, eight upgrade flags and a PropData whose meaning depends on prototypeId. Node pointers
 * are kept as long in a fixed buffer, as in Node, and getHandleToSelf turns the struct's own
 * address back into a handle. Each per-kind data struct keeps its flags in fixed buffers of eight
 * so that it can share PropData's storage.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public unsafe struct Prop
{
    public SlabHeader slabHeader;
    public PropPrototypeId prototypeId;
    public Vector3 position;
    public Vector3 eulerRotation;
    public int nodeCount;
    private fixed long nodes[8];
    private fixed bool upgraded[8];
    public PropData data;

    public void addNode(NodeHandle node)
    {
        nodes[nodeCount++] = (long)node.p;
    }

    public NodeHandle getNode(int index)
    {
        return new NodeHandle { p = (Node*)nodes[index] };
    }

    public bool getUpgraded(int index)
    {
        return upgraded[index];
    }

    public void setUpgraded(int index, bool value)
    {
        upgraded[index] = value;
    }

    /// <summary>
    /// The handle points at the storage this call runs on, so it names the slab item only when
    /// called through a Prop pointer such as one from world.get, not on a copy.
    /// </summary>
    public PropHandle getHandleToSelf()
    {
        fixed (Prop *self = &this)
        {
            return new PropHandle { p = self };
        }
    }
}

// What a prop keeps depends on its kind: each kind reads one of these, all at the same place.
[StructLayout(LayoutKind.Explicit)]
public struct PropData
{
    /// <summary>
    /// All members start at offset 0, so writing one kind's fields overwrites the others; the
    /// struct is as large as its largest member.
    /// </summary>
    [FieldOffset(0)] public RefreshableData refreshable;
    [FieldOffset(0)] public JunkData junk;
    [FieldOffset(0)] public ItemMakerData itemMaker;
    [FieldOffset(0)] public SlotCrafterData slotCrafter;
    [FieldOffset(0)] public ResearchNodeData researchNode;
    [FieldOffset(0)] public MultiPartData multiPart;
    [FieldOffset(0)] public CollectableData collectable;
}

public unsafe struct RefreshableData
{
    public ulong nextRefreshTick;
    public ulong lastOpened;
    public int maxAmount;
    public int amountPerPull;
    public InventoryItemPrototypeId givenItem;
    private fixed bool collected[8];

    public bool getCollected(int index)
    {
        return collected[index];
    }

    public void setCollected(int index, bool value)
    {
        collected[index] = value;
    }
}

public struct JunkData
{
    public InventoryItemPrototypeId givenItem;
    public InventoryItemPrototypeId neededItem;
}

public struct ItemMakerData
{
    public ulong nextMakeTick;
    public int maxStored;
    public int connectionCount;
    public int storedCount;
}

public unsafe struct SlotCrafterData
{
    public ulong nextMakeTick;
    /// <summary>
    /// Holds an item id, the key type of Constants.fabricatorRecipes.
    /// </summary>
    public InventoryItemPrototypeId recipe;
    public int slotCount;
    private fixed bool input[8];
    private fixed bool output[8];

    public bool getInput(int index)
    {
        return input[index];
    }

    public void setInput(int index, bool value)
    {
        input[index] = value;
    }

    public bool getOutput(int index)
    {
        return output[index];
    }

    public void setOutput(int index, bool value)
    {
        output[index] = value;
    }
}

public struct ResearchNodeData
{
    public ResearchId researchId;
}

public unsafe struct MultiPartData
{
    private fixed bool collected[8];

    public void setCollected(int index, bool value)
    {
        collected[index] = value;
    }
}

public struct CollectableData
{
    public InventoryItemPrototypeId givenItem;
    public int amount;
}
