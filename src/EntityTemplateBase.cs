using UnityEngine;

/// <summary>
/// Shared data for one kind of entity, found by its id. A template is one shared instance, so
/// whatever an entity writes to it is seen by every other entity spawned from it.
/// </summary>
public class EntityTemplateBase : MonoBehaviour
{
    [SerializeField] private string m_id;

    public string Id
    {
        get { return m_id; }
    }

    internal void SetId(string id)
    {
        m_id = id;
        name = id;
    }
}
