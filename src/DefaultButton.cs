/*
 * Button whose label color follows its selection state: after the base transition runs, the text
 * turns near-black while highlighted or pressed and white in every other state.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefaultButton : Button
{
    static Color HIGHLIGHT_TEXT_COLOR = new Color(0.03f, 0.03f, 0.03f);
    static Color TEXT_COLOR = Color.white;

    public Text text;

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        base.DoStateTransition(state, instant);
        if (state == Selectable.SelectionState.Highlighted || state == Selectable.SelectionState.Pressed)
        {
            text.color = HIGHLIGHT_TEXT_COLOR;
        }
        else
        {
            text.color = TEXT_COLOR;
        }
    }
}
