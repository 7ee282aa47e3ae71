/*
 * Defines a two-field device record and a static factory that returns a fresh instance with both
 * fields set to null.
 */
namespace MobileFax_Android.Wrappers
{
    public class DeviceInfo
    {
        public string DeviceID;
        public string OS;
    }
    public class DeviceInfoWrapper
    {
        public static DeviceInfo GetDeviceInfo()
        {
            return new DeviceInfo() { DeviceID = null, OS=null };
        }
    }
}
