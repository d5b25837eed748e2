using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Hold to fill button: holding scales the border in, the fill then grows, and the callback fires
/// only once the fill is full.
/// </summary>
public class TouchableImageFillUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	#region Private Members

	/// <summary>
	/// Reference to our fill image.
	/// </summary>
	[SerializeField] private Image m_fillImage;

	/// <summary>
	/// Reference to our border image.
	/// </summary>
	[SerializeField] private Image m_borderImage;

	/// <summary>
	/// Bool describing if were still touching 
	/// </summary>
	private bool m_bIsTouching;

	/// <summary>
	/// Bool describing if the border is shown 
	/// </summary>
	private bool m_bIsBorderEnable;

	/// <summary>
	/// Callback given to us after all the fill circle animation is done.
	/// </summary>
	private Action m_callback;

	#endregion

	void Start() 
	{
		m_fillImage.fillAmount = 0;
	}

	/// <summary>
	/// The border starts at zero scale so Update can scale it in on the first touch.
	/// </summary>
	void Awake()
	{
		// Scale main icon to zero. If there is a border.
		if (m_borderImage != null)
			m_borderImage.gameObject.transform.localScale = Vector3.zero;
	}

	void Update() 
	{
		// The border scales in once per touch; the fill starts when that tween completes.
		if (!m_bIsBorderEnable && m_bIsTouching)
		{
			Showborder(true);
		}
	}

	/// <summary>
	/// Sets the callback action.
	/// </summary>
	/// <param name="p_callback">P callback.</param>
	public void SetCallbackAction(Action p_callback = null)
	{
		m_callback = p_callback;
	}

	/// <summary>
	/// Showborder fill circle around button.
	/// </summary>
	/// <param name="p_bIsVisible">If set to <c>true</c> p is visible.</param>
	public void Showborder(bool p_bIsVisible)
	{
		m_bIsBorderEnable = p_bIsVisible;

		// A button without a border has nothing to scale.
		if (m_borderImage == null)
			return;

		if (p_bIsVisible)
		{
			// The border's tween calls ShowborderCallback by name on this object when it
			// completes.
			iTweenCustom.ScaleTo(m_borderImage.gameObject, iTweenCustom.Hash(
				"scale", Vector3.one,
				"time", 0.15f,
				"isLocal", true, 
				"easetype", iTweenCustom.EaseType.easeInOutCirc,
				"oncompletetarget", gameObject, 
				"oncomplete", "ShowborderCallback"));
		}
		else
		{
			iTweenCustom.ScaleTo(m_borderImage.gameObject, iTweenCustom.Hash(
			"scale", Vector3.zero,
			"time", 0.15f,
			"isLocal", true, 
			"easetype", iTweenCustom.EaseType.easeOutCirc));
		}	
	}

	/// <summary>
	/// Starts the fill animation once the border has scaled in.
	/// </summary>
	private void ShowborderCallback()
	{
		// Started by name so OnPointerUp can stop it with the string overload.
		StartCoroutine("fillAnimation");
	}

	/// <summary>
	/// Fill circle around button over time.
	/// </summary>
	IEnumerator fillAnimation() 
	{
		if (m_bIsTouching) 
		{
			// The loop waits for an exact 1; fillAmount is clamped to 0..1, so twenty steps of
			// 0.05 reach it, about 20 frames at 0.01 s each.
			while (m_fillImage.fillAmount != 1)
			{
				yield return new WaitForSeconds (0.01f);
				m_fillImage.fillAmount += 0.05f;
			}
			
			// With no callback set, a full fill just stays full until release.
			if (m_callback != null && m_fillImage.fillAmount == 1)
			{
				StopCoroutine("fillAnimation");
				m_callback();
				// The button resets 0.5 s after firing, even if the finger is still down.
				Invoke("ForceClose", 0.5f);
			}
		} 
		else 
		{
			m_fillImage.fillAmount = 0;
			Showborder(false);
		}
	}	

	private void ForceClose() 
	{
		m_fillImage.fillAmount = 0;
		
		if (m_borderImage != null)
		iTweenCustom.ScaleTo(m_borderImage.gameObject, iTweenCustom.Hash(
		"scale", Vector3.zero,
		"time", 0.15f,
		"isLocal", true, 
		"easetype", iTweenCustom.EaseType.easeOutCirc));
	}

	/// <summary>
	/// What happens when we let go.
	/// </summary>
	/// <param name="eventData">Pointer event data.</param>
	public virtual void OnPointerUp(PointerEventData eventData)
	{
		m_bIsTouching = false;
		// Letting go early stops the fill and clears it, so the callback never fires for a short
		// press.
		m_fillImage.fillAmount = 0;
		StopCoroutine("fillAnimation");
		Showborder(false);
	}

	/// <summary>
	/// Whats happens when we start pressing.
	/// </summary>
	/// <param name="eventData">Pointer event data.</param>
	public virtual void OnPointerDown(PointerEventData eventData)
	{
		m_bIsTouching = true;
		// If did not set to scale border up to original position then just scale 
		if (m_borderImage == null)
			StartCoroutine("fillAnimation");
	}
}
