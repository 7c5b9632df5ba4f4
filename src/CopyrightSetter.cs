using UnityEngine;
using TMPro;

public class CopyrightSetter : MonoBehaviour
{
    public TextMeshProUGUI copyrightText;

    // Start is called before the first frame update
    void Start()
    {
        // Set the copyright year to the correct value
        int cYear = System.DateTime.Now.Year;

        string tempString = "Copyright © 1998 - " + cYear.ToString() + " Contoso Ltd";
        copyrightText.text = tempString; ;
    }
}
