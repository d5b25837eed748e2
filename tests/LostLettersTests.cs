using System.Collections.Generic;
using Xunit;

public class LostLettersTests
{
    [Fact]
    public void OnlyTilesNotMissingBecomeAvailable()
    {
        List<char> letters = LostCharactersManager.ProcessLostCharacters(
            "[{\"id\":\"1\",\"letter\":\"A\",\"missingCharacter\":false},{\"id\":\"2\",\"letter\":\"B\",\"missingCharacter\":true},{\"id\":\"3\",\"letter\":\"C\",\"missingCharacter\":\"false\"}]");
        Assert.Equal(new List<char> { 'A', 'C' }, letters);
        Assert.Null(LostCharactersManager.ProcessLostCharacters("[]"));
    }
}
