/*
 * On Awake, sets a UI Text to the localized string for _textId, falling back to the Text on the
 * same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Localization
{
	public class LocalizedText : MonoBehaviour
	{
		[SerializeField] private Text _text;
		[SerializeField] private string _textId;
		
		void Awake()
		{
			if( _text == null )
			{
				_text = GetComponent<Text>();
			}
			
			if( _text != null && _textId != null )
			{
				_text.text = Strings.Get( _textId );
			}
		}
	}
}
