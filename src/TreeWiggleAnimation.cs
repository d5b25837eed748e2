using System.Collections;
using UnityEngine;

/// <summary>
/// Wiggles the palm tree around z when tapped: a tilt one way, twice as far back, then back to
/// rest. Taps during a wiggle are ignored.
/// </summary>
public class TreeWiggleAnimation : MonoBehaviour
{
	/// <summary>
	/// Tilt in revolutions, as iTween's RotateBy counts it (0.01 is 3.6 degrees).
	/// </summary>
	[SerializeField] private float m_wiggleAmount = 0.01f;
	[SerializeField] private float m_wiggleTime = 0.25f;
	private bool m_isAnimating = false;

	public void OnTouch()
	{
		if (m_isAnimating)
		{
			return;
		}

		m_isAnimating = true;
		StartCoroutine(Wiggle());
	}

	private IEnumerator Wiggle()
	{
		iTweenCustom.RotateBy(gameObject, iTweenCustom.Hash("z", m_wiggleAmount, "time", m_wiggleTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		yield return new WaitForSeconds(m_wiggleTime);

		iTweenCustom.RotateBy(gameObject, iTweenCustom.Hash("z", -2f * m_wiggleAmount, "time", 2f * m_wiggleTime, "easetype", iTweenCustom.EaseType.easeInOutSine));
		yield return new WaitForSeconds(2f * m_wiggleTime);

		iTweenCustom.RotateBy(gameObject, iTweenCustom.Hash("z", m_wiggleAmount, "time", m_wiggleTime, "easetype", iTweenCustom.EaseType.easeInSine));
		yield return new WaitForSeconds(m_wiggleTime);

		m_isAnimating = false;
	}
}
