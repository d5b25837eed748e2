/*
 * Runs the in-game overlay: the pause icon, a settings button that opens the pause prompt, and an
 * avatar button that opens the child list and stops time. Most of the code loads a child's avatar
 * picture from bytes held by UserDataManager. It scales the picture so its shorter side matches
 * the frame, and falls back to the scene's default sprite when there are no bytes. When a URL has
 * no bytes yet, a coroutine polls once a second and reloads the avatar when they arrive. The scene
 * objects it uses are looked up once in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameUICanvas : MonoBehaviour
{
	#region EDITOR VARIABLES
	[SerializeField]
	private CanvasGroup m_gamePauseIconCanvas;
	[SerializeField]
	private GameObject m_avatarObj;
	[SerializeField]
	private GameObject m_avatarPatternObj;
	[SerializeField]
	private Image m_settingFillImg;
	[SerializeField]
	private Image m_avatarFillImg;
	[SerializeField]
	private TouchableImageFillUI m_settingImg;
	[SerializeField]
	private TouchableImageFillUI m_avatarImg;
	#endregion


	#region PRIVATE VARIABLES
	private PanelInGameUIPrompt m_inGameUIPrompt;
	private UserDataManager m_userDataManager;
	#endregion

	#region RESOURCES
	private Sprite m_defaulSprite;
	#endregion

	#region ZUGTEST VARIABLES
	private RenterelInterface m_interface;
	#endregion

	#region DEBUG
	private bool m_bIsValue = false;
	private bool m_bIsDownloadingAvatar = false;
	private string m_strAvatarURL = string.Empty;
	#endregion

	void Awake()
	{
		ShowInGameIcons(true);
		m_inGameUIPrompt = FindObjectOfType<PanelInGameUIPrompt>();

		m_userDataManager = FindObjectOfType<UserDataManager>();

		// renterel test
		m_interface = FindObjectOfType<RenterelInterface>();

		// load default avatar
		Image t_avatarImage = m_avatarObj.GetComponent<Image>();
		// The sprite placed in the scene becomes the fallback, and LoadAvatarByURL never destroys
		// this one when it swaps sprites.
		m_defaulSprite = t_avatarImage.sprite;

		m_settingImg.SetCallbackAction(OnClickSettings);
		m_avatarImg.SetCallbackAction(OnClickAvatar);
	}

	public void ShowInGameIcons(bool p_bIsActive)
	{
		m_gamePauseIconCanvas.gameObject.SetActive(p_bIsActive);
	}

	public void OnClickSettings()
	{
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		m_inGameUIPrompt.OnGamePauseBtnClick();
		m_inGameUIPrompt.Show();
	}

	public void OnClickAvatar()
	{
		m_interface.OnClickChildList();
		Time.timeScale = 0f;
	}

	public void LoadAvatar(string p_strChildID)
	{
		Image t_avatarImage = m_avatarObj.GetComponent<Image>();

		byte[] byteImage = m_userDataManager.GetChildAvatarByID(p_strChildID);
		// m_bIsValue is flipped only by DebugDownloadAvatar. While it is false, this shows the
		// default sprite at 110 by 110 whatever the bytes are.
		if(m_bIsValue)
		{
			Texture2D a_texture = new Texture2D(1,1);
			a_texture.LoadImage(byteImage);
			Utils.Log("Avatar Loaded");

			// fit avatar on rect width
			RectTransform t_avatarPatternTransform = m_avatarPatternObj.transform.GetComponent<RectTransform>();
			Rect t_targetRect = t_avatarPatternTransform.rect;

			float t_yAxis = 0;
			// Scales so the texture's shorter side fills the matching side of the pattern rect.
			// For a 200 by 200 rect, a 100 by 150 texture gets factor 2 and becomes 200 by 300. A
			// 300 by 100 texture also gets factor 2 and becomes 600 by 200. Square textures take
			// the height branch.
			if(a_texture.width < a_texture.height)
			{
				t_yAxis = t_targetRect.width / a_texture.width;
			}
			else
			{
				t_yAxis = t_targetRect.height / a_texture.height;
			}
			float t_ratioX = t_yAxis * a_texture.width;
			float t_ratioY = t_yAxis * a_texture.height;
			Sprite t_avatarSpr = Sprite.Create(a_texture, new Rect(0,0,a_texture.width,a_texture.height), new Vector2(0.5f,0.5f));
			t_avatarImage.sprite = t_avatarSpr;

			RectTransform t_avatarTransform = m_avatarObj.transform.GetComponent<RectTransform>();
			Rect t_avatarRect = t_avatarTransform.rect;
			t_avatarRect.width = t_ratioX;
			t_avatarRect.height = t_ratioY;
			m_avatarObj.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(t_ratioX, t_ratioY);
		}
		else
		{
			Utils.Log("Default Loaded");
			t_avatarImage.sprite = m_defaulSprite;
			m_avatarObj.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(110,110);
		}
	}

	public void LoadAvatarByURL(string p_strChildAvatarURL)
	{
		Image t_avatarImage = m_avatarObj.GetComponent<Image>();
		// Each load below makes a new texture and sprite, so the previous ones are released.
		if(t_avatarImage.sprite != null && t_avatarImage.sprite != m_defaulSprite)
		{
			Destroy(t_avatarImage.sprite.texture);
			Destroy(t_avatarImage.sprite);
		}

		byte[] byteImage = null;
		if(!string.IsNullOrEmpty(p_strChildAvatarURL))
		{
			// The URL is stored only when it is non-empty, so CheckAvatarDownload polls the latest
			// real URL.
			m_strAvatarURL = p_strChildAvatarURL;
			byteImage = m_userDataManager.GetChildAvatarByURL(p_strChildAvatarURL);
		}

		// An empty buffer is no image, so it takes the default path below.
		if(byteImage != null && byteImage.Length > 0)
		{
			Utils.Log("=================== AVATAR SIZE : " + byteImage.Length);
			Texture2D a_texture = new Texture2D(1,1);
			a_texture.LoadImage(byteImage);
			Utils.Log("Avatar Loaded");

			// fit avatar on rect width
			RectTransform t_avatarPatternTransform = m_avatarPatternObj.transform.GetComponent<RectTransform>();
			Rect t_targetRect = t_avatarPatternTransform.rect;

			float t_yAxis = 0;
			if(a_texture.width < a_texture.height)
			{
				t_yAxis = t_targetRect.width / a_texture.width;
			}
			else
			{
				t_yAxis = t_targetRect.height / a_texture.height;
			}
			float t_ratioX = t_yAxis * a_texture.width;
			float t_ratioY = t_yAxis * a_texture.height;

			Sprite t_avatarSpr = Sprite.Create(a_texture, new Rect(0,0,a_texture.width,a_texture.height), new Vector2(0.5f,0.5f));
			t_avatarImage.sprite = t_avatarSpr;

			RectTransform t_avatarTransform = m_avatarObj.transform.GetComponent<RectTransform>();
			Rect t_avatarRect = t_avatarTransform.rect;
			t_avatarRect.width = t_ratioX;
			t_avatarRect.height = t_ratioY;
			m_avatarObj.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(t_ratioX, t_ratioY);

			// The selected child is recorded by URL only after its picture loads. The default path
			// records an empty string instead.
			m_userDataManager.SetChildSelected(p_strChildAvatarURL);
		}
		else
		{
			Utils.Log("2 Default Loaded");
			t_avatarImage.sprite = m_defaulSprite;
			m_avatarObj.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(110,110);
			m_userDataManager.SetChildSelected(string.Empty);

			// Any poll for an earlier child stops; only a child with a URL starts a new one.
			StopCoroutine("CheckAvatarDownload");
			if(!string.IsNullOrEmpty(p_strChildAvatarURL))
			{
				StartCoroutine("CheckAvatarDownload");
			}
		}
		
	}

	IEnumerator CheckAvatarDownload()
	{
		Utils.Log("CheckAvatarDownload :: called");
		int iTimeout = 0;
		byte[] byteImage = null;
		// Polls once a second until bytes arrive or the connection is lost. An empty array also
		// ends the loop, but it does not trigger a reload.
		while (byteImage == null && Utilities.HasInternetConnection()) 
		{
		    iTimeout++;
		    byteImage = m_userDataManager.GetChildAvatarByURL(m_strAvatarURL);
		    yield return new WaitForSeconds(1f);
		}
		StopCoroutine("CheckAvatarDownload");
		if(byteImage != null && byteImage.Length > 0)
		{
			Utils.Log("LoadAvatarByURL :: called ");
			// Re-entering LoadAvatarByURL, now with bytes present, takes the image path. That path
			// replaces the sprite and records the selected child.
			LoadAvatarByURL(m_strAvatarURL);
		}
	}

	IEnumerator DebugDownloadAvatar()
	{
		m_bIsDownloadingAvatar = true;
		Utils.Log("DebugDownloadAvatar called");
		// Each run toggles between downloading a picture, stored under ID 1, and showing the
		// default. It then loads ID 1 in both cases.
		m_bIsValue = !m_bIsValue;
		string url = "https://assets.example/images/1477482861100_file.jpeg";

		if(m_bIsValue)
		{
			WWW www = new WWW(url);
			yield return www;
			Utils.Log("Download complete");
			StopCoroutine("DebugDownloadAvatar");
			m_userDataManager.AddChildAvatarWithID(www.bytes, "1");
		}
		else
		{
			Utils.Log("default will be load");
		}
		m_bIsDownloadingAvatar = false;
		LoadAvatar("1");
	}

	void TestContentSize()
	{
		string avatarURL = "https://assets.example/18fae12b-d052-4f9f-9435-ac269edd3c8f.jpg";
		System.Net.WebRequest req = System.Net.WebRequest.Create(avatarURL);
		// A HEAD request fetches only headers, so the size is read from Content-Length without
		// downloading the image. GetResponse blocks until the reply arrives.
		req.Method = "HEAD";
		using (System.Net.WebResponse resp = req.GetResponse())
		{
			int contentLength;
			if (int.TryParse(resp.Headers.Get("Content-Length"), out contentLength))
			{
			    Utils.Log("============================ Size: " + contentLength);
			}
		}
	}
}
