/*
 * Checks that Logs.Write appends a message to today's log file under the application base folder,
 * and that passing false writes nothing.
 */
using System;
using System.IO;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class LogsTests
    {
        [Fact]
        public void Write_AppendsMessageToTodaysFile_AndSkipsWhenNotSaved()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "_log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // GUIDs make both messages unique, so lines left in the shared daily file by earlier
            // runs cannot decide the checks.
            string saved = "saved-" + Guid.NewGuid();
            string skipped = "skipped-" + Guid.NewGuid();

            Logs.Write(saved);
            Logs.Write(skipped, false);

            string text = File.ReadAllText(file);
            Assert.Contains(saved, text);
            Assert.DoesNotContain(skipped, text);
        }
    }
}
