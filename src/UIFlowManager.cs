using System;
using UnityEngine;

/// <summary>
/// Hands the UI panels' events on to the game, and switches the in-game UI between the tutorial
/// and the main game. The main menu's Resume raises m_onIngameEvent; the in-game prompt's back
/// button and blocker raise m_onBackEvent and the blocker events.
/// </summary>
public class UIFlowManager : MonoBehaviour
{
	#region events
	public Action m_onIngameEvent;
	public Action m_onBackEvent;
	public Action m_onReconnect;
	public Action m_onLostLetters;
	public Action m_onBlockerActivate;
	public Action m_onBlockerDeactivate;
	public Action m_onResumeEvent;
	#endregion

	#region references
	[SerializeField] private PanelSDKMainMenuLogin m_panelLogin;
	[SerializeField] private PanelInGameUIPrompt m_panelInGameUIPrompt;
	#endregion

	#region MonoBehaviour
	/// <summary>
	/// Subscribes in Awake so the hand-on works before any Start. The Actions are read at call
	/// time, since listeners (MainGameManager.InitDelegates) are added later, in Start.
	/// </summary>
	void Awake()
	{
		m_panelLogin.m_onResumeEvent += OnPanelResume;
		m_panelInGameUIPrompt.m_onBackButton += OnPanelBack;
		m_panelInGameUIPrompt.m_onBlockerActivate += OnPanelBlockerActivate;
		m_panelInGameUIPrompt.m_onBlockerDeactivate += OnPanelBlockerDeactivate;
	}

	void OnDestroy()
	{
		m_panelLogin.m_onResumeEvent -= OnPanelResume;
		m_panelInGameUIPrompt.m_onBackButton -= OnPanelBack;
		m_panelInGameUIPrompt.m_onBlockerActivate -= OnPanelBlockerActivate;
		m_panelInGameUIPrompt.m_onBlockerDeactivate -= OnPanelBlockerDeactivate;
	}
	#endregion

	#region panel callbacks
	private void OnPanelResume()
	{
		Utils.Log("UIFlowManager: resume pressed, starting game.");
		if (m_onIngameEvent != null)
		{
			m_onIngameEvent();
		}
	}

	private void OnPanelBack()
	{
		Utils.Log("UIFlowManager: back to main menu.");
		if (m_onBackEvent != null)
		{
			m_onBackEvent();
		}
	}

	private void OnPanelBlockerActivate()
	{
		if (m_onBlockerActivate != null)
		{
			m_onBlockerActivate();
		}
	}

	private void OnPanelBlockerDeactivate()
	{
		if (m_onBlockerDeactivate != null)
		{
			m_onBlockerDeactivate();
		}
	}
	#endregion

	#region public methods
	/// <summary>
	/// Marks p_step (1 to 3) as the current curriculum step on the in-game prompt.
	/// </summary>
	public void SetStepButtonActive(int p_step)
	{
		m_panelInGameUIPrompt.SetCurrentStepButtonActive(p_step);
	}

	/// <summary>
	/// Shows the in-game UI with the step buttons allowed.
	/// </summary>
	public void TransitionToMainGame()
	{
		DashboardCanvasManager.instance.ShowInGameUI(true);
		m_panelInGameUIPrompt.EnableStepButtons(true);
	}

	/// <summary>
	/// Shows the in-game UI without the step buttons, which do not apply in the tutorial.
	/// </summary>
	public void TransitionToTutorial()
	{
		DashboardCanvasManager.instance.ShowInGameUI(true);
		m_panelInGameUIPrompt.EnableStepButtons(false);
	}
	#endregion
}
