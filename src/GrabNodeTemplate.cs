using UnityEngine;

/// <summary>
/// Data for one kind of grab node: whether it is the title start node, whether its light starts
/// on, and how close a character's hands must come to catch it.
/// </summary>
public class GrabNodeTemplate : EntityTemplateBase
{
    public bool m_isStartNode;
    public bool m_lightOn = true;
    public float m_catchRadius = 2f;

    internal void Setup(string id, bool isStartNode, bool lightOn, float catchRadius)
    {
        SetId(id);
        m_isStartNode = isStartNode;
        m_lightOn = lightOn;
        m_catchRadius = catchRadius;
    }
}
