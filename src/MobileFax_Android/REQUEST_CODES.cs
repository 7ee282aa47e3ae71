namespace MobileFax_Android
{
    /// <summary>
    /// Request codes of the activities started for a result, numbered as their ActivityType.
    /// </summary>
    public enum REQUEST_CODES
    {
        CREATE_USER = 2,
        CHECK_FAX_STATUS = 4,
        FINISH_APP = 6,
        CONTACT_REQUEST = 12,
        FAX_HISTORY = 14
    }
}
