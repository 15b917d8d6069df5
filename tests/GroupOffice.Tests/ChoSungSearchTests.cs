using GroupOffice.Util;
using Xunit;

namespace GroupOffice.Tests
{
    public class ChoSungSearchTests
    {
        [Theory]
        [InlineData("홍길동", "ㅎㄱㄷ", true)]
        [InlineData("홍길동", "길동", true)]
        [InlineData("Hong Gildong", "gil", true)]
        [InlineData("홍길동", "ㅎㄷ", false)]
        [InlineData("홍길동", "김", false)]
        public void MatchesNamesByInitialsOrSyllables(string name, string search, bool expected)
        {
            Assert.Equal(expected, ChoSungSearch.isMatchSearchWord(name, search));
        }
    }
}
