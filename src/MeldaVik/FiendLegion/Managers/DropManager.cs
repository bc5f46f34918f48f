/*
 * Singleton holding the currently selected card, with a DropType enum that has Card and Other
 * values.
 */
using MeldaVik.Core;
using MeldaVik.FiendLegion.Configs;
using MeldaVik.FiendLegion.Controllers;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.FiendLegion.UI;
using MeldaVik.FiendLegion.Unit;
using MeldaVik.FiendLegion.Session;
using MeldaVik.MessagingSystem;
using UnityEngine;

namespace MeldaVik.FiendLegion.Managers
{
	public class DropManager : Singleton<DropManager>
	{
		public enum DropType
		{
			Card,
			Other,
		}

		public Card selectedCard;
	}
}
