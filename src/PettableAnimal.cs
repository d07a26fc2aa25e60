using UnityEngine;

/// <summary>
/// The player touching the animal's trigger pets it once, which sends the pet to the event server.
/// </summary>
public class PettableAnimal : MonoBehaviour
{
    public bool hasBeenPet = false;

    void OnTriggerEnter2D(Collider2D collider)
    {
        if (!hasBeenPet && collider.gameObject.GetComponentInParent<Player>() != null)
        {
            hasBeenPet = true;
            FindObjectOfType<PetPointManager>().PetTheDeer();
        }
    }
}
