using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using LorreNor.Common;

namespace LorreNor.Activation
{
    /// <summary>
    /// The licence check. Its state lives in DataStorage.ActivationDirectory: the start of the
    /// one trial, and a key that the licence server accepted. A key is recorded only on the
    /// server's acceptance, and a recorded key is checked with the server again at every start.
    /// </summary>
    public static class Activator
    {
        /// <summary>
        /// The vendor's licence server. It is asked with GET ?key=KEY and answers VALID, or
        /// INVALID with the reason on the next line.
        /// </summary>
        public static string LICENCE_SERVER = "http://licence.vendor.example/activate";

        public static readonly TimeSpan TRIAL_PERIOD = TimeSpan.FromDays(30);

        private const string TRIAL_FILE = "trial.dat";
        private const string KEY_FILE = "licence.key";

        private static string TrialFile => Path.Combine(DataStorage.ActivationDirectory, TRIAL_FILE);
        private static string KeyFile => Path.Combine(DataStorage.ActivationDirectory, KEY_FILE);

        /// <summary>
        /// Starts the trial the first time; later calls report that same trial. A key file is no
        /// activation here: only the server's acceptance counts.
        /// </summary>
        public static ActivationResult StartTrial()
        {
            if (!File.Exists(TrialFile))
                File.WriteAllText(TrialFile, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            return RecordedTrial();
        }

        public static async Task<ActivationResult> Activate(string key)
        {
            ActivationResult result = await AskServer(key);
            if (result.Status == ActivationStatus.AlreadyActivated)
                File.WriteAllText(KeyFile, key);
            return result;
        }

        public static async Task<ActivationResult> VerifyActivation()
        {
            if (File.Exists(KeyFile))
                return await AskServer(File.ReadAllText(KeyFile).Trim());
            if (File.Exists(TrialFile))
                return RecordedTrial();
            return new ActivationResult(ActivationStatus.Undefined);
        }

        /// <summary>
        /// A recorded start later than now, or one that cannot be read, cannot give a longer
        /// trial: it ends now.
        /// </summary>
        private static ActivationResult RecordedTrial()
        {
            bool read = DateTime.TryParse(File.ReadAllText(TrialFile).Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime start);
            start = start.ToUniversalTime();
            DateTime end = !read || start > DateTime.UtcNow ? DateTime.UtcNow : start + TRIAL_PERIOD;
            return new ActivationResult(ActivationStatus.TrailStarted, end.ToLocalTime());
        }

        private static async Task<ActivationResult> AskServer(string key)
        {
            string answer;
            try
            {
                answer = await Server.GetRequestAsync(LICENCE_SERVER + "?key=" + Uri.EscapeDataString(key));
            }
            catch (Exception ex)
            {
                return new ActivationResult(ActivationStatus.Undefined, error: "The licence server could not be reached: " + ex.Message);
            }

            string[] lines = answer.Split(new[] { '\n' }, 2);
            if (lines[0].Trim() == "VALID")
                return new ActivationResult(ActivationStatus.AlreadyActivated);
            return new ActivationResult(ActivationStatus.InvalidKey, error: lines.Length > 1 ? lines[1].Trim() : "The key was refused.");
        }
    }
}
