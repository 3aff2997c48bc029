/*
 * Tests the shared GalronexLog.Instance singleton by writing a message and reading it back from
 * the current day's file in its logs folder. Each message carries a new Guid, so its line can be
 * told apart from lines written by earlier runs or other tests.
 */
using System;
using System.IO;
using System.Linq;
using TorviLio;
using Xunit;

namespace DalreMex.Tests
{
    public class GalronexLogTests
    {
        /// <summary>
        /// The file name is the logs path joined with today's date as yyyyMMdd plus _log.txt, so
        /// these tests expect one log file per day.
        /// </summary>
        static string TodaysFile()
        {
            return Path.Combine(GalronexLog.Instance.GetLogsPath(), $"{DateTime.Now:yyyyMMdd}_log.txt");
        }

        [Fact]
        public void Log_WritesTheLevelAndMessageToTheDaysFileUnderLogs()
        {
            var log = GalronexLog.Instance;
            log.SetLogLevel(LoggingLevel.DEBUG);
            var message = "written " + Guid.NewGuid();

            log.Log(message, LoggingLevel.Warn);

            // Single requires the Guid-tagged message on exactly one line, so writing it twice
            // fails the test as well as writing it nowhere.
            var line = File.ReadAllLines(TodaysFile()).Single(l => l.Contains(message));
            // Passing Warn is expected to print as WARNING, both as the line's prefix and in
            // brackets just before the message.
            Assert.StartsWith("WARNING: ", line);
            Assert.EndsWith("[WARNING] " + message, line);
        }

        [Fact]
        public void Log_SkipsLevelsBelowTheSetOne()
        {
            var log = GalronexLog.Instance;
            log.SetLogLevel(LoggingLevel.WARNING);
            var skipped = "skipped " + Guid.NewGuid();
            var kept = "kept " + Guid.NewGuid();

            log.Log(skipped, LoggingLevel.Verbose);
            log.Log(kept, LoggingLevel.ERROR);
            // The level goes back to DEBUG on the shared instance before the asserts run, so a
            // failed assert still leaves it unfiltered.
            log.SetLogLevel(LoggingLevel.DEBUG);

            var text = File.ReadAllText(TodaysFile());
            Assert.DoesNotContain(skipped, text);
            Assert.Contains("[ERROR] " + kept, text);
        }
    }
}
