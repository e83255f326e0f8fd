using UnityEngine;
using Xunit;

// SystemHolder.instance is one for the whole program, so tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Does Unity's part for the tests: starts the world, places props as a scene would and runs fixed steps.
public static unsafe class Station
{
    public static World start()
    {
        // Awake replaces SystemHolder.instance, so each test starts with a fresh world.
        new SystemHolder().Awake();
        return SystemHolder.instance.world;
    }

    public static Prop *place(PropPrototypeId id, float x = 0)
    {
        World world = SystemHolder.instance.world;
        // setupProp needs the prototype id set first, since it builds the prop's nodes and initial
        // state from it.
        Prop *prop = world.get(world.props.allocate());
        prop->prototypeId = id;
        prop->position = new Vector3(x, 0, 0);
        PropLogic.setupProp(world, prop);
        return prop;
    }

    // A rack of empty slots that gives Scrap.
    public static Prop *placeRack(PropPrototypeId id, int maxAmount, int amountPerPull, float x = 0)
    {
        Prop *rack = place(id, x);
        rack->data.refreshable.maxAmount = maxAmount;
        rack->data.refreshable.amountPerPull = amountPerPull;
        rack->data.refreshable.givenItem = InventoryItemPrototypeId.Scrap;
        return rack;
    }

    public static void run(int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            // One FixedUpdate is one tick.
            SystemHolder.instance.FixedUpdate();
        }
    }

    public static Node *node(Prop *prop, int index)
    {
        // .p gives the raw pointer behind the handle.
        return prop->getNode(index).p;
    }

    public static ConnectionPoint *point(Prop *prop, int nodeIndex, int index)
    {
        return node(prop, nodeIndex)->getConnectionPoint(index).p;
    }
}
