/*
 * At load, shows the first line of the frame text file on this object's text component, then
 * removes this component and leaves the text in place. An empty file gives an empty first line.
 */
using TMPro;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class SetFrameTextFromFile : MonoBehaviour
{
    private TMP_Text m_text;

    void Awake()
    {
        m_text = GetComponent<TMP_Text>();
        StreamReader reader = new StreamReader(FilePaths.FrameText);
        string[] lines = reader.ReadToEnd().Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.None);
        m_text.text = lines[0];
        reader.Close();
        Destroy(this);
    }
}
