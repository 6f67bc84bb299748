/*
 * Pushes a serialized radius into the image material's "_Radius" property every frame, also in
 * edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GUI
{
	[ExecuteInEditMode]
	public class Vignette : MonoBehaviour
	{
		[SerializeField] private Image _image;
		[SerializeField, Range(-0.2f, 1f)] private float _radius;

		private void Awake ()
		{
			// Copies the material so that changing the radius affects only this image, not the
			// shared asset.
			_image.material = new Material (_image.material);
		}

		private void Update ()
		{
			if (_image != null)
			{
				_image.material.SetFloat ("_Radius", _radius);
			}
		}

		public float Radius
		{
			get
			{
				return _radius;
			}
			set
			{
				_radius = value;
			}
		}
	}
}
