/*
 * Converts the assigned UI text once at Start with Fa.faConvert; later changes to the text are not
 * converted.
 */
using UnityEngine;
using UnityEngine.UI;
public class PersianConversion : MonoBehaviour
{
	public Text m_textToConvert;

    void Start()
    {
		m_textToConvert.text = System.Collections.Fa.faConvert(m_textToConvert.text);
    }

    void Update()
    {
        
    }
}
