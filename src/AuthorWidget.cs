using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Names the author of the question on the result screen, beside the report button.
/// </summary>
public class AuthorWidget : MonoBehaviour
{
    public Text authorName;

    public void SetAuthor(string author)
    {
        authorName.text = author;
    }
}
