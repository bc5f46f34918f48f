/*
 * Asset pairing a system language with the TextMeshPro font to use for it.
 */
using UnityEngine;
using TMPro;

namespace MeldaVik.FiendLegion.Configs
{
	[CreateAssetMenu(menuName = "FiendLegion/Font Language")]
	public class FontLanguage : ScriptableObject
	{
		public SystemLanguage language;
		public TMP_FontAsset font;
	}
}
