/*
 * Statistics window. Each time it opens, the time-played, wins, losses and disconnects labels are
 * set to empty strings.
 */
using MeldaVik.FiendLegion.Managers;
using MeldaVik.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MeldaVik.FiendLegion.UI
{
    public class UIStatistics : UIWindow
    {
        public TextMeshProUGUI timePlayed;
        public TextMeshProUGUI totalWins;
        public TextMeshProUGUI totalLosses;
        public TextMeshProUGUI totalDisconnects;

        public override void OnOpen()
        {
            base.OnOpen();

            timePlayed.text = string.Empty;
            totalWins.text = string.Empty;
            totalLosses.text = string.Empty;
            totalDisconnects.text = string.Empty;
        }
    }
}
