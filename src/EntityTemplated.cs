/// <summary>
/// A level entity driven by a template of type T, handed over by the EntityManager at spawn.
/// </summary>
public class EntityTemplated<T> : LevelEntity where T : EntityTemplateBase
{
    private T m_template;

    public T Template
    {
        get { return m_template; }
    }

    internal override bool SetupTemplate(EntityTemplateBase template)
    {
        m_template = template as T;
        if (m_template == null)
        {
            return false;
        }
        return InitTemplate();
    }

    /// <summary>
    /// Called after each spawn once Template is set; false fails the spawn.
    /// </summary>
    public virtual bool InitTemplate()
    {
        return true;
    }
}
