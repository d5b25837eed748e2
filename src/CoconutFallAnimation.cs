using System.Collections;
using UnityEngine;

/// <summary>
/// Drops the coconut from its tree when tapped, and after a while puts it back where it hung.
/// Taps while it is down are ignored.
/// </summary>
public class CoconutFallAnimation : MonoBehaviour
{
	[SerializeField] private float m_fallDistance = 20f;
	[SerializeField] private float m_fallTime = 0.6f;
	[SerializeField] private float m_restTime = 3f;
	[SerializeField] private float m_returnTime = 0.5f;
	private Vector3 m_startPosition;
	private bool m_isAnimating = false;

	void Start()
	{
		m_startPosition = transform.position;
	}

	public void OnTouch()
	{
		if (m_isAnimating)
		{
			return;
		}

		m_isAnimating = true;
		StartCoroutine(Fall());
	}

	private IEnumerator Fall()
	{
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash("position", m_startPosition + Vector3.down * m_fallDistance, "time", m_fallTime, "easetype", iTweenCustom.EaseType.easeInQuad));
		yield return new WaitForSeconds(m_fallTime + m_restTime);

		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash("position", m_startPosition, "time", m_returnTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		yield return new WaitForSeconds(m_returnTime);

		m_isAnimating = false;
	}
}
