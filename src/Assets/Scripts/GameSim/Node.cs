/*
 * Links a node to its connection points through raw pointers in both directions: a Node keeps up
 * to eight point pointers, and each ConnectionPoint keeps its owner and its index there.
 * NodeLogic.addNode allocates a node and then one point per prototype, in list order, so
 * indexInOwner equals the point's position in the node's buffer.
 */
using System.Collections.Generic;

public unsafe struct Node
{
    public SlabHeader slabHeader;
    public PropHandle owner;
    public int indexInOwner;
    public bool satisfied;
    public int connectionPointCount;
    /// <summary>
    /// Fixed buffers can't hold pointer types, so pointers are stored as long and cast back in
    /// getConnectionPoint.
    /// </summary>
    private fixed long connectionPoints[8];

    public void addConnectionPoint(ConnectionPointHandle point)
    {
        connectionPoints[connectionPointCount++] = (long)point.p;
    }

    public ConnectionPointHandle getConnectionPoint(int index)
    {
        return new ConnectionPointHandle { p = (ConnectionPoint*)connectionPoints[index] };
    }
}

public struct ConnectionPoint
{
    public SlabHeader slabHeader;
    public NodeHandle owner;
    public int indexInOwner;
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public bool satisfied;
    public bool consuming;

    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        // Only this setter marks the world dirty; the direct write in NodeLogic.addNode does not.
        world.data.dirty = true;
    }
}

public class ConnectionPointPrototype
{
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
}

public static class NodeLogic
{
    public unsafe static NodeHandle addNode(World world, List<ConnectionPointPrototype> connections)
    {
        NodeHandle newNode = world.nodes.allocate();
        for (int i = 0; i < connections.Count; i++)
        {
            ConnectionPointHandle newPoint = world.connectionPoints.allocate();
            world.get(newPoint)->owner = newNode;
            world.get(newPoint)->indexInOwner = i;
            world.get(newPoint)->connectionType = connections[i].connectionType;
            world.get(newPoint)->staticItemType = connections[i].staticItemType;
            world.get(newNode)->addConnectionPoint(newPoint);
        }

        return newNode;
    }
}
