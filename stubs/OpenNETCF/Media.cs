// Stand-in for OpenNETCF.Media.SoundPlayer: hands on to System.Media.SoundPlayer where the host has a
// sound device, and plays nothing where it has none (there Mono's player never leaves its play loop).
namespace OpenNETCF.Media
{
    public class SoundPlayer
    {
        static readonly bool HasSoundDevice = System.Environment.OSVersion.Platform != System.PlatformID.Unix
            || System.IO.Directory.Exists("/dev/snd") && System.IO.Directory.GetFiles("/dev/snd", "pcmC*D*p").Length > 0;

        readonly System.Media.SoundPlayer player = new System.Media.SoundPlayer();

        public string SoundLocation
        {
            set { player.SoundLocation = value; }
        }

        public void Play()
        {
            if (HasSoundDevice) player.Play();
        }
    }
}
