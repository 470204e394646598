// Stand-in for the device's notification LED (OpenNETCF.WindowsCE.Notification.Led), which the
// program uses as its vibration motor. This host has none, so setting it changes nothing.
namespace OpenNETCF.WindowsCE.Notification
{
    public class Led
    {
        public enum LedState { Off, On }

        public void SetLedStatus(int led, LedState state)
        {
        }
    }
}
