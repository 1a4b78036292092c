/*
 * Talks to a remote score service to fetch a leaderboard, ask what rank a given time would get,
 * and post a finished run's stats. Every request goes through Http with a callback. Results are
 * published through volatile flags that callers poll: Ready for fetched data and Submitting for a
 * post still in flight. Fetch refuses to start while an earlier fetch has not been answered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Zombiez
{
    class RankFuture
    {
        /// <summary>
        /// Starts the rank query at construction; callers poll Ready and read Rank only once it is
        /// true. A reply that is not an integer leaves Ready false and Rank at -1.
        /// </summary>
        public RankFuture(int time) {
            ready = false;
            rank = -1;
            string url = "http://www.scores.example/knight/stats/cmd/Fetch.php";
            string data = String.Format("{0}?scores_near={1}&get_rank=1", url, time);
            Http.Get(data, s => FetchCallback(s));
        }

        void FetchCallback(string res) {
            int parsed;
            if (int.TryParse(res, out parsed)) {
                rank = parsed;
                ready = true;
            }
        }

        public bool Ready {
            get { return ready; }
        }

        public int Rank {
            get { return rank; }
        }

        /// <summary>
        /// Volatile because it is written in the request callback and read by the polling code.
        /// </summary>
        volatile bool ready;
        int rank;
    }

    class HighScores
    {
        public struct Entry
        {
            public string name;
            public float time;
        }

        public const int kMaxScores = 10;
        Entry[] scores;
        int scoreCount;
        volatile bool ready;
        /// <summary>
        /// Set from Fetch until the reply is parsed; while it is set, further Fetch calls return at
        /// once.
        /// </summary>
        volatile bool working;
        static volatile bool submitting = false;

        public HighScores()
        {
            scores = new Entry[kMaxScores];
            scoreCount = 0;
            ready = false;
            working = false;
        }

        /// <summary>
        /// Reply format is URL-escaped name,milliseconds pairs joined by '&amp;'. At most kMaxScores
        /// are kept. An entry without a comma throws, and an unparsable time becomes -1 second.
        /// </summary>
        void FetchCallback(string res)
        {
            // Empty pieces are dropped, so an empty reply gives zero entries. For
            // "x,61500&y,72000" two entries come out, with times of 61.5 and 72 seconds.
            string[] lines = res.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            scoreCount = Math.Min(kMaxScores, lines.Length);
            for (int i = 0; i < scoreCount; ++i)
            {
                string[] parts = lines[i].Split(new char[] { ',' });
                scores[i].name = Uri.UnescapeDataString(parts[0]);
                if (!float.TryParse(parts[1], out scores[i].time))
                    scores[i].time = -1000.0f;
                scores[i].time /= 1000.0f;
            }
            // Ready is raised only after all entries are filled, so a reader that sees it true
            // gets a complete list.
            ready = true;
            working = false;
        }

        public void Fetch(int hourLimit)
        {
            if (working) return;
            // Clears Ready so old entries are not treated as fresh while the new reply is pending.
            ready = false;
            working = true;

            string url = "http://www.scores.example/knight/stats/cmd/Fetch.php";
            string data = String.Format("{0}?hour_limit={1}", url, hourLimit);
            Http.Get(data, s => FetchCallback(s));
        }

        public Entry[] Scores { get { return scores; } }
        public int ScoreCount { get { return scoreCount; } }
        public bool Ready { get { return ready; } }
        public static bool Submitting { get { return submitting; } }

        /// <summary>
        /// Clears the flag whatever the reply says.
        /// </summary>
        static void SubmitCallback(string res) {
            submitting = false;
        }

        /// <summary>
        /// Sends the run's stats as a key=value&amp;... string, values URL-escaped, posted encrypted.
        /// </summary>
        public static void Submit(string name, RunStats runStats) {

            // build history
            int[] buildCounts = new int[4] { 1, 1, 1, 1 };
            // A Stack's array lists the newest push first; reversing it puts the build order
            // oldest first.
            byte[] build = runStats.buildHistory.ToArray().Reverse().ToArray();
            StringBuilder buildString = new StringBuilder();
            for (int i = 0; i < build.Length; ++i) {
                // Each history byte must be 0 to 3 to index the four counts, which start at 1.
                // Pushes of 0, 2, 2 give the string "022" and counts of body 2, aether 1, luck 3,
                // devotion 1.
                buildCounts[build[i]]++;
                buildString.Append(build[i].ToString());
            }

            Dictionary<string, string> scores = new Dictionary<string, string> {
                { "version",  "100" }
            ,   { "cpu_id",  Environment.MachineName }
            ,   { "name",  name }
            ,   { "knight_name", runStats.knightName }
            ,   { "game_time",  ((int)(1000 * runStats.time)).ToString() }
            ,   { "begin_time", runStats.realBeginTime.ToString() }
            ,   { "end_time", runStats.realEndTime.ToString() }
            ,   { "frames", runStats.frames.ToString() }
            ,   { "damage_done", ((int)runStats.damageDone).ToString() }
            ,   { "damage_taken", ((int)runStats.damageTaken).ToString() }
            ,   { "dash_damage", ((int)runStats.dashDamage).ToString() }
            ,   { "holy_damage", ((int)runStats.holyDamage).ToString() }
            ,   { "smite_damage", ((int)runStats.smiteDamage).ToString() }
            ,   { "zealotry_damage", ((int)runStats.zealotryDamage).ToString() }
            ,   { "deaths", runStats.deaths.ToString() }
            ,   { "body", buildCounts[0].ToString() }
            ,   { "aether", buildCounts[1].ToString() }
            ,   { "luck", buildCounts[2].ToString() }
            ,   { "devotion", buildCounts[3].ToString() }
            ,   { "build_history", buildString.ToString() }
            };

            for (int i = 0; i < runStats.waveStarts.Length; ++i)
            {
                // Each wave's split runs to the next wave's start, and the last wave's split runs
                // to the run's total time. Starts of 0, 30, 75 with a time of 100 give 30, 45 and
                // 25 seconds, sent as milliseconds.
                float split = (i == runStats.waveStarts.Length - 1)
                    ? runStats.time - runStats.waveStarts[i] : runStats.waveStarts[i + 1] - runStats.waveStarts[i];
                scores["wave_split_" + (i + 1)] = ((int)(1000*split)).ToString();
            }

            scores["card_count"] = runStats.cardsUsed.ToString();

            StringBuilder builder = new StringBuilder();
            foreach (var pair in scores)
            {
                // Joins the pairs as key=value with '&' between them; only the values are escaped.
                if (builder.Length > 0)
                    builder.Append("&");
                builder.Append(pair.Key);
                builder.Append("=");
                builder.Append(Uri.EscapeDataString(pair.Value));
            }

            // Raised before posting, so Submitting reads true until SubmitCallback runs.
            submitting = true;
            Http.PostEncrypted("http://www.scores.example/knight/stats/cmd/Submit.php", builder.ToString(), "KnightScoresSubmitKey024", s => SubmitCallback(s));
        }
    }
}
