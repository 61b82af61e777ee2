/*
 * Puts a description and a title into two TextMeshPro fields assigned in the inspector.
 */
using TMPro;
using UnityEngine;

public class ChapterTextFiller : MonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI _description;
  [SerializeField]
  private TextMeshProUGUI _title;
  
  public void SetText(string description, string title)
  {
    _description.text = description;
    _title.text       = title;
  }
}
