/*
 * Checks rules that need no running game: Physics bounds, parsing of a score-list reply, and how
 * Options loads foreign, missing and saved files.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace Zombiez.Tests
{
    public class RulesTests
    {
        [Fact]
        public void BodiesAreKeptInsideTheBoundsByTheirRadius()
        {
            Physics physics = new Physics();
            physics.boundMin = new Vector2(0.0f, 0.0f);
            physics.boundMax = new Vector2(100.0f, 100.0f);
            Body body = new Body(null);
            body.rad = 10.0f;
            body.pos = body.oldPos = new Vector2(-50.0f, 150.0f);
            physics.AddBody(body);

            physics.Apply();

            // Each coordinate is clamped to the bounds shrunk by the radius, 10 to 90, so x -50
            // becomes 10 and y 150 becomes 90.
            Assert.Equal(new Vector2(10.0f, 90.0f), body.pos);
        }

        [Fact]
        public void ScoreListsKeepTheFirstTenAndAnUnreadableTimeBecomesMinusOneSecond()
        {
            HighScores scores = new HighScores();
            // The reply holds fourteen name,milliseconds pairs joined by '&', and the second pair
            // has the unreadable time x.
            string reply = "Lancelot,61250&Gawain,x&" + string.Join("&", Enumerable.Range(0, 12).Select(i => "K" + i + "," + i));
            GameFixture.Call(scores, "FetchCallback", reply);

            Assert.True(scores.Ready);
            Assert.Equal(HighScores.kMaxScores, scores.ScoreCount);
            Assert.Equal("Lancelot", scores.Scores[0].name);
            // 61250 ms is read as 61.25 s.
            Assert.Equal(61.25f, scores.Scores[0].time);
            Assert.Equal(-1.0f, scores.Scores[1].time);
        }

        [Fact]
        public void OptionsFromAnotherKindOfFileLeaveTheDefaults()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Settings><mist>0</mist><sound>0</sound></Settings>");
            Options options = new Options();
            // A file with another root element leaves sound and fastAndUgly at the values a new
            // Options has, and a missing file does the same below.
            options.Load(path);
            Assert.True(options.sound);
            Assert.False(options.fastAndUgly);

            options.Load(path + ".missing");
            Assert.True(options.sound);
            File.Delete(path);
        }

        [Fact]
        public void AnEmptyPlayerNameIsLoadedAsEmpty()
        {
            string path = Path.GetTempFileName();
            // A new Options is saved as it is, and loading that file replaces a set name with the
            // empty string.
            new Options().Save(path);
            Options options = new Options();
            options.playerName = "Gawain";
            options.Load(path);
            Assert.Equal("", options.playerName);
            File.Delete(path);
        }
    }
}
