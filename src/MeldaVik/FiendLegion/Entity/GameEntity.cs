/*
 * Holds two float time counters, TurnTime and TotalTime, both starting at zero.
 */
using MeldaVik.FiendLegion.Unit;

namespace MeldaVik.FiendLegion.Entity
{
	public class GameEntity
	{
		public float TurnTime = 0.0f;
		public float TotalTime = 0.0f;
	}
}
