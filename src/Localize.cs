/*
 * Replaces the attached TextMeshProUGUI's authored text with its localized version on Start, using
 * that text as the lookup key and switching the font to the one registered for the returned
 * language.
 */
using UnityEngine;
using TMPro;
using MeldaVik.AssetManagement;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class Localize : MonoBehaviour
{
   public TextMeshProUGUI tmp;

   private void Reset()
   {
      tmp = GetComponent<TextMeshProUGUI>();
   }
   // Start is called before the first frame update
   void Start()
    {
      LocalizeText(tmp.text);
   }
   public void LocalizeText(string text)
   {
      LanguageText localized = LocalizationManager.GetLocalization(text, LocalizationManager.Language.ToString());
      tmp.font = AssetManager.Fonts[localized.Language].font;
      tmp.text = localized.Text;
   }
}
