namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    // The below set of Service commands are sent from PsdrDesktopExtension to PsdrNTService
    public enum HPServiceCommands
    {
        /// <summary>
        /// Ordinal values start at 0, so reordering changes what the receiver sees.
        /// </summary>
        UnInstallNTServiceAndMonitor,
        UpgradePSDr
    }
}
