namespace LorreNor.Activation
{
    /// <summary>
    /// The state of the licence. The dialog's names and the window's names stand for the same
    /// values: an activation that succeeded is ACTIVE, a trial that was started is TRIAL.
    /// </summary>
    public enum ActivationStatus
    {
        Undefined,
        ACTIVE,
        AlreadyActivated = ACTIVE,
        TRIAL,
        TrailStarted = TRIAL,
        InvalidKey
    }
}
