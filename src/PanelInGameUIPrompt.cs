/*
 * Controls the pause overlay. It opens the pause canvas and stops time, shows and hides the
 * in-game prompt through DashboardCanvasManager, and keeps the BGM, SFX and voice sliders in step
 * with AudioManager and the volumes stored in UserDataManager. Returning to the main menu and
 * opening step selection both wait for RenterelInterface's lock screen to report unlocked before
 * acting. Other scripts hook blocker show and hide through the public Action fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PanelInGameUIPrompt : MonoBehaviour {

	[SerializeField]
	private CanvasGroup m_inGamePauseCanvas;
	[SerializeField]
	private CanvasGroup m_inGamePromptCanvas, m_blockerCanvas, m_stepSwitcherBlockerCanvas;

	[SerializeField]
	private GameObject m_stepButtonsCanvas,m_stepSelectBtn,m_stepBtn1,m_stepBtn2,m_stepBtn3;

	[SerializeField]
	private Slider m_bgm,m_sfx,m_vox;
	private UserDataManager m_userDataManager;
	private Color defaultButtonColor;

	[SerializeField]
	private RenterelInterface m_interface;

	[SerializeField]
	private GameObject m_arrow;

	[HideInInspector]
	public bool m_isActive = false;

	public Action m_onBlockerActivate;
	public Action m_onBlockerDeactivate;

	public Action m_onBackButton;

	void Awake(){
		// Keeps the first step button's starting color so SetCurrentStepButtonActive can restore
		// the unselected buttons.
		defaultButtonColor = m_stepBtn1.GetComponent<Image>().color;
	}

	void Update(){
		// Looks for UserDataManager every frame until one exists. Then the stored volumes are
		// loaded into the sliders and applied exactly once, because the field stays set
		// afterwards.
		if(m_userDataManager == null)
		{
			m_userDataManager = GameObject.FindObjectOfType<UserDataManager>();
			if(m_userDataManager == null)
			{
				return;
			}
			m_bgm.value = m_userDataManager.GetVolume(VOLUME.BGM);
			MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_bgm.value, VOLUME.BGM);
			// The interface gets the BGM value multiplied by 100, so a slider value of 0.4 is sent
			// as 40.
			m_interface.SetBGMVolume(m_bgm.value * 100f);

			m_sfx.value = m_userDataManager.GetVolume(VOLUME.SFX);
			MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_sfx.value, VOLUME.SFX);

			m_vox.value = m_userDataManager.GetVolume(VOLUME.VFX);
			MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_vox.value, VOLUME.VFX);
		}
	}

	public void OnGamePauseBtnClick(){
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		m_inGamePauseCanvas.gameObject.SetActive(true);
		Time.timeScale = 0f;
	}

	public void OnMainMenuBtnClick(){
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		m_interface.OpenLockScreen();
		// The return to the main menu happens only in BackToMainCallback, after the lock screen
		// reports unlocked.
		m_interface.AddLockScreenUnlockedListener(BackToMainCallback);
	}

	void BackToMainCallback(string p_str)
	{
		DashboardCanvasManager.instance.DisplayMainMenu();
		if(m_onBackButton != null)
		{
			m_onBackButton();
		}
		Hide();
	}

	public void OnGameResumeBtnClick(){
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		Hide();
		// Hide does not restore time, so resuming sets the time scale back to 1 here.
		Time.timeScale = 1f;
	}

	public void OnOpenStepSelectBtnClick(){
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		m_interface.OpenLockScreen();
		m_interface.AddLockScreenUnlockedListener(OpenStepSelectMenu);
	}

	public void OpenStepSelectMenu(string p_callback)
	{
		m_stepSwitcherBlockerCanvas.gameObject.SetActive(true);
		DashboardCanvasManager.instance.ShowInGameParentZonePrompt();
		Time.timeScale = 0f;
	}

	public void OnMasterChange(){
	}

	public void OnBGMChange(){
		MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_bgm.value, VOLUME.BGM);
		m_interface.SetBGMVolume(m_bgm.value * 100f);

		// Until UserDataManager is found, slider changes reach AudioManager but are not stored.
		if(m_userDataManager != null)
		{
			m_userDataManager.SetVolume(VOLUME.BGM, m_bgm.value);
		}
	}

	public void OnSFXChange(){
		MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_sfx.value, VOLUME.SFX);
		if(m_userDataManager != null)
		{
			m_userDataManager.SetVolume(VOLUME.SFX, m_sfx.value);
		}
	}

	public void OnVOXChange(){
		MonoBehaviourSingleton<AudioManager>.Instance.SetVolume(m_vox.value, VOLUME.VFX);
		if(m_userDataManager != null)
		{
			m_userDataManager.SetVolume(VOLUME.VFX, m_vox.value);
		}
	}

	void HideAllCanvas(){
		this.m_inGamePauseCanvas.gameObject.SetActive(false);
		this.m_inGamePromptCanvas.gameObject.SetActive(false);
		this.m_blockerCanvas.gameObject.SetActive(false);
		this.m_stepSwitcherBlockerCanvas.gameObject.SetActive(false);
		this.m_stepButtonsCanvas.gameObject.SetActive(false);
		// Marks the prompt inactive and fires the deactivate listeners, pairing with the activate
		// call in Show.
		this.m_isActive = false;
		if(m_onBlockerDeactivate != null){
			m_onBlockerDeactivate();
		}
	}

	public void Show(){
		m_blockerCanvas.gameObject.SetActive(true);
		if(m_onBlockerActivate != null){
			m_onBlockerActivate();
		}
		m_isActive = true;
		DashboardCanvasManager.instance.ShowInGamePrompt();

		// The arrow restarts at (410, -1300) and loops toward (430, -1400) every 0.8 s. It ignores
		// time scale, so it keeps moving while the game is paused.
		m_arrow.transform.localPosition = new Vector3(410f,-1300f,0f);
		iTweenCustom.MoveTo(m_arrow, iTweenCustom.Hash("x", 430, "y", -1400f, "time", 0.8f,"isLocal",true,"looptype",iTweenCustom.LoopType.loop,"ignoretimescale",true));

		MonoBehaviourSingleton<AudioManager>.Instance.Pause(true);
	}

	public void Hide(){
		DashboardCanvasManager.instance.HideInGamePrompt();
		MonoBehaviourSingleton<AudioManager>.Instance.Pause(false);
	}

	public void EnableStepButtons(bool p_isEnabled){
		m_stepSelectBtn.SetActive(p_isEnabled);
	}
		
	public void SetCurrentStepButtonActive(int step){
		// A step other than 1, 2 or 3 leaves the label and colors unchanged, but the canvases
		// below are still hidden.
		Color selectedColor = new Color(207/255f,65/255f,19/255f,255/255f);
		switch(step){
		case 1:
			m_stepSelectBtn.GetComponentInChildren<Text>().text = "CURRICULUM:\nSTEP 1";
			m_stepBtn1.GetComponent<Image>().color = selectedColor;
			m_stepBtn2.GetComponent<Image>().color = defaultButtonColor;
			m_stepBtn3.GetComponent<Image>().color = defaultButtonColor;
			break;
		case 2:
			m_stepSelectBtn.GetComponentInChildren<Text>().text = "CURRICULUM:\nSTEP 2";
			m_stepBtn1.GetComponent<Image>().color = defaultButtonColor;
			m_stepBtn2.GetComponent<Image>().color = selectedColor;
			m_stepBtn3.GetComponent<Image>().color = defaultButtonColor;
			break;
		case 3:
			m_stepSelectBtn.GetComponentInChildren<Text>().text = "CURRICULUM:\nSTEP 3";
			m_stepBtn1.GetComponent<Image>().color = defaultButtonColor;
			m_stepBtn2.GetComponent<Image>().color = defaultButtonColor;
			m_stepBtn3.GetComponent<Image>().color = selectedColor;
			break;
		}
		HideAllCanvas();
	}

}
