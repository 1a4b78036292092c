/*
 * Checks the score round trip against a local ScoreServer: the default web proxy sends the game's
 * requests to it, a run goes up through HighScores.Submit, and the weekly list and ranks are read
 * back. Each of these finishes later, so Wait and Rank poll until a result is ready.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Zombiez.Stubs;
using Xunit;

namespace Zombiez.Tests
{
    public class HighScoresTests
    {
        /// <summary>
        /// Polls at most 200 times at 50 ms each, about ten seconds, then returns one last check of
        /// the condition.
        /// </summary>
        static bool Wait(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); ++i)
                Thread.Sleep(50);
            return condition();
        }

        static int Rank(int milliseconds)
        {
            RankFuture rank = new RankFuture(milliseconds);
            Assert.True(Wait(() => rank.Ready));
            return rank.Rank;
        }

        [Fact]
        public void ASubmittedRunComesBackInTheListsAndMovesTheRank()
        {
            // As the http_proxy setting does for the game, the stand-in serves the score
            // server's addresses.
            ScoreServer server = new ScoreServer(0);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            Assert.Equal(1, Rank(5000));

            RunStats run = new RunStats();
            run.Initialize();
            run.time = 4.25f;
            run.buildHistory.Push(0);
            run.buildHistory.Push(3);
            HighScores.Submit("Percival & Kay=1", run);
            Assert.True(Wait(() => !HighScores.Submitting));

            HighScores weekly = new HighScores();
            weekly.Fetch(168);
            Assert.True(Wait(() => weekly.Ready));
            HighScores.Entry entry = weekly.Scores.Take(weekly.ScoreCount).Single(e => e.name == "Percival & Kay=1");
            Assert.Equal(4.25f, entry.time);
            // With one stored time of 4250 ms, a time of 5000 ms ranks second and 4000 ms ranks
            // first.
            Assert.Equal(2, Rank(5000));
            Assert.Equal(1, Rank(4000));
        }
    }
}
