/*
 * Shows a character choice as selected or not: OnEnable caches the background and character images
 * plus the Button, and UpdateState, called after the selected flag changes, tints both images and
 * moves the character image vertically. UpdateState relies on OnEnable having found both images.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CharacterSelectButton : MonoBehaviour
{
    static Color UNSELECTED_COLOR = new Color(0.61f, 0.6f, 0.71f);

    public bool selected = false;
    public string characterVillage;

    private Image backgroundImage;
    private Image characterImage;

    public Button buttonController;

    void OnEnable()
    {
        backgroundImage = transform.Find("characterBg")?.GetComponent<Image>();
        characterImage = transform.Find("characterBg/characterImage")?.GetComponent<Image>();
        buttonController = GetComponent<Button>();

        // threshold set to 1 to prevent the mouse to detect the image
        // and to use the rect transform instead
        backgroundImage.alphaHitTestMinimumThreshold = 1;
        characterImage.alphaHitTestMinimumThreshold = 1;
    }


    public void UpdateState()
    {
        var wantedImagePosition = characterImage.gameObject.GetComponent<RectTransform>().anchoredPosition;
        if (!selected)
        {
            backgroundImage.color = UNSELECTED_COLOR;
            // Only y changes: an unselected character image sits 35 units lower (-90 against -55
            // when selected), with the grey tint on both images.
            wantedImagePosition.y = -90f;
            characterImage.color = UNSELECTED_COLOR;
        }
        else
        {
            backgroundImage.color = Color.white;
            wantedImagePosition.y = -55f;
            characterImage.color = Color.white;
        }
        characterImage.gameObject.GetComponent<RectTransform>().anchoredPosition = wantedImagePosition;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
