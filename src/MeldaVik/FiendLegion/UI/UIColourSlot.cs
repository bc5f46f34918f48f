using MeldaVik.FiendLegion.Managers;
using MeldaVik.FiendLegion.Miscs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    // Shows a player colour; in the colour popup a click asks the server for it (the match-setup window applies the answer).
    public class UIColourSlot : MonoBehaviour
    {
        public PlayerColour playerColour;
        public Image colour;
        public TextMeshProUGUI colourName;
        public Image highlight;

        public void SetColour(PlayerColour col, Color c)
        {
            playerColour = col;
            colour.color = c;
            colourName.text = col.ToString();
        }

        public void RequestColour()
        {
            // The request has the answer's form: Code and Colour
            PlayerReturnData request = new PlayerReturnData { Code = (sbyte)PlayerRequestStatusCode.Update, Colour = playerColour };
            NetworkManager.SendNetWorkMessage(request, NetworkMessageType.PlayerData);
        }
    }
}
