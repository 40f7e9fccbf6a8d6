using System;

namespace LorreNor.Activation
{
    public class ActivationResult
    {
        public ActivationResult(ActivationStatus status, DateTime trialEnd = default(DateTime), string error = null)
        {
            Status = status;
            TrialEnd = trialEnd;
            Error = error;
        }

        public ActivationStatus Status { get; }

        /// <summary>
        /// The local time a trial ends; only set for a trial.
        /// </summary>
        public DateTime TrialEnd { get; }

        /// <summary>
        /// Why a key was refused or the server could not be asked.
        /// </summary>
        public string Error { get; }

        public bool IsWithinTrialPeriod() => Status == ActivationStatus.TRIAL && DateTime.Now < TrialEnd;
    }
}
