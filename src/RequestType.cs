using UnityEngine;
/// <summary>
/// Explicit numbers keep each request's value fixed even if members are reordered.
/// </summary>
public enum RequestType : int
{
    NONE = 0,
    /// <summary> 通常フォントでの文字表現 </summary>
    VISUAL_NORMAL = 1,
    /// <summary> キャラ表記版フォントでの文字表現 </summary>
    VISUAL_HINT = 2,
    /// <summary> 文字名で喋る </summary>
    AUDIO_LETTER_NAME = 3,
    /// <summary> 音素で喋る </summary>
    AUDIO_PHONEME = 4,
}
