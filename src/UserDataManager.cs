using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Keeps the children's avatars as files under Application.persistentDataPath, by URL and by
/// child id, and keeps the volumes between runs in PlayerPrefs.
/// </summary>
public class UserDataManager : MonoBehaviour
{
	#region definitions
	private const string AVATAR_FOLDER = "Avatars";
	private const string AVATAR_URL_PREFIX = "url_";
	private const string AVATAR_ID_PREFIX = "id_";
	private const string SELECTED_AVATAR_KEY = "SelectedChildAvatarURL";
	private const string VOLUME_KEY_PREFIX = "Volume_";
	private const float DEFAULT_VOLUME = 1f;
	#endregion

	#region avatars
	/// <summary>
	/// Returns the cached avatar bytes for p_url, or null when it is not cached.
	/// </summary>
	public byte[] GetChildAvatarByURL(string p_url)
	{
		return ReadAvatar(GetURLAvatarPath(p_url));
	}

	public void SaveChildAvatar(byte[] p_bytes, string p_url)
	{
		WriteAvatar(GetURLAvatarPath(p_url), p_bytes);
		Utils.Log("UserDataManager: saved avatar for " + p_url);
	}

	public bool HasAvatar(string p_url)
	{
		return File.Exists(GetURLAvatarPath(p_url));
	}

	/// <summary>
	/// Returns the avatar bytes stored for child p_id, or null when there are none.
	/// </summary>
	public byte[] GetChildAvatarByID(string p_id)
	{
		return ReadAvatar(GetIDAvatarPath(p_id));
	}

	public void AddChildAvatarWithID(byte[] p_bytes, string p_id)
	{
		WriteAvatar(GetIDAvatarPath(p_id), p_bytes);
		Utils.Log("UserDataManager: saved avatar for child " + p_id);
	}

	/// <summary>
	/// Remembers the selected child's avatar URL; an empty string clears the selection.
	/// </summary>
	public void SetChildSelected(string p_url)
	{
		PlayerPrefs.SetString(SELECTED_AVATAR_KEY, p_url);
		PlayerPrefs.Save();
	}
	#endregion

	#region volumes
	/// <summary>
	/// Saved volume from 0 to 1; full until it is first set.
	/// </summary>
	public float GetVolume(VOLUME p_volume)
	{
		return PlayerPrefs.GetFloat(VOLUME_KEY_PREFIX + p_volume, DEFAULT_VOLUME);
	}

	public void SetVolume(VOLUME p_volume, float p_value)
	{
		PlayerPrefs.SetFloat(VOLUME_KEY_PREFIX + p_volume, p_value);
		PlayerPrefs.Save();
	}
	#endregion

	#region files
	private string GetURLAvatarPath(string p_url)
	{
		// The URL is hashed so the file name is stable and holds no path characters.
		byte[] hash;
		using (SHA1 sha1 = SHA1.Create())
		{
			hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(p_url));
		}

		StringBuilder name = new StringBuilder(AVATAR_URL_PREFIX);
		for (int i = 0; i < hash.Length; i++)
		{
			name.Append(hash[i].ToString("x2"));
		}
		return Path.Combine(Application.persistentDataPath, AVATAR_FOLDER, name.ToString());
	}

	private string GetIDAvatarPath(string p_id)
	{
		return Path.Combine(Application.persistentDataPath, AVATAR_FOLDER, AVATAR_ID_PREFIX + p_id);
	}

	private byte[] ReadAvatar(string p_path)
	{
		if (!File.Exists(p_path))
		{
			return null;
		}
		return File.ReadAllBytes(p_path);
	}

	private void WriteAvatar(string p_path, byte[] p_bytes)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(p_path));
		File.WriteAllBytes(p_path, p_bytes);
	}
	#endregion
}
