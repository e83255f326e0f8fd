using UnityEngine;

// The start: Unity creates it, calls Awake once, then FixedUpdate 60 times a second.
public class SystemHolder : MonoBehaviour
{
    public static SystemHolder instance;

    public World world;

    public void Awake()
    {
        instance = this;
        world = new World();
    }

    public void FixedUpdate()
    {
        PropLogic.update(world);
        world.data.currentTick++;
    }
}
