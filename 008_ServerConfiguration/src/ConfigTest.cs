/*
 * Holds one check's type, target and description, plus a bitmap result that stays null until
 * assigned.
 */
namespace ServerConfiguration
{
    public class ConfigTest
    {
        public string TestType { get; set; }
        public string Target { get; set; }
        public string Description { get; set; }
        public System.Windows.Media.Imaging.BitmapImage Result { get; set; } = null;

    }
}
