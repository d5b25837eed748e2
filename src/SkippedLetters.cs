/// <summary>
/// A letter tile the child skipped; words containing it are disabled.
/// </summary>
public class SkippedLetters
{
	#region definitions
	public char letter;
	#endregion
}
