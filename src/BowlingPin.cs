/*
 * Drives one bowling pin through a cycle. It sinks each frame until it lands on the lane, takes
 * pushes from the ball or other pins, and, once outside code marks it down, waits and then snaps
 * back frozen to its starting pose. Awake captures that pose, Freeze restores it and makes the
 * body kinematic, and Reset releases the pin to drop again.
 */
using UnityEngine;
using System;
using System.Collections;

public class BowlingPin : MonoBehaviour 
{
	// References
	private Vector3 m_initialPosition;
	private Quaternion m_initialRotation;
	private int m_pinIndex;

	private bool m_isDown;
	private bool m_isPositioning = true;

	private Rigidbody m_rigidBody;
	private Action<Collision> m_chainCollision;

	private Renderer[] m_renderers;

	[SerializeField]
	private AudioSource m_resetSfx;

	[SerializeField]
	private AudioSource m_onHitSfx;

	[SerializeField]
	private AudioSource m_onMockSfx;

	[SerializeField]
	private Animator m_animator;

	private float m_timeUntilDispose = 3f;

	private void Awake() 
	{
		// The pose is captured once, as world values, and every Freeze returns to it, so the pin
		// must already sit in its rack spot when Awake runs.
		m_initialPosition = transform.position;
		m_initialRotation = transform.rotation;

		m_rigidBody = GetComponent<Rigidbody>();
		if(m_renderers == null){
			m_renderers = GetComponentsInChildren<Renderer>();
		}

		if(m_animator == null)
		{
			m_animator = GetComponent<Animator>();
		}
    }

    private void Update()
    {
    	if(Time.timeScale != 0f)
    	{
	    	// Lowers the pin 0.1 units per rendered frame in its own local space while unpaused.
	    	// After Freeze the body is kinematic, so nothing moves until Reset clears that flag.
	    	if(m_isPositioning && !m_isDown && !m_rigidBody.isKinematic)
			{
				transform.Translate(0f, -0.1f, 0f);

			}
    	}

		if(m_isDown)
		{
    		// Once outside code marks the pin down, this schedules Freeze after m_timeUntilDispose
    		// seconds (3 by default). Reset cancels pending ones with StopAllCoroutines.
    		StartCoroutine(ResetToInitialPositionAfterWait(m_timeUntilDispose));
		}
    }

    private void OnDestroy() 
    {
    	m_chainCollision = null;
    }

    public void OnCollisionEnter(Collision collision)
	{
		GameObject hitObj = collision.gameObject;

		// A negative index makes the pin ignore all collisions. Because this returns before the
		// last line, the index stays negative until SetIndex changes it.
		if(m_pinIndex < 0){
			return;
		}

		if(hitObj.name.Equals("BowlingLane"))
		{
			if(m_isPositioning)
			{
				m_isPositioning = false;
				Show();
			}
		}

		if(hitObj.tag.Equals("BowlingBall") || (hitObj.tag.Equals("BowlingPin") && !m_isDown))
		{
			m_onHitSfx.Play();
			float force = 2500;
			// The push points from the pin's origin toward the contact point, tilted upward: a
			// contact straight along +x gives (1, 1, 0) times 2500.
			Vector3 dir = collision.contacts[0].point - transform.position;
			dir = dir.normalized;
			// The push is applied as an acceleration, as at mass 1, because a force is applied at
			// the next physics step with the mass then set (100).
			GetComponent<Rigidbody>().mass = 1;
			GetComponent<Rigidbody>().AddForce((dir + Vector3.up) * force, ForceMode.Acceleration);
			GetComponent<Rigidbody>().mass = 100;
		}

		if(m_chainCollision != null)
		{
			m_chainCollision(collision);
		}
		// After any collision that passes the index check, the index given by SetIndex is
		// overwritten with 0.
		m_pinIndex = 0;
	}

	public void OnHit()
	{
		m_animator.SetTrigger("OnHit");
	}

	public void OnTouch()
	{
		m_onMockSfx.Play();
		m_animator.SetTrigger("OnTouch");
	}

	public void SetIsDown(bool p_isDown)
	{
		this.m_isDown = p_isDown;
	}

	public bool GetIsDown()
	{
		return m_isDown;
	}

	public void AddChainCollisionCallback(Action<Collision> p_callback)
	{
		// Uses +=, so adding the same callback twice runs it twice. Freeze drops every callback,
		// so they must be added again after each freeze.
		m_chainCollision += p_callback;
	}

	IEnumerator ResetToInitialPositionAfterWait(float p_duration)
	{
		yield return new WaitForSeconds(p_duration);
		Freeze();
	}

	public Vector3 GetInitialPosition()
	{
		return m_initialPosition;
	}

	public void SetIndex(int p_index)
	{
		m_pinIndex = p_index;
	}

	public int GetIndex()
	{
		return m_pinIndex;
	}

	public void Reset()
	{
		m_isDown = false;
		m_rigidBody.isKinematic = false;
		m_isPositioning = true;
		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.angularVelocity = Vector3.zero;
		StopAllCoroutines();
		
		m_resetSfx.Play();
		m_animator.SetTrigger("OnReset");
	}

	public void Freeze()
	{
		Show();
		transform.position = m_initialPosition;
		transform.rotation = m_initialRotation;
		m_rigidBody.velocity = Vector3.zero;
		m_rigidBody.angularVelocity = Vector3.zero;
		m_rigidBody.isKinematic = true;
		m_isPositioning = true;
		m_isDown = false;
		m_chainCollision = null;
		m_animator.SetTrigger("OnReset");
	}

	private void Hide()
	{
		for(int i = 0; i < m_renderers.Length; i++)
		{
			m_renderers[i].enabled = false;
		}
	}

	private void Show()
	{
		for(int i = 0; i < m_renderers.Length; i++)
		{
			m_renderers[i].enabled = true;
		}
	}
}
