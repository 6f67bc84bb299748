/*
 * One friend tile in the send-mana window, showing a level label and an avatar downloaded from a
 * URL, or a default sprite when the URL is empty. Downloads larger than 100 pixels on a side are
 * resized on the GPU before becoming a sprite.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Gui.SendMana
{
	public class SendManaPanelItem : MonoBehaviour
	{
		private const int AVA_SIZE = 100;

		[SerializeField]
		private Image _image;
		
		[SerializeField]
		private Text _textCount;

		private string _level;
		
		public string Level
		{
			get
			{
				return this._level;
			}
			set
			{
				this._level = value;
				this._textCount.text = this._level;
			}
		}
		
		public string AvatarUrl
		{
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					base.StartCoroutine(this.FetchProfilePic(value));
				}
				else
				{
					this._image.sprite = Singleton<SerializedSpritesList>.Instance.DefaultUserAvatar;
				}
			}
		}
		
		private IEnumerator FetchProfilePic(string url)
		{
			WWW www = new WWW(url);
			yield return www;
			Texture2D texture = www.texture;
			www.Dispose();
			// Both sides go to 100 whatever the ratio, e.g. 200x50 becomes 100x100; the original
			// is destroyed to free its memory.
			if (texture.width > AVA_SIZE || texture.height > AVA_SIZE)
			{
				Texture2D scaled = ScaleTexture(texture, AVA_SIZE, AVA_SIZE);
				Destroy(texture);
				texture = scaled;
			}
			this._image.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			yield break;
		}

		private static Texture2D ScaleTexture(Texture2D source, int width, int height)
		{
			RenderTexture rt = RenderTexture.GetTemporary(width, height);
			// ReadPixels reads from the active render texture, so it is switched to the temporary
			// one and restored afterwards.
			RenderTexture previous = RenderTexture.active;
			Graphics.Blit(source, rt);
			RenderTexture.active = rt;
			Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
			result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
			result.Apply();
			RenderTexture.active = previous;
			RenderTexture.ReleaseTemporary(rt);
			return result;
		}
	}
}
