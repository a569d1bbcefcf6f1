using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Automatically adds sounds to all buttons in a scene.
/// </summary>
public class AddSoundToButtons : MonoBehaviour {

    /// <summary>
    /// Finds Buttons and Toggles at Start and attaches press and release sounds through a
    /// PressReleaseCatcher.
    /// </summary>
    public bool shouldChange = false;
	public SoundClip pressSound;

	void Start ()
    {
		AddSoundToAllButtons();
	}

    /// <summary>
    /// Finds all buttons and toggles in a scene and adds click sounds.
    /// </summary>
    public void AddSoundToAllButtons()
    {
        Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>();
        foreach (Button button in buttons)
		{
			AddSoundToButton(button);
		}
        Toggle[] toggles = UnityEngine.Object.FindObjectsOfType<Toggle>();
        foreach (Toggle toggle in toggles)
        {
            AddSoundToButton(toggle);
        }
    }

    /// <summary>
    /// Finds all buttons and toggles in a specified root object and adds click sounds to each UI element.
    /// </summary>
    public void AddSoundToAllButtons(GameObject rootObject)
    {
        Button[] buttons = rootObject.GetComponentsInChildren<Button>();
        foreach (Button button in buttons)
        {
            AddSoundToButton(button);
        }
        Toggle[] toggles = rootObject.GetComponentsInChildren<Toggle>();
        foreach (Toggle toggle in toggles)
        {
            AddSoundToButton(toggle);
        }
    }

    protected void AddSoundToButton(Selectable button)
    {
        // An existing catcher marks the element as already handled, so repeated scans never add a
        // second sound.
        if (button.gameObject.GetComponent<PressReleaseCatcher>() != null)
            return;

        PressReleaseCatcher catcher = button.gameObject.AddComponent<PressReleaseCatcher>();

        catcher.OnPointerUpCallback = () =>
        {
            SoundManager.PlaySound(SoundClip.ItemRelease);
        };
        catcher.OnPointerDownCallback = () =>
        {
            SoundManager.PlaySound(SoundClip.ItemPress);
        };
        catcher.Button = button;
        // Elements tagged "Map" keep their tag; only interactable ones are retagged "Button".
        if(button.gameObject.tag != "Map" && button.IsInteractable()) {
            button.gameObject.tag = "Button";
        }
    }

	public void OnButtonPressed (Button button) {
		SoundManager.PlaySound(pressSound);
	}
}
