/*
 * Runs a WWW request as a coroutine, then hands it to the callback.
 */
using UnityEngine;
using System.Collections;

public class DownloadManager : MonoBehaviourSingleton<DownloadManager> 
{
	public void Download(string p_url, System.Action<WWW> p_callback)
    {
		StartCoroutine(DownloadCoroutine(p_url, p_callback));
	}
	
	IEnumerator DownloadCoroutine(string p_url, System.Action<WWW> p_callback) 
	{
		WWW www = new WWW(p_url);
		yield return www;
		
		p_callback(www);
	}
}
