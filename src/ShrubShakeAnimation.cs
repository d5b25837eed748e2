using UnityEngine;

/// <summary>
/// Shakes the shrub in place when tapped. Taps during a shake are ignored.
/// </summary>
public class ShrubShakeAnimation : MonoBehaviour
{
	[SerializeField] private float m_shakeAmount = 0.5f;
	[SerializeField] private float m_shakeTime = 0.5f;
	private bool m_isAnimating = false;

	public void OnTouch()
	{
		if (m_isAnimating)
		{
			return;
		}

		m_isAnimating = true;
		iTweenCustom.ShakePosition(gameObject, iTweenCustom.Hash(
			"x", m_shakeAmount,
			"z", m_shakeAmount,
			"time", m_shakeTime,
			"oncomplete", "OnShakeComplete",
			"oncompletetarget", gameObject
		));
	}

	/// <summary>
	/// Reached by name from the shake tween's oncomplete, so keep the method name.
	/// </summary>
	private void OnShakeComplete()
	{
		m_isAnimating = false;
	}
}
