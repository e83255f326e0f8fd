/*
 * Holds static data for each prop type. PropBounds tracks an axis-aligned box that grows vertex by
 * vertex. PropPrototype gathers a type's text, node and upgrade-slot layouts, prefab, bounds,
 * wireframe meshes and tooltip callbacks. NodePrototype and UpgradeSlotPrototype each describe one
 * node's connection points or one upgrade slot.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public struct PropBounds
{
    public float yMin;
    public float yMax;

    public float xMin;
    public float xMax;

    public float zMin;
    public float zMax;

    /// <summary>
    /// Mins start at float.MaxValue and maxes at float.MinValue, so the first expand sets every
    /// bound to that vertex; with no expand at all the box stays inverted.
    /// </summary>
    public static PropBounds initial()
    {
        return new PropBounds
        {
            xMin = float.MaxValue,
            xMax = float.MinValue,
            yMin = float.MaxValue,
            yMax = float.MinValue,
            zMin = float.MaxValue,
            zMax = float.MinValue
        };
    }

    public void expand(Vector3 vertex)
    {
        xMin = Mathf.Min(xMin, vertex.x);
        xMax = Mathf.Max(xMax, vertex.x);

        yMin = Mathf.Min(yMin, vertex.y);
        yMax = Mathf.Max(yMax, vertex.y);

        zMin = Mathf.Min(zMin, vertex.z);
        zMax = Mathf.Max(zMax, vertex.z);
    }
}

public class PropPrototype
{
    public PropPrototypeId id;
    public string name;
    public string description;
    
    public InventoryItemPrototypeId itemId;
    /// <summary>
    /// setupProp creates one node per entry, in order, and each entry's index becomes that node's
    /// indexInOwner.
    /// </summary>
    public List<NodePrototype> nodes = new List<NodePrototype>();
    /// <summary>
    /// trySetUpgradeSlot reads the entry at the slot index to find which item an upgrade costs.
    /// </summary>
    public List<UpgradeSlotPrototype> upgradeSlots = new List<UpgradeSlotPrototype>();
    public int craftCost;

    public PropBehaviour prefab;
    public PropBounds bounds;
    public Mesh wireframeTriangleMesh;
    public ComplexPolygonMesh wireframeComplexMesh;

    public Func<PropHandle, TooltipElement> createTooltip;
    public Action<PropHandle, TooltipElement> updateTooltip;
}

public class NodePrototype
{
    public List<ConnectionPointPrototype> connections = new List<ConnectionPointPrototype>();
}

public class UpgradeSlotPrototype
{
    public InventoryItemPrototypeId itemType;
    public int group;
}
