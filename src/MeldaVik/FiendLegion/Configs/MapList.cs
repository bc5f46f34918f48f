/*
 * Editor-created asset holding an ordered list of Level assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
   [CreateAssetMenu(menuName = "FiendLegion/Map List")]
   public class MapList : ScriptableObject
   {
      public List<Level> maps;
   }
}
