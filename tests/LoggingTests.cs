/*
 * Checks the agent's LoggingService on a log file filled with 21 × 1024 lines of 1023 x's, roughly
 * 21 MiB. OptimizeLogFileSize is expected to keep half of them and write a purge notice. Then an
 * exception thrown 40 calls deep, whose message holds a password, is logged. The asserts check
 * that the password is masked and the stack trace is cut.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FenleLio.SecureConnect.Logging;
using Xunit;

namespace FenleLio.SecureConnect.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void ExceptionsAreMaskedAndCutAndAnOversizedLogFileIsHalved()
        {
            // The log file's name in NLog.config is relative to the program's folder; the agent runs from there.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var logger = new LoggingService(new HiddenLogger());
            File.WriteAllLines(logger.LogFilePath, Enumerable.Repeat(new string('x', 1023), 21 * 1024));

            logger.OptimizeLogFileSize();
            try
            {
                Throw(40);
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }

            var log = File.ReadAllText(logger.LogFilePath);
            // 21 × 1024 / 2 = 10752 filler lines must survive the halving.
            Assert.Equal(21 * 1024 / 2, log.Split('\n').Count(line => line.StartsWith("xxx")));
            Assert.Contains("Log file intentionally purged to reduce storage space utilized", log);
            Assert.Contains("{\"Password\":\"xxxxxxx\"}", log);
            Assert.DoesNotContain("hunter2", log);
            // Throw runs 41 frames deep (depth 40 down to 0), so an uncut trace would name it 41
            // times; 1 to 10 proves the trace was cut.
            Assert.InRange(Regex.Matches(log, "LoggingTests.Throw").Count, 1, 10);
        }

        private static void Throw(int depth)
        {
            if (depth == 0)
            {
                throw new InvalidOperationException("{\"Password\":\"hunter2\"}");
            }
            Throw(depth - 1);
        }
    }
}
