/*
 * Checks the licence activation and trial flow, each test against its own fresh temporary
 * directory. The constructor points DataStorage at that directory. Dispose clears it and restores
 * the licence server address, so every test starts with no recorded trial or key and leaves the
 * static state as it found it. Trial tests work on the file that StartTrial writes there.
 * Activation tests point Activator at a local LicenceServerStandIn and check the reported status,
 * and that a refusal or failure writes nothing.
 */
using System;
using System.IO;
using LorreNor.Activation;
using LorreNor.Common;
using LorreNor.Stubs;
using Xunit;
using Activator = LorreNor.Activation.Activator;

namespace LorreNor.Tests
{
    public class ActivationTests : IDisposable
    {
        private readonly string _directory = TestSupport.NewTempDirectory();
        /// <summary>
        /// Captured when the test object is built, before any test changes it, so Dispose can put
        /// the static address back.
        /// </summary>
        private readonly string _server = Activator.LICENCE_SERVER;

        public ActivationTests()
        {
            DataStorage.ActivationDirectory = _directory;
        }

        public void Dispose()
        {
            DataStorage.ActivationDirectory = null;
            Activator.LICENCE_SERVER = _server;
        }

        [Fact]
        public void StartTrial_RunsThirtyDaysOnceAndAgainReportsTheSameEnd()
        {
            var first = Activator.StartTrial();
            Assert.Equal(ActivationStatus.TRIAL, first.Status);
            Assert.True(first.IsWithinTrialPeriod());
            // The recorded end is 30 days from the start, so it must fall within the last minute
            // before now plus 30 days.
            Assert.InRange(first.TrialEnd, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));

            var second = Activator.StartTrial();
            // A second start does not restart the trial: it reports TrailStarted with the first
            // end, and verification reads back that same end.
            Assert.Equal(ActivationStatus.TrailStarted, second.Status);
            Assert.Equal(first.TrialEnd, second.TrialEnd);
            Assert.Equal(first.TrialEnd, Activator.VerifyActivation().Result.TrialEnd);
        }

        [Fact]
        public void RecordedTrial_OlderThanThirtyDaysIsOver_AndOneInTheFutureOrUnreadableEndsNow()
        {
            Activator.StartTrial();
            // StartTrial records exactly one file; the test rewrites its contents to fake other
            // start times.
            string trialFile = Assert.Single(Directory.GetFiles(_directory));

            // A start 31 days ago is past the 30-day window, so the trial shows as over while
            // keeping TRIAL status, and another StartTrial does not renew it.
            File.WriteAllText(trialFile, DateTime.UtcNow.AddDays(-31).ToString("o"));
            var expired = Activator.VerifyActivation().Result;
            Assert.Equal(ActivationStatus.TRIAL, expired.Status);
            Assert.False(expired.IsWithinTrialPeriod());
            Assert.False(Activator.StartTrial().IsWithinTrialPeriod());

            // A start 300 days in the future is not accepted as a running trial either.
            File.WriteAllText(trialFile, DateTime.UtcNow.AddDays(300).ToString("o"));
            Assert.False(Activator.VerifyActivation().Result.IsWithinTrialPeriod());

            File.WriteAllText(trialFile, "not a date");
            foreach (var unreadable in new[] { Activator.VerifyActivation().Result, Activator.StartTrial() })
            {
                Assert.Equal(ActivationStatus.TRIAL, unreadable.Status);
                Assert.False(unreadable.IsWithinTrialPeriod());
            }
        }

        [Fact]
        public void Activate_AgainstTheStandInIsRefusedAndRecordsNothing()
        {
            using (var server = new LicenceServerStandIn())
            {
                Activator.LICENCE_SERVER = server.Address;
                var result = Activator.Activate("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY").Result;
                Assert.Equal(ActivationStatus.InvalidKey, result.Status);
                Assert.Contains("not valid", result.Error);
            }
            Assert.Empty(Directory.GetFiles(_directory));
            // With nothing recorded after the refusal, verification reports Undefined and a trial
            // can still begin.
            Assert.Equal(ActivationStatus.Undefined, Activator.VerifyActivation().Result.Status);
            Assert.Equal(ActivationStatus.TRIAL, Activator.StartTrial().Status);
        }

        [Fact]
        public void StartTrial_AfterAHandWrittenKeyIsRefusedReportsNoActivation()
        {
            // A key file written by hand is checked against the server on verification, and after
            // its refusal StartTrial still reports TRIAL.
            File.WriteAllText(Path.Combine(_directory, "licence.key"), "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY");
            using (var server = new LicenceServerStandIn())
            {
                Activator.LICENCE_SERVER = server.Address;
                Assert.Equal(ActivationStatus.InvalidKey, Activator.VerifyActivation().Result.Status);
                Assert.Equal(ActivationStatus.TRIAL, Activator.StartTrial().Status);
            }
        }

        [Fact]
        public void Activate_WithNoServerIsUndefined()
        {
            // The server is disposed at once, so the address points at nothing listening; Activate
            // then reports Undefined with an error rather than InvalidKey.
            using (var server = new LicenceServerStandIn())
                Activator.LICENCE_SERVER = server.Address;
            var result = Activator.Activate("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY").Result;
            Assert.Equal(ActivationStatus.Undefined, result.Status);
            Assert.NotNull(result.Error);
            Assert.Empty(Directory.GetFiles(_directory));
        }
    }
}
