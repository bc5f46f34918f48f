/*
 * An extension that localises any TextMeshProUGUI: it looks up the text for the key in the current
 * language and sets both the text and its font.
 */
using MeldaVik.AssetManagement;
using TMPro;

namespace MeldaVik.FiendLegion.Configs
{
    public static class TextMeshProHelper
    {
        // Does what Localize.LocalizeText does, for any text.
        public static void Localize(this TextMeshProUGUI text, string key)
        {
            LanguageText lt = LocalizationManager.GetLocalization(key, LocalizationManager.Language.ToString());
            // The font follows the language the returned text reports, looked up in
            // AssetManager.Fonts.
            text.font = AssetManager.Fonts[lt.Language].font;
            text.text = lt.Text;
        }
    }
}
