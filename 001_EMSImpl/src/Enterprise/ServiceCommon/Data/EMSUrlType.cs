namespace Enterprise.ServiceCommon.Data
{
    /// <summary>
    /// The base URLs the EMS hands to its clients; each is the appSetting "[type]BaseURL".
    /// </summary>
    public enum EMSUrlType
    {
        StorageAccount,
    }
}
