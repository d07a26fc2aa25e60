using UnityEngine;

/// <summary>
/// Plays the end animation matching the selected village and destroys itself when that animation
/// finishes.
/// </summary>
public class FXVillageController : MonoBehaviour
{
    string[] villages = new string[] { "sulimo", "ulmo", "wilwar", "anar" };

    public string animationName;
    public string selectedVillage;

    GameObject anarFX;
    GameObject wilwarFX;
    GameObject sulimoFX;
    GameObject ulmoFX;

    FXEventHandler currentFXHandler;
    // Start is called before the first frame update
    void Start()
    {
        // get village player selected before despawing
        if (Singleton<Globals>.Instance.currentVillage != null)
        {
            selectedVillage = Singleton<Globals>.Instance.currentVillage;
        }

        // find the animation for every villages but disable the animation
        // to only enable the village animation the player selected
        anarFX = transform.Find("anar_" + animationName).gameObject;
        anarFX.SetActive(false);

        wilwarFX = transform.Find("wilwar_" + animationName).gameObject;
        wilwarFX.SetActive(false);

        sulimoFX = transform.Find("sulimo_" + animationName).gameObject;
        sulimoFX.SetActive(false);

        ulmoFX = transform.Find("ulmo_" + animationName).gameObject;
        ulmoFX.SetActive(false);

        // switch case isn't really useful since we only have to activate an animation
        // but if we want additional parameters, we will need it
        switch (selectedVillage)
        {
            case "sulimo":
                sulimoFX.SetActive(true);
                currentFXHandler = sulimoFX.GetComponent<FXEventHandler>();
                break;
            case "ulmo":
                ulmoFX.SetActive(true);
                currentFXHandler = ulmoFX.GetComponent<FXEventHandler>();
                break;
            case "wilwar":
                wilwarFX.SetActive(true);
                currentFXHandler = wilwarFX.GetComponent<FXEventHandler>();
                break;
            // Any unknown or empty village falls back to the anar animation, so a handler is
            // always chosen.
            default:
                anarFX.SetActive(true);
                currentFXHandler = anarFX.GetComponent<FXEventHandler>();
                break;
        }

        // subscribe to the event
        currentFXHandler.endActions += onAnimationEnded;
    }    


    public void onAnimationEnded()
    {
        Destroy(gameObject);
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
