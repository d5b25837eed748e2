/*
 * Parses a JSON array of letter records and returns the first character of the letter of each
 * record whose missingCharacter field reads False. Returns null for a null parse result or an
 * empty array.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections.Generic;

public class LostCharactersManager
{

    public static List<char> ProcessLostCharacters(String p_str)
    {
        JsonData l_jsonData;
        List<char> l_missingChars = new List<char>(); ;

        l_jsonData = JsonMapper.ToObject(p_str);
        if (l_jsonData == null)
        {
            return null;
        }

        if (l_jsonData.Count == 0)
        {
            return null;
        }

        for (int i = 0; i < l_jsonData.Count; ++i)
        {
            string[] l_processedLostCharacter = ProcessJson(l_jsonData[i]);

            // The value is compared as text, so both casings are checked; a record without a
            // missingCharacter key yields an empty string and is skipped.
            if (l_processedLostCharacter[2] == "False" || l_processedLostCharacter[2] == "false")
            {
                l_missingChars.Add(l_processedLostCharacter[1][0]);
            }
        }

        return l_missingChars;
    }

    /// <summary>
    /// Missing keys leave an empty string, so callers always get three slots: id, letter and
    /// missingCharacter.
    /// </summary>
    private static String[] ProcessJson(JsonData p_data)
    {
        String[] l_processedJson = new String[3];

        for (int i = 0; i < l_processedJson.Length; i++)
        {
            l_processedJson[i] = String.Empty;
        }

        if (p_data.Keys.Contains("id"))
        {
            l_processedJson[0] = p_data["id"].ToString();
        }
        if (p_data.Keys.Contains("letter"))
        {
            l_processedJson[1] = p_data["letter"].ToString();
        }
        if (p_data.Keys.Contains("missingCharacter"))
        {
            l_processedJson[2] = p_data["missingCharacter"].ToString();
        }

        return l_processedJson;
    }
}
