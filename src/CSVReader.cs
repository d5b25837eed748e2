using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads a plain comma-separated TextAsset from Resources. The first row is the header; every
/// following row becomes one dictionary keyed by the header names. Quoting is not supported.
/// </summary>
public class CSVReader
{
	#region definitions
	private static readonly char[] LINE_SEPARATORS = new char[] { '\n', '\r' };
	private const char FIELD_SEPARATOR = ',';
	#endregion

	#region public methods
	/// <summary>
	/// Loads Resources/p_file and parses it. Whole numbers are returned boxed as int, anything else
	/// as string. Empty lines are skipped.
	/// </summary>
	public static List<Dictionary<string, object>> Read(string p_file)
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		TextAsset data = Resources.Load(p_file) as TextAsset;

		string[] lines = data.text.Split(LINE_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries);
		string[] header = lines[0].Split(FIELD_SEPARATOR);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(FIELD_SEPARATOR);
			Dictionary<string, object> entry = new Dictionary<string, object>();
			for (int j = 0; j < header.Length && j < values.Length; j++)
			{
				string value = values[j].Trim();
				int number;
				if (int.TryParse(value, out number))
				{
					entry[header[j].Trim()] = number;
				}
				else
				{
					entry[header[j].Trim()] = value;
				}
			}
			list.Add(entry);
		}

		Utils.Log("CSVReader: read " + list.Count + " rows from '" + p_file + "'.");
		return list;
	}
	#endregion
}
