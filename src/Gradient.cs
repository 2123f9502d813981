using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Vertical colour gradient over a UI graphic's mesh, top colour to bottom colour; switched on and
/// off through enabled.
/// </summary>
public class Gradient : BaseMeshEffect
{
    [SerializeField] Color m_topColor = Color.white;
    [SerializeField] Color m_bottomColor = Color.white;
}
