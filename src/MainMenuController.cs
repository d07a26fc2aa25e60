using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Joins the main menu's character and level buttons to the choice they set, and starts the
/// chosen level.
/// </summary>
public class MainMenuController : MonoBehaviour
{
    CharacterSelectButton[] characterButtons;
    LevelButton[] levelButtons;

    void Start()
    {
        // Found once, in Start; buttons made later get no listener.
        characterButtons = FindObjectsOfType<CharacterSelectButton>();
        levelButtons = FindObjectsOfType<LevelButton>();
        foreach (CharacterSelectButton characterButton in characterButtons)
        {
            // foreach gives each iteration its own variable, so each listener selects its own
            // button.
            characterButton.buttonController.onClick.AddListener(() => selectCharacter(characterButton));
            characterButton.UpdateState();
        }
        foreach (LevelButton levelButton in levelButtons)
        {
            levelButton.buttonController.onClick.AddListener(() => selectLevel(levelButton));
        }
    }

    public void selectCharacter(CharacterSelectButton selectedButton)
    {
        foreach (CharacterSelectButton characterButton in characterButtons)
        {
            // Afterwards only the clicked button is selected.
            characterButton.selected = characterButton == selectedButton;
            characterButton.UpdateState();
        }
        Globals.Instance.currentVillage = selectedButton.characterVillage;
    }

    public void selectLevel(LevelButton selectedButton)
    {
        foreach (LevelButton levelButton in levelButtons)
        {
            levelButton.selected = levelButton == selectedButton;
            levelButton.UpdateState();
        }
    }

    public void onTrainingChanged(bool value)
    {
        Globals.Instance.isTraining = value;
    }

    public void play()
    {
        // Array.Find gives the first selected button, or null; with no level or no village, play
        // does nothing.
        LevelButton level = System.Array.Find(levelButtons, (LevelButton button) => button.selected);
        if (level && Globals.Instance.currentVillage != null)
        {
            SceneManager.LoadScene(level.levelName);
        }
    }
}
