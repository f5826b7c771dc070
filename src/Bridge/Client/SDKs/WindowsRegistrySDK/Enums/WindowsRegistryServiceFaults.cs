namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    /// <summary>
    /// Fault numbers of the registry service; each maps to one code of WindowsRegistryServiceErrors.
    /// </summary>
    public enum WindowsRegistryServiceFaults
    {
        FunctionNotFoundError = 1,
        InternalError,
        KeyPathNullError,
        KeyPathNotFoundError,
        InvalidRootKeyError,
        RegValueNameNullError,
        InvalidRequestedValueDataType,
        WriteDataValueNullError,
        KeyPathNotAllowedError
    }
}
