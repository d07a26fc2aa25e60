using UnityEngine;

/// <summary>
/// Script attached to fx gameobject used to handle some events triggered during anims
/// such as the end of the animation for the moment
/// </summary>
public class FXEventHandler : MonoBehaviour
{
    /// <summary>
    /// Callback list run when the animation reports its end; invoking it with no subscriber throws.
    /// </summary>
    public delegate void EndActions();
    public EndActions endActions;

    void Start()
    {
        
    }
    void Update()
    {

    }

    // called by event in anim to know when the animation is finished
    public void onAnimationEndEvent()
    {
        // notify behaviours subscribed 
        endActions();
    }
}
