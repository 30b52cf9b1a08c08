namespace SEEConfigServiceForIIS.Enums
{
    public enum SEERootDirElementEnum
    {
        /// <summary>
        /// SEERoot itself, with the folders the EMS reads: SystemConfiguration and Users.
        /// </summary>
        Root,
    }
}
