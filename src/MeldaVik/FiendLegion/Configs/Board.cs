/*
 * Asset-menu config that holds the hero prefab and the row and column spacing used to place board
 * tiles.
 */
using UnityEngine;

namespace MeldaVik.FiendLegion.Configs
{
    [CreateAssetMenu(menuName = "FiendLegion/Config/Board")]
    public class Board : ScriptableObject
    {
        public GameObject heroPrefab;
        public float RowOffSet;
        public float ColOffSet;
    }
}
