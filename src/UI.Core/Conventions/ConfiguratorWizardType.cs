namespace UI.Core.Conventions
{
    /// <summary>
    /// NotSet is zero, so a default field reads as NotSet, not Online.
    /// </summary>
    public enum ConfigurationType
    {
        /// <summary>
        /// DON'T USE AS INPUT! Only for initialization!
        /// </summary>
        NotSet,
        Online,
        Offline,
    }

    public enum ConfiguratorWizardViews
    {
        Home,
        Offline,
        OfflineGroup
    }
}
