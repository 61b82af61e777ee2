using TMPro;
using UnityEngine;

public class TextMeshProOutlineColor : MonoBehaviour
{
    public Color32 color;
    /// <summary>
    /// Start applies the colour once; with this flag set it is also applied every frame.
    /// </summary>
    public bool updateColor; //if true, the color will update continuously. Only use this, if you need constant updating!

    // Start is called before the first frame update
    void Start()
    {
        UpdateColor();
    }

    private void Update()
    {
        if (!updateColor)
            return;
        UpdateColor();
    }

    private void UpdateColor()
    {
        if (this.GetComponent<TextMeshProUGUI>() != null)
        {
            GetComponent<TextMeshProUGUI>().outlineColor = color;
        }
    }
}
