/*
 * Tests money formatting, document numbering and billed-duration rounding of the billing module
 * without WPF or a database. Private static methods are reached through reflection by
 * CallPrivateStatic. Culture-dependent checks run inside WithCulture, which restores the thread's
 * previous culture in a finally block, even when an assertion throws.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using RENRAFEN.Modules.Billing;
using Xunit;

namespace telriNo.Tests
{
    // Billing rules of 004 that need neither WPF nor SQL Server.
    public class BillingTests
    {
        /// <summary>
        /// Looks the method up by name among non-public statics, so a misspelled name makes
        /// GetMethod return null and Invoke throw a NullReferenceException.
        /// </summary>
        static object CallPrivateStatic(Type type, string name, params object[] args)
        {
            return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static void WithCulture(string name, Action action)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void Money_TotalWrittenOnTheBillReadsBackForStoring()
        {
            WithCulture("de-DE", () =>
            {
                // Rounds 1234.567 to two decimals and uses the German group and decimal
                // separators; reading the text back gives 1234.57, compared to two places.
                string text = Money.SetMoney(1234.567, "€");
                Assert.Equal("1.234,57 €", text);

                double value;
                Assert.True(Money.GetMoney(text, "€", out value));
                Assert.Equal(1234.57, value, 2);
            });
        }

        [Fact]
        public void Money_UnreadableTextIsRefused()
        {
            double value;
            // A failed read reports false and leaves the out value at 0.
            Assert.False(Money.GetMoney("zwölf €", "€", out value));
            Assert.Equal(0, value);
        }

        [Fact]
        public void DocumentNumber_PaddedToCharCountBetweenPrefixAndSuffix()
        {
            // A char count of 5 pads 42 to 00042; a count of 0 leaves the number unpadded.
            Assert.Equal("RE-00042/26", CallPrivateStatic(typeof(DocumentNumberManager), "CreateDocNumber", "RE-", "/26", 5, 42L));
            Assert.Equal("RE-42", CallPrivateStatic(typeof(DocumentNumberManager), "CreateDocNumber", "RE-", "", 0, 42L));
        }

        [Fact]
        public void BilledMinutes_RoundUpToTheContractStep()
        {
            DateTime start = new DateTime(2026, 3, 2, 8, 0, 0);
            // 61 minutes 10 seconds: the started minute counts, then up to the next quarter hour.
            Assert.Equal(75, CallPrivateStatic(typeof(BillingWrapper), "getDuration", start, start.AddMinutes(61).AddSeconds(10), 15));
            // With a step of 1, the started minute turns 61 min 10 s into 62, and a step of 0
            // yields 0 even for two hours.
            Assert.Equal(62, CallPrivateStatic(typeof(BillingWrapper), "getDuration", start, start.AddMinutes(61).AddSeconds(10), 1));
            Assert.Equal(0, CallPrivateStatic(typeof(BillingWrapper), "getDuration", start, start.AddHours(2), 0));
        }
    }
}
