using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Circle hitbox whose collider follows _active every frame; the mesh starts hidden and is shown
/// only through ToggleVisiblity.
/// </summary>
public class Hitbox : MonoBehaviour
{
    private MeshRenderer render;
    private CircleCollider2D collider2D;

    [SerializeField] public bool _active = false;


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        render = gameObject.GetComponentInChildren<MeshRenderer>();
        collider2D = gameObject.GetComponentInChildren<CircleCollider2D>();
        render.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        // Other code only needs to set _active; the collider catches up on the next Update.
        collider2D.enabled = _active;
    }

    public void ToggleVisiblity(bool visible)
    {
        render.enabled = visible;
    }

    public void cancelHitbox()
    {
        _active = false;
    }
}
