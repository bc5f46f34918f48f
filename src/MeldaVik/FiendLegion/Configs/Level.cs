/*
 * Editor-created asset for one level: scene name, display name, music, multiline description,
 * loading background and preview sprite.
 */
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
   [CreateAssetMenu(menuName = "FiendLegion/Level")]
   public class Level : ScriptableObject
   {
      public string Scene;
      public string Name;
      public AudioClip music;
      [Multiline]
      public string Desc;
      public Sprite LoadBackground;
      public Sprite preview;
   }
}
