using UnityEngine.UI;

/// <summary>
/// Vertical colour gradient over a UI graphic's mesh; switched on and off through enabled.
/// </summary>
public class Gradient : BaseMeshEffect
{
}
