using UnityEngine;

/// <summary>
/// An entity placed in the level. The level itself stays still while the camera climbs, so each
/// frame a level entity only applies its own drift and culls itself once it is left far below the
/// camera.
/// </summary>
public class LevelEntity : EntityBase
{
    public enum MoveOption
    {
        /// <summary>
        /// Drifts at the given speed and is culled below the camera.
        /// </summary>
        NORMAL,
        /// <summary>
        /// Never moves, never culled.
        /// </summary>
        STATIC
    }

    /// <summary>
    /// How far below the bottom of the view an entity may be before it is culled.
    /// </summary>
    private const float CULL_DISTANCE = 6f;

    /// <summary>
    /// Places the entity, built from the level piece template, at pos.
    /// </summary>
    public virtual bool Init(GameObject template, Vector3 pos, Quaternion rot)
    {
        Transform.position = pos;
        Transform.rotation = rot;
        return true;
    }

    /// <summary>
    /// keepOffscreen stops the cull; speed is a vertical drift in units per second.
    /// </summary>
    public void UpdateLevelEntity(MoveOption option, bool keepOffscreen, float speed = 0f)
    {
        if (option == MoveOption.STATIC)
        {
            return;
        }

        if (speed != 0f)
        {
            Transform.position += new Vector3(0f, speed * Time.deltaTime, 0f);
        }

        if (!keepOffscreen && Game.Camera.NotNull() && IsSpawned)
        {
            if (Transform.position.y < Game.Camera.Position.y - Game.Camera.HalfHeight - CULL_DISTANCE)
            {
                Despawn();
            }
        }
    }
}
