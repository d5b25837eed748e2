/*
 * Turns a JSON array of word records into PrivateWord objects and keeps a per-owner disk cache of
 * them in step. The owner of the first record names the cache file, and cached records are matched
 * to new ones by id and compared field by field. Words that are new, changed or lacking an image
 * or audio file have both assets fetched through DownloadManager; when no cache file existed,
 * every word does. Cached ids absent from the new data have their files deleted, and the cache
 * file is overwritten with the new JSON when anything differed. Assets are attached to the
 * returned words later, in download callbacks.
 */
using UnityEngine;
using LitJson;
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// One word record: seven text fields from JSON, plus an image and audio that download callbacks
/// set afterwards.
/// </summary>
public class PrivateWord
{
    public string wordName = string.Empty;
    public string id = string.Empty;
    public string audioURL = string.Empty;
    public string owner = string.Empty;
    public string updatedAt = string.Empty;
    public string imageURL = string.Empty;
    public string createdAt = string.Empty;
    public Texture2D image = null;
    public AudioClip audio = null;

    public PrivateWord(string p_wordName, string p_id, string p_audioURL, string p_owner, string p_updatedAt, 
        string p_imageURL, string p_createdAt)
    {
        this.wordName = p_wordName;
        this.id = p_id;
        this.audioURL = p_audioURL;
        this.owner = p_owner;
        this.updatedAt = p_updatedAt;
        this.imageURL = p_imageURL;
        this.createdAt = p_createdAt;
    }

    public void Clear()
    {
        this.wordName = string.Empty;
        this.id = string.Empty;
        this.audioURL = string.Empty;
        this.owner = string.Empty;
        this.updatedAt = string.Empty;
        this.imageURL = string.Empty;
        this.createdAt = string.Empty;

        this.image = null;
        this.audio = null;
    }

    public override string ToString()
    {
        string l_str = "wordName: " + this.wordName + "\n"
            +"id: " + this.id + "\n"
            + "audioURL: " + this.audioURL + "\n"
            +"owner: " + this.owner + "\n"
            +"updatedAt: " + this.updatedAt + "\n"
            +"imageURL: " + this.imageURL + "\n"
            +"createdAt: " + this.createdAt + "\n"
            +"has image? "+(this.image!=null) + "\n"
            +"has audio?: "+(this.audio!=null) + "\n";
        return l_str;
    }

    /// <summary>
    /// Only the seven text fields are compared; image and audio are ignored, so a fresh record and
    /// its cached copy match whenever their text matches.
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj == null)
        {
            return false;
        }
        PrivateWord l_word = obj as PrivateWord;
        if(l_word == null)
        {
            return false;
        }

        return this.wordName == l_word.wordName
        && this.id == l_word.id
        && this.audioURL == l_word.audioURL
        && this.owner == l_word.owner
        && this.updatedAt == l_word.updatedAt
        && this.imageURL == l_word.imageURL
        && this.createdAt == l_word.createdAt;
        
    }
}

public class PrivateWordsManager
{

    public static PrivateWord[] ProcessPrivateWords(String p_str)
    {
        JsonData l_newUserJsonData, l_existingJsonData;
        PrivateWord[] l_newPrivateWords = null;
        PrivateWord[] l_existingPrivateWords = null;
        List<string> l_existingWordsId = new List<string>();
        string l_userId = string.Empty;
        string l_existingDataStr = string.Empty;
        bool l_needsCacheUpdate = false;

        l_newUserJsonData = JsonMapper.ToObject(p_str);
        // An empty array returns null before any cache file is read or written.
        if (l_newUserJsonData.Count == 0)
        {
            return null;
        }

        l_newPrivateWords = new PrivateWord[l_newUserJsonData.Count];
        // Only the first record's owner names the cache file, e.g. owner 42 gives ACC42.txt; the
        // owners of later records are not checked.
        l_userId = l_newUserJsonData[0]["owner"].ToString();
        string l_cachePath = GetCachePath("ACC" + l_userId + ".txt");
        
        // With a cache file, its records are parsed so they can be matched by id. Without one, the
        // new JSON is written at once and l_existingDataStr stays empty, which later makes every
        // word download its assets.
        if (l_cachePath != null && File.Exists(l_cachePath))
        {
            byte[] l_readFile = File.ReadAllBytes(l_cachePath);
            l_existingDataStr = Encoding.UTF8.GetString(l_readFile, 0, l_readFile.Length);
            l_existingJsonData = JsonMapper.ToObject(l_existingDataStr);

            // An empty cached array leaves no ids to match, but l_existingDataStr is non-empty, so
            // each new word then takes the not-in-cache branch and also sets l_needsCacheUpdate.
            if(l_existingJsonData.Count == 0)
            {
                l_existingJsonData = null;
            }
            else
            {
                l_existingPrivateWords = new PrivateWord[l_existingJsonData.Count];
                for(int a = 0; a < l_existingJsonData.Count; ++a)
                {
                    string[] l_processed = ProcessJson(l_existingJsonData[a]);
                    PrivateWord l_pw = new PrivateWord(l_processed[0],
                        l_processed[1], 
                        l_processed[2], 
                        l_processed[3], 
                        l_processed[4], 
                        l_processed[5], 
                        l_processed[6]);
                    l_existingPrivateWords[a] = l_pw;
                    l_existingWordsId.Add(l_pw.id);
                }
            }
        }
        else if (l_cachePath != null)
        {
            File.WriteAllBytes(l_cachePath, Encoding.UTF8.GetBytes(p_str));
        }

        for (int i = 0; i < l_newUserJsonData.Count; ++i)
        {
            bool l_needsAssetUpdate = false;
            string[] l_processedJson = ProcessJson(l_newUserJsonData[i]);
            PrivateWord l_pw = new PrivateWord(l_processedJson[0],
                l_processedJson[1],
                l_processedJson[2],
                l_processedJson[3],
                l_processedJson[4],
                l_processedJson[5],
                l_processedJson[6]);
            string l_imagePath = GetCachePath("IMG" + l_pw.id + ".png");
            string l_audioPath = GetCachePath("VFX" + l_pw.id + ".wav");

            // Word found in the cache: a text difference forces a download and a cache rewrite,
            // while an unchanged word downloads only if its image or audio file is absent.
            if(l_existingWordsId.Count > 0 && l_existingWordsId.Contains(l_pw.id))
            {
                PrivateWord l_existingWord = null;
                for(int j = 0; j < l_existingPrivateWords.Length; ++j)
                {
                    if(l_existingPrivateWords[j].id == l_pw.id)
                    {
                        l_existingWord = l_existingPrivateWords[j];
                        break;
                    }
                }

                if(!l_existingWord.Equals(l_pw))
                {
                    l_needsAssetUpdate = true;
                    l_needsCacheUpdate = true;
                    Utils.Log(l_pw.wordName + " requires an update, downloading assets.");
                }
                else
                {
                    // A null path, from an id holding characters not allowed in file names, counts
                    // as a missing asset, so such a word downloads on every call while the
                    // callbacks skip writing it.
                    if(l_imagePath == null || !File.Exists(l_imagePath) ||
                        l_audioPath == null || !File.Exists(l_audioPath))
                    {
                        l_needsAssetUpdate = true;  //just in case there is a missing asset even if none of the elements were updated
                        Utils.Log(l_pw.wordName + " has missing assets, downloading!");
                    }
                    else
                    {
                        Utils.Log(l_pw.wordName + " is up to date.");
                    }
                }

                // Removing the matched id leaves in l_existingWordsId only cached words absent
                // from the new data, which the deletion loop below handles.
                l_existingWordsId.Remove(l_pw.id);
            }
            else if(l_existingDataStr != string.Empty)
            {
                // a word that is not in the cache yet
                l_needsAssetUpdate = true;
                l_needsCacheUpdate = true;
            }

            // Downloads run when this word needs them or when no cache file existed before this
            // call.
            if(l_needsAssetUpdate || l_existingDataStr == string.Empty)
            {

                // These callbacks run after this method returns, so the returned words gain image
                // and audio later; each callback captures this word and its paths. The texture is
                // re-encoded as PNG before being written to disk.
                MonoBehaviourSingleton<DownloadManager>.Instance.Download(l_pw.imageURL, 
                    delegate(WWW www) {
                        if(!string.IsNullOrEmpty(www.error)) {
                            Utils.Log("no image found for " + l_pw.wordName + ": " + www.error);
                        } else {
                            Texture2D l_downloadedTexture = www.texture;

                            byte[] bytes = l_downloadedTexture.EncodeToPNG();
                            

                            if(l_imagePath != null)
                            {
                                Utils.Log(l_imagePath);
                                File.WriteAllBytes(l_imagePath, bytes);
                            }
                            l_pw.image = l_downloadedTexture;
                            Utils.Log(l_pw.ToString());
                        }
                    }
                 );

                MonoBehaviourSingleton<DownloadManager>.Instance.Download(l_pw.audioURL, 
                    delegate(WWW www) {
                        if(!string.IsNullOrEmpty(www.error)) {
                            Utils.Log("no audio found for " + l_pw.wordName + ": " + www.error);
                        } else {

                            // The downloaded bytes are written unchanged to the .wav path, while
                            // the clip attached to the word comes from the response.
                            byte[] bytes = www.bytes;
                            if(l_audioPath != null)
                            {
                                Utils.Log(l_audioPath);
                                File.WriteAllBytes(l_audioPath, bytes);
                            }
                            l_pw.audio = www.audioClip ;
                            Utils.Log(l_pw.wordName + " now has audio attached.");
                        }
                    }
                 );
            }
            l_newPrivateWords[i] = l_pw;
            
        }

        //delete other assets!
        for(int j = 0; j < l_existingWordsId.Count; ++j)
        {
            // Each leftover cached id loses its image and audio files, and any such id marks the
            // cache for rewriting.
            Utils.Log("deleting " + l_existingWordsId[j]);
            string l_oldImagePath = GetCachePath("IMG" + l_existingWordsId[j] + ".png");
            string l_oldAudioPath = GetCachePath("VFX" + l_existingWordsId[j] + ".wav");
            if(l_oldImagePath != null && File.Exists(l_oldImagePath))
            {
                File.Delete(l_oldImagePath);
            }
            if(l_oldAudioPath != null && File.Exists(l_oldAudioPath))
            {
                File.Delete(l_oldAudioPath);
            }
            l_needsCacheUpdate = true;
        }

        // The cache is replaced with the whole new JSON rather than merged, so the next comparison
        // starts from this call's data.
        if (l_needsCacheUpdate && l_cachePath != null)
        {
            File.WriteAllBytes(l_cachePath, Encoding.UTF8.GetBytes(p_str));
        }
        return l_newPrivateWords;
    }

    /// <summary>
    /// Returns a path under persistentDataPath, or null when the name contains a character not
    /// allowed in file names or a directory part, e.g. an id of a/b makes IMGa/b.png return null;
    /// every caller skips file access on null.
    /// </summary>
    private static string GetCachePath(string p_fileName)
    {
        if (p_fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.GetFileName(p_fileName) != p_fileName)
        {
            return null;
        }
        return Application.persistentDataPath + "/" + p_fileName;
    }

    /// <summary>
    /// Slots follow the PrivateWord constructor's parameter order (wordName, id, audioURL, owner,
    /// updatedAt, imageURL, createdAt), and any absent key leaves an empty string, so every record
    /// yields seven entries.
    /// </summary>
    private static String[] ProcessJson(JsonData p_data)
    {
        String[] l_processedJson = new String[7];

        for (int i = 0; i < l_processedJson.Length; i++)
        {
            l_processedJson[i] = String.Empty;
        }

        if (p_data.Keys.Contains("wordName"))
        {
            l_processedJson[0] = p_data["wordName"].ToString();
        }
        if (p_data.Keys.Contains("id"))
        {
            l_processedJson[1] = p_data["id"].ToString();
        }
        if (p_data.Keys.Contains("audioURL"))
        {
            l_processedJson[2] = p_data["audioURL"].ToString();
        }
        if (p_data.Keys.Contains("owner"))
        {
            l_processedJson[3] = p_data["owner"].ToString();
        }
        if (p_data.Keys.Contains("updatedAt"))
        {
            l_processedJson[4] = p_data["updatedAt"].ToString();
        }
        if (p_data.Keys.Contains("imageURL"))
        {
            l_processedJson[5] = p_data["imageURL"].ToString();
        }
        if (p_data.Keys.Contains("createdAt"))
        {
            l_processedJson[6] = p_data["createdAt"].ToString();
        }
        return l_processedJson;
    }
}
