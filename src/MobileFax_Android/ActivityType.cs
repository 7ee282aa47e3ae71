/*
 * Numeric codes for the screens and actions the app launches; values run 1 to 14, with 5 not
 * assigned.
 */
namespace MobileFax_Android
{
    public enum ActivityType
    {
        LogIn = 1,
        CreateUser = 2,
        ModifyUser = 3,
        Account = 4,
        ChargeCreditUri = 6,
        SelectDocument = 7,
        CoverPage = 8,
        Camera = 9,
        Gallery = 10,
        Send = 11,
        PickContact = 12,
        MyCamera= 13,
        FaxHistory = 14

    }

}
