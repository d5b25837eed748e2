/*
 * Switches the dashboard's canvases on and off and fades them in. Awake stores a static instance
 * that other scripts use directly, and Initialize hides every canvas except the dashboard one.
 * Panel requests go through IndicatePanel, which records the chosen panel in m_currentPanel; Open,
 * Close and the tween callback all act on that field. The two in-game prompts fade with tweens
 * that ignore time scale, so they still animate while the game is paused.
 */
using UnityEngine;
using System;

public class DashboardCanvasManager : MonoBehaviour {

	public static DashboardCanvasManager instance;

	[SerializeField] private CanvasGroup m_SDKMainMenuCanvas;
	[SerializeField] private CanvasGroup m_inGameUIPromptCanvas,m_inGameUIParentZoneCanvas;

	[Space(10)]
	[SerializeField] private CanvasGroup m_inGameUICanvas;

	[Space(10)]
	[SerializeField] private GameObject[] m_otherUICanvasses;

	[Space(10)]
	[SerializeField] private Canvas m_dashboardCanvas;

	private PanelType m_currentPanelType;
	private CanvasGroup m_currentPanel;
	private float m_animTime = 0.15f;

	private Action m_onBackClick;

	void Awake () {
		instance = this;
	}

	public void Initialize(){
		m_SDKMainMenuCanvas.gameObject.SetActive(false);
		m_inGameUICanvas.gameObject.SetActive(false);
		m_inGameUIPromptCanvas.gameObject.SetActive(false);
		m_inGameUIParentZoneCanvas.gameObject.SetActive(false);

		for(int i = 0; i < m_otherUICanvasses.Length; i++)
		{
			m_otherUICanvasses[i].SetActive(false);
		}
		m_dashboardCanvas.gameObject.SetActive(true);
	}

	public void ShowPanel(PanelType p_type){
		Open(IndicatePanel(p_type));
	}

	public void HidePanel(PanelType p_type){
		Close(IndicatePanel(p_type));
	}

	public void ShowInGamePrompt(){
		OpenInGamePrompt();
	}

	public void HideInGamePrompt(){
		CloseInGamePrompt();
	}

	public void ShowInGameParentZonePrompt(){
		OpenInGameParentZonePrompt();
	}

	public void HideInGameParentZonePrompt(){
		CloseInGameParentZonePrompt();
	}

	public void OnBackButtonClick()
	{
		MonoBehaviourSingleton<AudioManager>.Instance.QueueButtonSoundEffect();
		// Closes the panel IndicatePanel last recorded, then reopens the main menu, which records
		// that menu again.
		Close(m_currentPanel);
		ShowPanel(PanelType.SDKMainMenu);
		if(m_onBackClick != null)
		{
			m_onBackClick();
		}
	}

	private void Open(CanvasGroup p_panel){
		// Works on m_currentPanel, which IndicatePanel has just set to the same object as p_panel.
		// A value tweens from 0 to 1 over m_animTime (0.15 s), and OnUpdateValue applies it to
		// both scale and alpha, so the panel grows and fades in together. This tween runs on
		// scaled time.
		m_currentPanel.alpha = 0;
		m_currentPanel.gameObject.SetActive(true);

		iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash("from", 0,
			"to", 1, "time", m_animTime, "easetype", iTweenCustom.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdateValue"));
	}

	private void Close(CanvasGroup p_panel){
		m_currentPanel.gameObject.SetActive(false);
	}

	private void OpenInGamePrompt(){
		
		m_inGameUIPromptCanvas.alpha = 0;
		m_inGameUIPromptCanvas.gameObject.SetActive(true);

		iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash("from", 0,
			"to", 1, "time", m_animTime, "easetype", iTweenCustom.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdateValueInGamePrompt",
			"ignoretimescale",true));
	}

	private void CloseInGamePrompt(){

		// Fades the prompt from 1 to 0. When the fade ends, it calls a method named HideAllCanvas
		// on the prompt canvas's parent object. The canvas itself is not deactivated here.
		iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash("from", 1,
			"to", 0, "time", m_animTime, "easetype", iTweenCustom.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdateValueInGamePrompt", 
			"oncompletetarget",this.m_inGameUIPromptCanvas.gameObject.transform.parent.gameObject,
			"oncomplete","HideAllCanvas"));
	}

	private void OpenInGameParentZonePrompt(){

		m_inGameUIParentZoneCanvas.alpha = 0;
		m_inGameUIParentZoneCanvas.gameObject.SetActive(true);

		iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash("from", 0,
			"to", 1, "time", m_animTime, "easetype", iTweenCustom.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdateValueInGameParentZonePrompt",
			"ignoretimescale",true));
	}

	private void CloseInGameParentZonePrompt(){
		// Closing the parent-zone prompt also starts the in-game prompt's fade-out first.
		HideInGamePrompt();

		iTweenCustom.ValueTo(this.gameObject, iTweenCustom.Hash("from", 1,
			"to", 0, "time", m_animTime, "easetype", iTweenCustom.EaseType.easeOutCirc,
			"onupdatetarget", this.gameObject,
			"onupdate", "OnUpdateValueInGameParentZonePrompt", 
			"oncompletetarget",this.m_inGameUIParentZoneCanvas.gameObject.transform.parent.gameObject,
			"oncomplete","HideAllCanvas"));
	}

	private CanvasGroup IndicatePanel(PanelType p_type){
		CanvasGroup t_panel = null;
		// Only SDKMainMenu is mapped. Any other type returns null and also sets m_currentPanel to
		// null.
		switch(p_type){
		case PanelType.SDKMainMenu:
			t_panel = m_SDKMainMenuCanvas;
			break;
			
		}
		m_currentPanel = t_panel;
		return t_panel;
	}

	private void OnUpdateValue(float p_value){
		m_currentPanel.transform.localScale = Vector3.one * p_value;
		m_currentPanel.alpha = p_value;
	}

	private void OnUpdateValueInGamePrompt(float p_value){
		m_inGameUIPromptCanvas.transform.localScale = Vector3.one * p_value;
		m_inGameUIPromptCanvas.alpha = p_value;
	}

	private void OnUpdateValueInGameParentZonePrompt(float p_value){
		// This prompt ends at 1.4 times full size: at value 0.5 the scale is 0.7 and the alpha is
		// 0.5.
		m_inGameUIParentZoneCanvas.transform.localScale = new Vector3(1.4f,1.4f,1.4f) * p_value;
		m_inGameUIParentZoneCanvas.alpha = p_value;
	}

	private void OnClosed(){
		m_currentPanel.gameObject.SetActive(false);
	}

	public void HideAll(bool p_bIsActive = false) {
		m_SDKMainMenuCanvas.gameObject.SetActive(p_bIsActive);
		m_dashboardCanvas.gameObject.SetActive(p_bIsActive);
	}

	public void DisplayMainMenu() {
		// HideAll first turns both canvases off. The next lines turn them back on, with the
		// in-game UI and prompt hidden.
		HideAll();
		ShowInGameUI(false);
		m_SDKMainMenuCanvas.gameObject.SetActive(true);
		m_dashboardCanvas.gameObject.SetActive(true);

		HideInGamePrompt();
		ShowInGameUI(false);

		if(m_onBackClick != null)
		{
			m_onBackClick();
		}
	}

	public void ShowInGameUI(bool p_bIsActive) {
		m_inGameUICanvas.gameObject.SetActive(p_bIsActive);
	}
}
