using UnityEngine;

/// <summary>
/// Switched on by an attack; pushes the player away from its centre.
/// </summary>
public class FlowerSwitch : MonoBehaviour
{
    public float explosionForce = 20f;
    public bool activated = false;

    /// <summary>
    /// True when it switches on, false when it already is on.
    /// </summary>
    public bool ActivateSwitch()
    {
        if (activated)
        {
            return false;
        }
        activated = true;
        return true;
    }

    public Vector2 getExplosionForce(Vector2 position)
    {
        return (position - (Vector2)transform.position).normalized * explosionForce;
    }
}
