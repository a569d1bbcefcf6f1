/*
 * Drives one answer button in the quiz UI. Setting `state` recolours the button, its shadow and
 * caption, shows the check or cross mark and sets whether it can be clicked. Each button registers
 * itself with `GameplayManager` at `Awake` under its `number`, and clicks go back to that manager
 * with the same number.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnswerButton : MonoBehaviour
{
    public enum State
    {
        Default,
        Right,
        Wrong,
        Disabled
    }

    public int number;
    public Button button;
    public Image shadow;
    public Text caption;
    public Image check;
    public Image cross;

    public Color defaultFontColor;
    public Color defaultColor;
    public Color rightColor;
    public Color wrongColor;
    public Color disabledColor;
    public Color disabledTextColor;

    protected State _state;
    public State state
    {
        get { return _state; }
        set
        {
            _state = value;

            // Right and Wrong reuse `defaultColor` for the caption and keep the button clickable.
            // Only Disabled turns clicking off, and it shows the cross in `disabledTextColor`.
            switch(state)
            {
                case State.Default:
                    button.image.color = defaultColor;
                shadow.color = defaultColor;
                    caption.color = defaultFontColor;
                check.enabled = false;
                cross.enabled = false;
                cross.color = defaultColor;
                button.interactable = true;
                break;
                case State.Right:
                    button.image.color = rightColor;
                shadow.color = rightColor;
                caption.color = defaultColor;
                check.enabled = true;
                cross.enabled = false;
                cross.color = defaultColor;
                button.interactable = true;
                break;
                case State.Wrong:
                    button.image.color = wrongColor;
                shadow.color = wrongColor;
                caption.color = defaultColor;
                check.enabled = false;
                cross.enabled = true;
                cross.color = defaultColor;
                button.interactable = true;
                break;
                case State.Disabled:
                    button.image.color = disabledColor;
                shadow.color = disabledColor;
                caption.color = disabledTextColor;
                check.enabled = false;
                cross.enabled = true;
                cross.color = disabledTextColor;
                button.interactable = false;
                break;
            }
        }
    }

    public void OnButtonPressed()
    {
        // Reports only the index, so the manager decides the meaning of the press.
        GameplayManager.instance.OnAnswerButtonPressed(number);
    }

    void Awake()
    {
        // Needs `GameplayManager.instance` to exist before this `Awake` runs, and `number` to be a
        // valid index into `answerButtons`.
        GameplayManager.instance.answerButtons[number] = this;
    }
}
