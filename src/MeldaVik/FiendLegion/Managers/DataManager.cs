/*
 * Keeps a static key-to-object store shared by all callers through GetData and SaveData, plus
 * fixed coin and gem price tables read by position.
 */
using MeldaVik.Core;
using System.Collections.Generic;
using UnityEngine;

namespace MeldaVik.FiendLegion.Managers
{
	public class DataManager : SingletonComponent<DataManager>
	{
		#region Props
		public static DataManager Instance
		{
			get { return _Instance; }
		}
		#endregion
		
		private static Dictionary<string, object> _dataWarehouse = new Dictionary<string, object>();

		public static readonly ushort[] CardCoinCost = { 500, 1000, 2000 };
		public static readonly ushort[] CardGemCost = { 100, 200, 400 };

		public void Initialize() { }
		
		private void AddHandlers()
		{
		}

		private void RemoveHandlers()
		{
		}

		public static object GetData(string key)
		{
			// A missing key returns null, the same as a key stored with a null value.
			if (_dataWarehouse.ContainsKey(key))
				return _dataWarehouse[key];
			return null;
		}

		public static void SaveData(string key, object value)
		{
			// Saving to an existing key overwrites its value.
			_dataWarehouse[key] = value;
		}
	}
}
