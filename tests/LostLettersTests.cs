/*
 * Parses lost-letter JSON: a row flagged with the string "false" still yields its letter, and an
 * empty array yields null rather than an empty list.
 */
using System.Collections.Generic;
using Xunit;

public class LostLettersTests
{
    [Fact]
    public void AFlagWrittenAsTheStringFalseCountsAndAnEmptyListGivesNone()
    {
        List<char> letters = LostCharactersManager.ProcessLostCharacters("[{\"id\":\"3\",\"letter\":\"C\",\"missingCharacter\":\"false\"}]");
        Assert.Equal(new List<char> { 'C' }, letters);
        Assert.Null(LostCharactersManager.ProcessLostCharacters("[]"));
    }
}
