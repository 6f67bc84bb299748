using UnityEngine;

namespace GUI
{
	/*
	 * This component is used to hold objects, that belongs to it.
	 * The goal to set/remove those objects to parent
	 */
	public class WindowsContainer : MonoBehaviour
	{
		[SerializeField]
		private Transform _container;
		[SerializeField]
		private Transform _cache;

		/// <summary>
		/// Active windows go under Container; Cache holds pooled ones that are not shown.
		/// </summary>
		public Transform Container
		{
			get { return _container; }
		}

		public Transform Cache
		{
			get { return _cache; }
		}
	}
}
