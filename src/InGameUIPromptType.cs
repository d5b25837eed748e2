/// <summary>
/// None is zero, so a default value of this type equals None.
/// </summary>
public enum InGameUIPromptType
{
	None,
	GamePause,
}
