/*
 * Holds one row of the controls menu: the caller fills the action name, binding text and rebinding
 * flag, then UpdateState renders them, blanking the key text and darkening the background while a
 * rebind waits for input. RightStickActionHelper turns the right-stick setting stored in
 * PlayerPrefs into its display label for the row that shows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

[RequireComponent(typeof(Button))]
public class ControlRebindElement : MonoBehaviour
{
    /// <summary>
    /// The darker pink marks the row currently listening for a new key; BG_COLOR is the resting
    /// color.
    /// </summary>
    public static Color HIGHLIGHTED_BG_COLOR = new Color(197f / 255f, 115f / 255f, 171f / 255f, 1);
    public static Color BG_COLOR = new Color(219f / 255f, 152f / 255f, 198f / 255f, 1);

    public string humanActionName;
    public string actionName;
    public int bindingIndex;
    public string inputBinding;
    public bool isRebinding = false;
    public Text inputText;
    public Text actionText;
    public Button button;
    public InputActionReference inputAction;
    public string deviceName;
    public Image background;

    void Start()
    {        
        button = GetComponent<Button>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateState()
    {
        actionText.text = humanActionName;
        if (isRebinding)
        {
            inputText.text = "";
            background.color = HIGHLIGHTED_BG_COLOR;
        }
        else
        {
            inputText.text = inputBinding;
            background.color = BG_COLOR;
        }
    }

    /// <summary>
    /// Reads the stored integer, which PlayerPrefs returns as 0 when the key is absent, casts it to
    /// RightStickAction and shows its label.
    /// </summary>
    public void UpdateRightStickActionState()
    {
        inputText.text = RightStickActionHelper.GetName(
            (RightStickAction)PlayerPrefs.GetInt(RightStickActionHelper.PREF_NAME)
        );
    }
}

public static class RightStickActionHelper
{
    public static readonly string PREF_NAME = "RightStickAction";

    private static readonly Dictionary<RightStickAction, string> dict;

    public static string GetName(RightStickAction action)
    {
        return dict[action];
    }

    static RightStickActionHelper()
    {
        dict = new Dictionary<RightStickAction, string>()
        {
            { RightStickAction.Attack, "Attaque" },
            { RightStickAction.Shine, "Surcharge" },
            { RightStickAction.Dash, "Dash" }
        };
    }
}
