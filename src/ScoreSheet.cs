/// <summary>
/// Data-only record holding a word, its curriculum and family, a boolean score, and correct and
/// incorrect counts.
/// </summary>
public class ScoreSheet
{
    #region definitions
    public string word { get; set; }
    public string curriculum { get; set; }
    public string family { get; set; }
    public bool score { get; set; }
    public int correct { get; set; }
    public int incorrect { get; set; }
    #endregion
}
