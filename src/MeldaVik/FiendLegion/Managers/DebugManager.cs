/*
 * Singleton component whose Instance accessor can also replace the shared instance.
 */
using MeldaVik.Core;

namespace MeldaVik.FiendLegion.Managers
{
	public class DebugManager : SingletonComponent<DebugManager>
	{
		#region Props
		public static DebugManager Instance
		{
			get { return _Instance; }
			set { _Instance = value; }
		}
		#endregion
	}
}
