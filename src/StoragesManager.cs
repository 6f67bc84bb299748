/*
 * Groups storage objects by the product they hold, summing their capacities and keeping one stored
 * amount per product, and reports each storage's fill fraction through
 * HandlerStorageOccupancyChanged. OnCreate must run first to create the map. Capacity and amount
 * updates are always recorded, but events fire only while the simulation is started;
 * OnSimulationStart then pushes the current state of every product once.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class StoragesManager : MonoBehaviour
{
	public event Action<int, float> HandlerStorageOccupancyChanged;
	
	/// <summary>
	/// Per-product totals: each oid's LibraryItem is kept so its capacity can be swapped out when
	/// the same oid is refreshed.
	/// </summary>
	private class ProductHolder
	{
		public ProductHolder()
		{
			_value = 0;
			_capacity = 0;
			_storages = new Dictionary<int, LibraryItem>();
		}

		public void RefreshStorageByOid(int oid, LibraryItem libraryItem)
		{
			if (!_storages.ContainsKey(oid))
			{
				_storages.Add(oid, libraryItem);
			}
			else
			{
				// Example: oid 7 added with capacity 100 and then refreshed with 150 leaves the
				// total at 150, not 250.
				_capacity -= _storages[oid].storage.capacity;
				_storages[oid] = libraryItem;
			}

			_capacity += libraryItem.storage.capacity;
		}

		public void RefreshOccupancy(long value)
		{
			_value = value;
		}

		public long value
		{
			get{ return _value; }
		}

		public long capacity
		{
			get{ return _capacity; }
		}

		public int[] oids
		{
			get
			{
				int[] oids = new int[_storages.Count];
				_storages.Keys.CopyTo(oids, 0);
				return oids;
			}
		}

		private long _value;
		private long _capacity;
		private Dictionary<int, LibraryItem> _storages;
	}

	private Dictionary<string, ProductHolder> _productHolders;
	private bool _isSimulationStarted;

	public void Reset()
	{
		// Clears all products but keeps the started flag as it was.
		_productHolders.Clear();
	}

	public void OnCreate()
	{
		_productHolders = new Dictionary<string, ProductHolder>();
		_isSimulationStarted = false;
	}

	public void OnSimulationStart()
	{
		if (!_isSimulationStarted)
		{
			foreach (KeyValuePair<string, ProductHolder> pair in _productHolders)
			{
				RefreshStoragesVisual(pair.Value);
			}

			_isSimulationStarted = true;
		}
	}

	public void OnSimulationStop()
	{
		_isSimulationStarted = false;
	}

	public void RefreshStorageByOid(int oid, LibraryItem libraryItem)
	{
		string productId = libraryItem.storage.productId;
		// Items without a product id are ignored.
		if (!string.IsNullOrEmpty(productId))
		{
			ProductHolder productHolder = null;
			if (!_productHolders.ContainsKey(productId))
			{
				productHolder = new ProductHolder();
				_productHolders.Add(productId, productHolder);
			}
			else
			{
				productHolder = _productHolders[productId];
			}

			productHolder.RefreshStorageByOid(oid, libraryItem);

			if (_isSimulationStarted)
			{
				RefreshStoragesVisual(productHolder);
			}
		}
	}

	public void RefreshStoragesOccupancy(string productId, long value)
	{
		if (!string.IsNullOrEmpty(productId))
		{
			ProductHolder productHolder = null;
			if (!_productHolders.ContainsKey(productId))
			{
				productHolder = new ProductHolder();
				_productHolders.Add(productId, productHolder);
			}
			else
			{
				productHolder = _productHolders[productId];
			}

			productHolder.RefreshOccupancy(value);

			if (_isSimulationStarted)
			{
				RefreshStoragesVisual(productHolder);
			}
		}
	}

	public long GetTotalCapacityForProduct(string productId)
	{
		if (!string.IsNullOrEmpty(productId))
		{
			if (_productHolders.ContainsKey(productId))
			{
				ProductHolder productHolder = _productHolders[productId];
				return productHolder.capacity;
			}
		}

		return 0;
	}

	private void RefreshStoragesVisual(ProductHolder holder)
	{
		if (HandlerStorageOccupancyChanged != null)
		{
			// Example: value 50 with capacity 200 gives 0.25, and 300 gives 1.5 clamped to 1; with
			// capacity 0 a positive value clamps to 1, while 0 gives NaN, which the clamp lets
			// through. Every oid of the product receives the same factor.
			float factor = (float)holder.value/(float)holder.capacity;
			factor = factor > 1.0f ? 1.0f : (factor < 0 ? 0 : factor);
			foreach (int oid in holder.oids)
			{
				HandlerStorageOccupancyChanged.Invoke(oid, factor);
			}
		}
	}
}
