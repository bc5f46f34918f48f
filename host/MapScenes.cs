// The host example: the map scenes' roots — the camera rig and the board, its cells laid by BoardBuilder's own code.
using UnityEngine;

namespace MeldaVik.Host
{
    public static class MapScenes
    {
        // Map scene name (Configs/Maps) -> its board prefab and the cells of the Left and Right hero towers.
        public static void Register()
        {
            UnityEngine.SceneManagement.SceneManager.AddScene("Map_01", () => Build("Prefabs/Maps/Map_01", 39, 45));
        }

        private static void Build(string board, int leftHero, int rightHero)
        {
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/Maps/CameraRig")).name = "CameraRig";
            GameObject boardRoot = Object.Instantiate(Resources.Load<GameObject>(board));
            boardRoot.name = "BoardBuilder";
            BoardBuilder builder = boardRoot.GetComponent<BoardBuilder>();
            builder.CreateBoard();
            builder.ConnectNeighbours();
            builder.heroCells.Add(builder.Cells[leftHero]);
            builder.heroCells.Add(builder.Cells[rightHero]);
        }
    }
}
