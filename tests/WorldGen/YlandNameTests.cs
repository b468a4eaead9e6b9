/*
 * Samples twenty random yland names and checks that each is exactly two non-empty words split by a
 * single space, already in upper case.
 */
using ylands;
using Xunit;

public class YlandNameTests
{
    [Fact]
    public void RandomNameIsAnAdjectiveAndAPlaceInCapitals()
    {
        for (int i = 0; i < 20; i++)
        {
            string name = YlandNameGenerator.GetRandomName();
            var words = name.Split(' ');
            Assert.Equal(2, words.Length);
            Assert.All(words, w => Assert.False(string.IsNullOrEmpty(w)));
            Assert.Equal(name.ToUpperInvariant(), name);
        }
    }
}
