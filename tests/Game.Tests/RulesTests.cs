/*
 * Checks three helpers: a sorted list that pops its largest item first, a countdown text that
 * keeps the two largest units, and a pick among three word forms by a number's last digits.
 */
using Assets.Scripts.Utils;
using Xunit;

namespace GameTests
{
    // Rules of the game's helpers that the jobs' timers and sorting rest on.
    public class RulesTests
    {
        [Fact]
        public void QSortListHandsBackLargestFirst()
        {
            var list = new QSortList<int>((a, b) => a.CompareTo(b));
            foreach (var v in new[] { 5, 1, 9, 3, 7, 3 }) list.Add(v);
            list.Sort();
            var popped = new int[6];
            for (int i = 0; i < 6; i++) popped[i] = list.Pop();
            Assert.Equal(new[] { 9, 7, 5, 3, 3, 1 }, popped);
            Assert.Equal(0, list.Pop());
        }

        /// <summary>
        /// 90061 s is 1 d 1 h 1 m 1 s, which shows as '1d 1h'; zero units are left out, so 86400
        /// gives '1d'.
        /// </summary>
        [Theory]
        [InlineData(90061, "1d 1h")]
        [InlineData(86400, "1d")]
        [InlineData(3660, "1h 1m")]
        [InlineData(61, "1m 1s")]
        [InlineData(0, "0s")]
        public void SecondsLeftShowTheTopTwoUnits(int seconds, string text)
        {
            Assert.Equal(text, TimeUtil.SecondsLeftToHuman4(seconds));
        }

        /// <summary>
        /// 1 takes the first form and 22 the second; 12 and 115 have last two digits from 11 to 19
        /// and take the third.
        /// </summary>
        [Theory]
        [InlineData(1, "a")]
        [InlineData(22, "b")]
        [InlineData(12, "c")]
        [InlineData(115, "c")]
        public void RussianPluralForms(int value, string form)
        {
            Assert.Equal(form, TimeUtil.GetText(value, "a", "b", "c"));
        }
    }
}
