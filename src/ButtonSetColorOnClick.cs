/*
 * Sets the sibling Text component's colour to one of two preset colours, with one public method
 * for each colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSetColorOnClick : MonoBehaviour {

    public Color color1, color2;

    public void SetColor1() {
        GetComponent<Text>().color = color1;
    }

    public void SetColor2() {
        GetComponent<Text>().color = color2;
    }
}
