using UnityEngine;

/// <summary>
/// Instance invisible object in relations to Gizmos Logos representing the point of spawn in game. 
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    /// <summary>
    /// determines is used if a respawn is needed. Meaning there is always a respawn
    /// </summary>
    public bool isDefault;

    /// <summary>
    /// name use to switch between scenes. It is what we're going to remember during the game
    /// </summary>
    public string spawnName;

    /// <summary>
    /// determinate the order of the spawnPoint on which it's needed to be if there's more than one spawnPoint to choose from.
    /// </summary>
    public int order;

    /// <summary>
    /// Get position associated with the object
    /// </summary>
    /// <returns></returns>
    public Vector2 GetPosition()
    {
        return transform.position;
    }

}
