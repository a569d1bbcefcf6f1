using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the same text on every Text it holds (a label and its shadow or outline copies).
/// </summary>
public class TextDuplicator : MonoBehaviour
{
    public Text[] texts;

    public string text
    {
        set
        {
            foreach (Text t in texts)
            {
                t.text = value;
            }
        }
    }
}
