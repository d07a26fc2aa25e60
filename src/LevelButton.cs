/*
 * Marks a level choice: OnEnable caches the Button and the "selectCircle" image, and UpdateState,
 * to be called after selected changes, shows that circle only for the selected level.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public string levelName;
    public bool selected = false;
    public Button buttonController;

    private Image selectCircle;

    void OnEnable()
    {
        buttonController = GetComponent<Button>();
        selectCircle = transform.Find("selectCircle")?.GetComponent<Image>();
        UpdateState();
    }

    public void UpdateState()
    {
        selectCircle.enabled = selected;
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
