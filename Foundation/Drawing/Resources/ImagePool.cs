using System.Drawing;

namespace Fensanix.Foundation.Drawing.Resources
{
    /// <summary>
    /// The designers' icons, embedded in this assembly and each loaded once. The art is missing:
    /// every PNG is a blank 16x16 placeholder.
    /// </summary>
    public static class ImagePool
    {
        public static readonly Image Help2 = Load("Help2");
        public static readonly Image MediaStop = Load("MediaStop");
        public static readonly Image MediaPlayGreen = Load("MediaPlayGreen");
        public static readonly Image Message = Load("Message");
        public static readonly Image Mail = Load("Mail");
        public static readonly Image MailForward = Load("MailForward");

        private static Image Load(string name)
        {
            return Image.FromStream(typeof(ImagePool).Assembly.GetManifestResourceStream(typeof(ImagePool).Namespace + "." + name + ".png"));
        }
    }
}
