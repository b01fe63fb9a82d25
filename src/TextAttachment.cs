using TMPro;
using UnityEngine;

/// <summary>
/// Base for components that write the text of the TextMeshProUGUI on their own object.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class TextAttachment : MonoBehaviour
{
    protected TextMeshProUGUI _text;

    public string text
    {
        get { return _text.text; }
        set { _text.text = value; }
    }

    protected virtual void Awake()
    {
        _text = GetComponent<TextMeshProUGUI>();
    }
}
