/*
 * Builds and runs the controls menu. Start walks every button-type action of the "Player" map and
 * creates one row per binding, putting keyboard rows in one container and other non-empty bindings
 * in the other, then wires each row's click to OnRebindClick and the right-stick row to a cycling
 * handler. OnRebindClick highlights one row, starts an interactive rebind limited to that row's
 * control scheme, and on completion stores the new path in PlayerPrefs and refreshes the row. The
 * pending operation is kept so a later click can cancel it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControlsMenu : MonoBehaviour
{
    [SerializeField]
    public GameObject clavierContainer;
    [SerializeField]
    public GameObject manetteContainer;
    [SerializeField]
    public InputActionAsset inputActionList;
    [SerializeField]
    public GameObject controlRebindPrefab;

    [SerializeField]
    public ControlRebindElement rightStickActionRebind;
    /// <summary>
    /// Display labels for action names; an action absent from this map is logged and its row keeps
    /// an unset label.
    /// </summary>
    private Dictionary<string, string> actionNameMap = new Dictionary<string, string>
    {
        { "Jump", "Saut" }, { "Attack", "Attaques"},
        {"Dash", "Dash"}, {"Shine", "Surcharge"},
        {"Left", "Gauche"}, {"Right", "Droite"},
        {"Up", "Haut"}, {"Down", "Bas"}, {"Pause", "Pause"}
    };
    private List<ControlRebindElement> rebindButtons;
    private ControlRebindElement ongoingRebindElement;
    private InputActionRebindingExtensions.RebindingOperation ongoingRebindOperation;
    private InputActionMap playerInputMap;
    
    void Start()
    {
        rebindButtons = new List<ControlRebindElement>();
        playerInputMap = inputActionList.FindActionMap("Player");
        // Separate counters so each column stacks from its own top, 60 units per row: the third
        // keyboard row lands at y = -120.
        int keyboardIndex = 0, gamepadIndex = 0;

        foreach (InputAction inputAction in playerInputMap.actions)
        {
            if (inputAction.type == InputActionType.Button)
            {

                // Counts every binding of the action, including ones placed in neither column, so
                // it stays equal to the binding's position in inputAction.bindings, which
                // PerformInteractiveRebinding later expects.
                int bindingIndex = 0;
                foreach (InputBinding binding in inputAction.bindings)
                {
                    var controlRebindElementGO = Instantiate(controlRebindPrefab, new Vector3(0, 0, 0), Quaternion.identity);
                    ControlRebindElement rebindElement = controlRebindElementGO.GetComponent<ControlRebindElement>();

                    if (actionNameMap.ContainsKey(inputAction.name))
                    {
                        rebindElement.humanActionName = actionNameMap[inputAction.name];
                    }
                    else
                    {
                        Debug.Log("key name not found: " + inputAction.name);
                    }
                    rebindElement.actionName = inputAction.name;
                    rebindElement.bindingIndex = bindingIndex++;
                    rebindElement.inputAction = InputActionReference.Create(inputAction);

                    RectTransform rectTransform = controlRebindElementGO.GetComponent<RectTransform>();
                    Vector2 wantedPosition = rectTransform.anchoredPosition;

                    if (binding.effectivePath.IndexOf("Keyboard") != -1)
                    {
                        wantedPosition.y = -keyboardIndex * 60;
                        string[] path = binding.effectivePath.Split("/");
                        // The last path segment becomes the label, e.g. "<Keyboard>/space" shows
                        // as "SPACE".
                        rebindElement.inputBinding = path[path.Length - 1].ToUpper();
                        rebindElement.deviceName = "Keyboard&Mouse";
                        controlRebindElementGO.transform.SetParent(clavierContainer.transform, false);
                        keyboardIndex++;
                    }
                    else if (!string.IsNullOrEmpty(binding.effectivePath))
                    {
                        wantedPosition.y = -gamepadIndex * 60;
                        rebindElement.deviceName = "Gamepad";
                        string[] path = binding.effectivePath.Split("/");
                        rebindElement.inputBinding = path[path.Length - 1].ToUpper();
                        controlRebindElementGO.transform.SetParent(manetteContainer.transform, false);
                        gamepadIndex++;
                    }
                    rectTransform.anchoredPosition = wantedPosition;
                    rebindElement.UpdateState();
                    rebindButtons.Add(rebindElement);
                }
            }
        }
        foreach (ControlRebindElement rebindElement in rebindButtons)
        {
            // Each foreach iteration gets its own variable in C#, so every listener passes its own
            // row.
            rebindElement.button.onClick.AddListener(() => { OnRebindClick(rebindElement); });
        }
        if (!PlayerPrefs.HasKey(RightStickActionHelper.PREF_NAME))
        {
            // Seeds the setting with 0 so the first display and the first cycle have a stored
            // value to read.
            PlayerPrefs.SetInt(RightStickActionHelper.PREF_NAME, 0);
        }
        rightStickActionRebind.UpdateRightStickActionState();
        rightStickActionRebind.button.onClick.AddListener(() => { OnRightStickRebindClick(); });

        clavierContainer.SetActive(true);
        manetteContainer.SetActive(true);
    }

    /// <summary>
    /// Only one row can listen at a time; the others are reset first and a rebind still waiting
    /// for a key is cancelled.
    /// </summary>
    private void OnRebindClick(ControlRebindElement rebindElement)
    {
        // Cancelling the earlier rebind runs its OnCancel, which disposes it and re-enables its
        // action; that row's highlight is cleared by the loop below.
        ongoingRebindOperation?.Cancel();
        // disable all other rebindings
        foreach (ControlRebindElement element in rebindButtons)
        {
            element.isRebinding = false;
            element.UpdateState();
        }
        rebindElement.isRebinding = true;
        rebindElement.UpdateState();
        ongoingRebindElement = rebindElement;

        InputAction myAction = rebindElement.inputAction;
        // The Input System refuses to rebind an enabled action, so it stays disabled until
        // OnComplete or OnCancel re-enables it.
        myAction.Disable();
        // Targets the row's own binding, so a second binding in the same group keeps its row.
        int bindingIndex = rebindElement.bindingIndex;
        Debug.Log("binding index: " + bindingIndex +
                " for group: " +
                rebindElement.deviceName);

        // Mouse controls are ignored and only bindings in the row's group ("Keyboard&Mouse" or
        // "Gamepad") can be replaced.
        var rebindingOperation = myAction.PerformInteractiveRebinding(bindingIndex)
            .WithControlsExcluding("Mouse")
            .WithBindingMask(InputBinding.MaskByGroup(rebindElement.deviceName))
            .OnComplete(operation =>
        {
            // Saved under "action/index", e.g. "Jump/1", with the full control path as value.
            PlayerPrefs.SetString(
                myAction.name + "/" + bindingIndex, operation.selectedControl.path
            );
            rebindElement.isRebinding = false;
            string[] path = operation.selectedControl.path.Split("/");
            // A control path such as "/Keyboard/space" splits into "", "Keyboard", "space", so
            // index 2 gives "SPACE".
            rebindElement.inputBinding = path[2].ToUpper();
            rebindElement.UpdateState();
            operation.Dispose();
            myAction.Enable();
        })
            .OnCancel(operation =>
        {
            operation.Dispose();
            myAction.Enable();
        });

        ongoingRebindOperation = rebindingOperation;
        rebindingOperation.Start();
    }

    private void OnRightStickRebindClick()
    {
        // Cycles through the enum values: with three names, a stored 2 becomes (2 + 1) % 3 = 0.
        int length = System.Enum.GetNames(typeof(RightStickAction)).Length;
        int newValue = (PlayerPrefs.GetInt(
            RightStickActionHelper.PREF_NAME
        ) + 1) % length;
        PlayerPrefs.SetInt(RightStickActionHelper.PREF_NAME, newValue);
        rightStickActionRebind.UpdateRightStickActionState();
    }

    void Update()
    {
    }
}
