using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Pause menu panel; each button resets the about and manage panels, sets the lock screen and
/// auto-continue flags, then hands off to the interface.
/// </summary>
public class PanelSDKMainMenuLogin : MonoBehaviour 
{
	/// <summary>
	/// Reference to account controller. Lets us do some account managing here if needed.
	/// </summary>
	private AccountController m_accountController;

	/// <summary>
	/// Reference to interface. This allows us to do the callbacks and checks.
	/// </summary>
	private RenterelInterface m_interface;

	/// <summary>
	/// Reference to resume button.
	/// </summary>
	[SerializeField] private Button m_resumeButton;

	/// <summary>
	/// Callback for when our resume button has been pressed.
	/// </summary>
	public Action m_onResumeEvent;

	/// <summary>
	/// Canvas group reference for our about panel.
	/// </summary>
	[SerializeField] private CanvasGroup m_canvasPanelAbout;

	/// <summary>
	/// Canvas group reference for our manage panel.
	/// </summary>
	[SerializeField] private CanvasGroup m_canvasPanelManage;

	/// <summary>
	/// Canvas group reference for our debug panel.
	/// </summary>
	[SerializeField] private GameObject m_canvasPanelDebug;

	/// <summary>
	/// Bool that says if we've opened about panel.
	/// </summary>
	private bool m_bAboutPanelToggled;

	/// <summary>
	/// Bool that says if we've opened manage panel.
	/// </summary>
	private bool m_bManagePanelToggled;

	/// <summary>
	/// Bool describing if we should auto continue back to game after swapping players.
	/// </summary>
	[HideInInspector] public bool m_bShouldAutoContinueToGame = true;
	
	/// <summary>
	/// Bool describing if we opened the player or playset screen.
	/// </summary>
	private bool m_bOpenedPlayerOrPlaysetScreen = true;

	/// <summary>
	/// Bool describing if we should automatically open lockscreen, used for backend logout.
	/// </summary>
	[HideInInspector] public bool m_bShouldLockScreen = true;

	/// <summary>
	/// Awake this instance and grab references.
	/// </summary>
	private void Awake()
	{
		// Both lookups run in Awake so Start and OnDestroy can use them; if either object is
		// missing from the scene, the later calls throw.
		m_accountController = FindObjectOfType<AccountController>();
		m_interface = FindObjectOfType<RenterelInterface>();
	}

	/// <summary>
	/// Start this instance and add callbacks.
	/// </summary>
	private void Start()
	{
		// Subscriptions are added here and removed in OnDestroy, so the interface never holds
		// handlers of a destroyed panel.
		m_interface.OnZPadDisconnectedEvent += OnZPadDisconnected;
		m_interface.OnLockScreenCancelledEvent += OnLockScreenCancelled;
		m_interface.OnDefaultLoginModeSuccesswithProfileEvent += OnDefaultLoginModeSuccesswithProfile;
	}

	/// <summary>
	/// Raises the destroy event and remove callbacks.
	/// </summary>
	private void OnDestroy()
	{
		m_interface.OnZPadDisconnectedEvent -= OnZPadDisconnected;
		m_interface.OnLockScreenCancelledEvent -= OnLockScreenCancelled;
		m_interface.OnDefaultLoginModeSuccesswithProfileEvent -= OnDefaultLoginModeSuccesswithProfile;
		// A resume flow or portal lock screen still pending holds these too.
		m_interface.OnZPadFinishSDKFlowEvent -= ContinueResumeGame;
		m_interface.OnLockScreenUnlockedEvent -= VisitPortal;
	}

	/// <summary>
	/// Checks to see if game is playable by seeing if a child is available and zpad is connected.
	/// </summary>
	/// <returns><c>true</c>, if game is playable, <c>false</c> otherwise.</returns>
	private bool IsGamePlayable()
	{
		// Playable needs both a child and a connected zpad; either one missing sends resume into
		// the change player flow.
		if (!m_interface.GetIsChildAvailable() || !m_interface.IsZPadConnected())
		{
			Utils.Log("IsGamePlayable: Game is not playable! Child available? " + m_interface.GetIsChildAvailable() + ", ZPad connected? " + m_interface.IsZPadConnected());
			return false;
		}
		else
		{
			Utils.Log("IsGamePlayable: Game is playable!");
			return true;
		}
	}

	/// <summary>
	/// Callback for resume button, populated in inspector.
	/// </summary>
	public void OnClickResume() 
	{
		// Make sure we don't leave our continuegame callback open
		m_interface.OnZPadFinishSDKFlowEvent -= ContinueResumeGame;

		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();

		// Any open about or manage panel is tweened closed before leaving the menu.
		ResetToggles();
			
		m_bShouldAutoContinueToGame = true;

		m_bShouldLockScreen = true;

		m_bOpenedPlayerOrPlaysetScreen = true;

		// Cannot auto continue back to game if zpad isn't plugged in and child's pin needs to be entered
		if (!IsGamePlayable())
		{
			// The handler is attached after opening the child list, so ContinueResumeGame runs
			// once that flow finishes and checks again.
			OnClickChangePlayer();
			m_interface.OnZPadFinishSDKFlowEvent += ContinueResumeGame;
		}
		else
		{
			// Called directly with an empty string, which the handler never reads.
			ContinueResumeGame(string.Empty);
		}
	}

	/// <summary>
	/// Helper function to continue resume game. We use this to wait for callbacks so we don't resume our game if zpad or password is incorrect
	/// </summary>
	/// <param name="p_str">P string.</param>
	private void ContinueResumeGame(string p_str) 
	{
		// Detached first so each flow finish runs this once; the failure branch reattaches it, so
		// it loops until the game is playable.
		m_interface.OnZPadFinishSDKFlowEvent -= ContinueResumeGame;

		if (IsGamePlayable())
		{
			if (m_onResumeEvent != null) 
			{
				m_onResumeEvent();
			}
		}
		
		// Cannot resume back to game, user doesn't have zpad and / or didn't enter password
		else
		{
			OnClickChangePlayer();
			m_interface.OnZPadFinishSDKFlowEvent += ContinueResumeGame;
		}
		
	}

	/// <summary>
	/// Callback for logging out, populated on panel.
	/// </summary>
	public void OnClickLogoutBtn()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		m_bShouldLockScreen = true;
		
		// Logout opens neither the player nor the playset screen, so a later lock screen cancel
		// does not reopen the child list.
		m_bOpenedPlayerOrPlaysetScreen = false;

		OnClickLogout(string.Empty);
	}

	/// <summary>
	/// Logout user, registered on login panel callback
	/// </summary>
	public void OnClickLogout(string p_callback)
	{
		// Detached so the handler runs once if it was attached to the unlock event; detaching a
		// handler that is not attached does nothing.
		m_interface.OnLockScreenUnlockedEvent -= OnClickLogout;

		// Log user out and open login panel
		m_accountController.OnClickLogout();
		
		// Resume time
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Callback for manage playset button, populated on panel.
	/// </summary>
	public void OnClickManagePlayset()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		// Managing playsets turns off both the return to game and the lock screen before the
		// interface opens the screen.
		m_bShouldAutoContinueToGame = false;
		
		m_bShouldLockScreen = false;

		m_bOpenedPlayerOrPlaysetScreen = false;

		m_interface.OnClickManagePlayset();
	}

	/// <summary>
	/// Callback for changing player button, populated on panel.
	/// </summary>
	public void OnClickChangePlayer()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		// Set so a cancelled lock screen knows to check again whether the child list must reopen.
		m_bShouldLockScreen = true;
		
		m_bOpenedPlayerOrPlaysetScreen = true;

		m_interface.OnClickChildList();
	}

	/// <summary>
	/// Callback for managing players button, populated on panel.
	/// </summary>
	public void OnClickManagePlayers()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		m_bShouldLockScreen = false;
		
		m_bOpenedPlayerOrPlaysetScreen = false;

		m_interface.OnClickManagePlayers();
	}

	/// <summary>
	/// Callback for opening credits, populated on panel.
	/// </summary>
	public void OnClickCredits()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();

		m_interface.OnClickCredits();
	}
	
	/// <summary>
	/// Callback for opening privacy policies, populated on panel.
	/// </summary>
	public void OnClickPrivacyPolicies()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();

		m_interface.OnClickPrivacy();
	}

	/// <summary>
	/// Callback for opening terms and conditions, populated on panel.
	/// </summary>
	public void OnClickTermsAndConditions()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();

		m_interface.OnClickTermsAndConditions();
	}

	/// <summary>
	/// Callback for lost letters, populated on panel.
	/// </summary>
	public void OnClickLostLetters()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		// Lost letters skips the lock screen and is not treated as the player or playset screen.
		m_bShouldLockScreen = false;
		
		m_bOpenedPlayerOrPlaysetScreen = false;

		m_interface.OnClickLostLetters();
	}

	/// <summary>
	/// Callback for opening portal, populated on panel.
	/// </summary>
	public void OnClickVisitPortal()
	{
		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
		
		ResetToggles();
		
		m_bShouldLockScreen = true;
		
		m_bOpenedPlayerOrPlaysetScreen = false;

		// The portal starts only from VisitPortal, once the lock screen reports it is unlocked.
		m_interface.OpenLockScreen();
        m_interface.AddLockScreenUnlockedListener(VisitPortal);
	}

	/// <summary>
	/// Callback for opening portal, wait for lockscreen to be unlocked.
	/// </summary>
	private void VisitPortal(string p_msg)
	{
		// Detached at once so a later unlock does not start the playground again.
		m_interface.OnLockScreenUnlockedEvent -= VisitPortal;

		// Resume time
		Time.timeScale = 1f;
		
		m_interface.StartPlayground();
	}

	/// <summary>
	/// Callback for opening about panel, populated in inspector.
	/// </summary>
	public void OnClickAbout() 
	{
		// About and manage are exclusive: opening one closes the other if it is open.
		ToggleCanvasAbout();

		if (m_bManagePanelToggled)
		{
			ToggleCanvasManage(false);
		}

		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
	}

	/// <summary>
	/// Callback for opening manage panel, populated in inspector.
	/// </summary>
	public void OnClickManage() 
	{
		ToggleCanvasManage();

		if (m_bAboutPanelToggled)
		{
			ToggleCanvasAbout(false);
		}

		// Play button tap sound effect
		AudioManager.Instance.QueueButtonSoundEffect();
	}

	/// <summary>
	/// Callback for showing debug panel, populated in inspector.
	/// </summary>
	public void OnClickToggleDebug()
	{
		ResetToggles();
		// Toggles with activeSelf, so each press flips the debug panel's state.
		m_canvasPanelDebug.SetActive(!m_canvasPanelDebug.activeSelf);
	}

	/// <summary>
	/// Toggles about panel and facilitates our tween in and out.
	/// </summary>
	private void ToggleCanvasAbout() 
	{
		ToggleCanvasAbout(!m_bAboutPanelToggled);
	}

	/// <summary>
	/// Toggles about panel and facilitates our tween in and out, takes in an argument of where we want our panel to end up.
	/// </summary>
	public void ToggleCanvasAbout(bool p_shouldBeOn)
	{
		// The flag is set at once, but scale and alpha follow a 0.2 second tween, so the panel can
		// still be seen while the flag says closed.
		m_bAboutPanelToggled = p_shouldBeOn;
		
		if (m_bAboutPanelToggled)
		{
			// The tween calls OnUpdateCanvasAboutValue by name; renaming that method stops the
			// panel from animating.
			iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash(
				"from", 0, 
				"to", 1, 
				"time", 0.2f,
				"easetype", iTweenCustom.EaseType.easeOutCirc,
				"onupdatetarget", this.gameObject, 
				"onupdate", "OnUpdateCanvasAboutValue"
				));
		}
		else
		{
			iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash(
				"from", 1, 
				"to", 0, 
				"time", 0.2f,
				"easetype", iTweenCustom.EaseType.easeOutCirc,
				"onupdatetarget", this.gameObject, 
				"onupdate", "OnUpdateCanvasAboutValue"
				));
		}
	}

	/// <summary>
	/// Used for updating our canvas about panel speling tween.
	/// </summary>
	/// <param name="p_value">P value.</param>
	private void OnUpdateCanvasAboutValue(float p_value)
	{
		// Scale and alpha share one value, so at 0 the panel is both invisible and shrunk to
		// nothing.
		m_canvasPanelAbout.GetComponent<Transform>().localScale = Vector3.one * p_value;
		m_canvasPanelAbout.alpha = p_value;
	}

	/// <summary>
	/// Toggles manage panel and facilitates our tween in and out.
	/// </summary>
	private void ToggleCanvasManage() 
	{
		ToggleCanvasManage(!m_bManagePanelToggled);
	}
	
	/// <summary>
	/// Toggles manage panel and facilitates our tween in and out, takes in an argument of where we want our panel to end up.
	/// </summary>
	public void ToggleCanvasManage(bool p_shouldBeOn)
	{
		m_bManagePanelToggled = p_shouldBeOn;
		
		if (m_bManagePanelToggled)
		{
			// The tween calls OnUpdateCanvasManagerValue by name; it must match the method below.
			iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash(
				"from", 0, 
				"to", 1, 
				"time", 0.2f,
				"easetype", iTweenCustom.EaseType.easeOutCirc,
				"onupdatetarget", this.gameObject, 
				"onupdate", "OnUpdateCanvasManagerValue"
				));
		}
		else
		{
			iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash(
				"from", 1, 
				"to", 0, 
				"time", 0.2f,
				"easetype", iTweenCustom.EaseType.easeOutCirc,
				"onupdatetarget", this.gameObject,
				"onupdate", "OnUpdateCanvasManagerValue"
				));
		}
	}

	/// <summary>
	/// Callback for background, populated in inspector.
	/// </summary>
	public void OnClickBackground()
	{
		ResetToggles();
	}
	
	/// <summary>
	/// Used for updating our canvas manage panel speling tween.
	/// </summary>
	/// <param name="p_value">P value.</param>
	private void OnUpdateCanvasManagerValue(float p_value)
	{
		m_canvasPanelManage.GetComponent<Transform>().localScale = Vector3.one * p_value;
		m_canvasPanelManage.alpha = p_value;
	}

	#region PauseMenuCallbacks
	
	/// <summary>
	/// OnZPadDisconnected, complete callback lets us know the next callback completed.
	/// </summary>
	/// <param name="p_str">Unused callback string</param>
	private void OnZPadDisconnected(string p_str)
	{
		ResetToggles();

		// Open playsetlibrary or playzscreen
		m_bOpenedPlayerOrPlaysetScreen = true;
	}
	
	/// <summary>
	/// OnLockScreenCancelled, complete callback lets us know the next callback completed.
	/// </summary>
	/// <param name="p_str">Unused callback string</param>
	private void OnLockScreenCancelled(string p_str)
	{
		ResetToggles();
		// A cancelled portal lock screen must not open the playground on a later unlock.
		m_interface.OnLockScreenUnlockedEvent -= VisitPortal;

		// The flag is cleared at once, so only the first cancel after opening a player or playset
		// screen checks again.
		if (m_bOpenedPlayerOrPlaysetScreen)
		{
			m_bOpenedPlayerOrPlaysetScreen = false;

			// Could be suspended if they exited menu without entering password
			if (!m_interface.GetIsChildAvailable() || !m_interface.IsZPadConnected())
			{
				// Reopens the child list when leaving the lock screen without a password leaves no
				// child or no zpad.
				OnClickChangePlayer();
			}
		}
	}

	/// <summary>
	/// OnDefaultLoginModeSuccesswithProfile, complete callback lets us know the next callback completed.
	/// </summary>
	/// <param name="p_str">Unused callback string</param>
	private void OnDefaultLoginModeSuccesswithProfile(string p_str)
	{
		ResetToggles();
		
		// Open playsetlibrary or playzscreen
		m_bOpenedPlayerOrPlaysetScreen = true;
	}

	/// <summary>
	/// Reset's toggles up down, used for making sure we reset back to nonclicked everytime the panel opens.
	/// </summary>
	private void ResetToggles()
	{
		// Only panels that are open get closed, so no closing tween starts for a panel already
		// shut.
		if (m_bAboutPanelToggled)
		{
			ToggleCanvasAbout(false);
		}
		
		if (m_bManagePanelToggled)
		{
			ToggleCanvasManage(false);
		}
	}
	
	#endregion
}
