/// <summary>
/// Entity checks.
/// </summary>
public static class EntityExtensions
{
    /// <summary>
    /// A despawned entity is back in its pool, which keeps it deactivated.
    /// </summary>
    public static bool NotNullOrDespawned(this EntityBase me)
    {
        return me.NotNull() && me.gameObject.activeInHierarchy;
    }
}
