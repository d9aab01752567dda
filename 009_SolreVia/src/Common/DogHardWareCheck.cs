namespace SolreVia.Common
{
    /// <summary>
    /// Stand-in for the USB dongle SDK (a device that can't be had here): it finds no dongle.
    /// </summary>
    public class DogHardWareCheck
    {
        public bool CheckLink()
        {
            return false;
        }
    }
}
