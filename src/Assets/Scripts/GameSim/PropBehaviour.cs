using UnityEngine;

// Field types of PropPrototype that belong to rendering and UI, which are not part of the simulation.
public class PropBehaviour : MonoBehaviour
{
}

public class ComplexPolygonMesh
{
}

public class TooltipElement
{
}
