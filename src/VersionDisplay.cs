using UnityEngine;
using TMPro;

public class VersionDisplay : MonoBehaviour
{
    /// <summary>
    /// Shows Application.version from the player settings; needs a TextMeshProUGUI on the same
    /// object.
    /// </summary>
    void Start()
    {
        // Pobranie wersji z ustawień projektu
        string version = Application.version;

        // Znajdź komponent TMP_Text (Twój tekst) i wstaw wersję
        TMP_Text textComponent = GetComponent<TextMeshProUGUI>();
        textComponent.text = "Wersja: " + version;
    }
}
