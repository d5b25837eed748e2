using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;


/// <summary>
/// Word image canvas.
/// </summary>
public class WordImageCanvas : MonoBehaviour 
{
	#region UI Members

	/// <summary>
	/// The reference to our word image canvas.
	/// </summary>
	[SerializeField] private CanvasGroup m_wordImageCanvas;

	/// <summary>
	/// The reference to our blocker canvas.
	/// </summary>
	[SerializeField] private CanvasGroup m_blockerCanvas;

	/// <summary>
	/// The word image to be displayed.
	/// </summary> 
	[SerializeField] private Image m_wordImage;

	/// <summary>
	/// The word text to be displayed.
	/// </summary>
	[SerializeField] private Text m_wordText;

	/// <summary>
	/// The continue button.
	/// </summary>
	[SerializeField] private Button m_continueButton;

	#endregion
	
	void Start () 
	{
		
	}
	
	public void OpenWordImageCanvas(string p_word)
	{
		//Load Correct Image Asset
		StartCoroutine(LoadStreamingAsset(p_word));
		
		ShowWordText(p_word);

		// add continue button
		ShowContinueButton();
	}

	public void CloseWordImageCanvas()
	{
		HideAllCanvas();
	}
	
	private IEnumerator LoadStreamingAsset(string p_fileName)
	{
		#region Copied From Texture Loader 
		// Image files are looked up as "Word Images/<word>.jpg" under StreamingAssets, so the word
		// must match the file name exactly. A plain file path (desktop, iOS) needs the file scheme.
		string path = Path.Combine(Application.streamingAssetsPath, "Word Images/" + p_fileName + ".jpg");
		WWW www = new WWW(path.Contains("://") ? path : "file://" + path);
		
		Utils.LogError(www.url);
		while (!www.isDone)
		{
			yield return null;
		}
		
		if (!string.IsNullOrEmpty(www.error))
		{
			Utils.LogError(www.error);
			// On a load error the image is cleared, but the canvas below still opens showing the
			// word text.
			m_wordImage.sprite = null;
		}
		else
		{
			Texture texture = www.texture;
			// The texture must be a Texture2D; otherwise the cast gives null and Sprite.Create
			// fails.
			Sprite sprite = Sprite.Create(texture as Texture2D, new Rect(0,0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			m_wordImage.sprite = sprite;
		}
		www.Dispose();
		#endregion
		
		// The canvas shows only once loading finishes, so the text and button are set while it is
		// still hidden.
		m_wordImageCanvas.gameObject.SetActive(true);
		m_blockerCanvas.gameObject.SetActive(true);
		
		yield return 0;
	}
	
	private void ShowWordText(string p_word)
	{
		string colorCodedStringName = string.Empty;
		for (int i=0; i < p_word.Length; i++)
		{
			// Consonants are purple and vowels orange; each Color and its hex string must be kept
			// matching.
			Color letterColor = new Color(0.643137f,0.407843f,0.8f,1f);
			string colorHexString = "A468CCFF";
			string letter = p_word[i].ToString().ToUpper();
			if (Alphabet.IsVowel(p_word[i]))
			{
				letterColor = new Color(0.968627f,0.682352f,0.1764706f,1f);
				colorHexString = "F7AE2DFF";
			}
			// Each letter is wrapped in a rich text color tag, so "cat" turns into three uppercase
			// tagged letters.
			colorCodedStringName += "<color=#" + colorHexString + ">"+ letter +"</color>";
		}

		m_wordText.text = colorCodedStringName;
	}

	private void ShowContinueButton()
	{
		// Any earlier wait and pulse tween are stopped so reopening never stacks animations.
		m_continueButton.gameObject.SetActive(false);
		StopCoroutine("StartButtonAnim");
		
		iTweenCustom.Stop(m_continueButton.gameObject);
		StartCoroutine("StartButtonAnim");
	}
	
	private IEnumerator StartButtonAnim()
	{
		yield return new WaitForSeconds(1.5f);
		
		// Set scale to be visible
		m_continueButton.gameObject.transform.localScale = Vector3.one;
		m_continueButton.gameObject.SetActive(true);
		
		// Ping pong scaling by 1.2 makes the button pulse until its tween is stopped.
		iTweenCustom.ScaleBy(m_continueButton.gameObject, iTweenCustom.Hash(
			"name", "ButtonAnim", 
			"easetype", iTweenCustom.EaseType.easeOutSine,
			"looptype", iTweenCustom.LoopType.pingPong, 
			"x", 1.2f,
			"y", 1.2f, 
			"time", 0.5f));
	}
	
	public void OnContinueButtonTapped() 
	{
		HideAllCanvas();
		FindObjectOfType<MainGameManager>().finishedEndWordAnimation(string.Empty);
	}

	private void HideAllCanvas() 
	{
		m_wordImageCanvas.gameObject.SetActive(false);
		m_blockerCanvas.gameObject.SetActive(false);
	
		// Stops a pending load or button wait, so a closed canvas is not opened again by them.
		StopAllCoroutines();
	}
}
