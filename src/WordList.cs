/// <summary>
/// Data-only record holding a word with its lesson number, curriculum, family, a list of phonics
/// strings, and an enabled flag.
/// </summary>
public class WordList
{
    #region definitions
    public string word { get; set; }
    public int lesson { get; set; }
    public string curriculum { get; set; }
    public string family { get; set; }
    public System.Collections.Generic.List<string> phonics { get; set; }
    public bool isEnabled { get; set; }
    #endregion
}
