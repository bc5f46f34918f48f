/*
 * Asset holding a bot behaviour id; BotBase treats 0 as aggressive and 1 as rusher.
 */
using MeldaVik.FiendLegion.Session;
using UnityEngine;


namespace MeldaVik.FiendLegion.Configs
{
	[CreateAssetMenu(menuName = "FiendLegion/Config/BotBehaviour")]
	public class BotBehaviour : ScriptableObject
	{
		public byte id;
	}
}
