// Stand-in for Plugin.Maui.Audio (not served here): a player reads the sound it is given and
// reports each time it is played; the host prints that.
namespace Plugin.Maui.Audio
{
    public interface IAudioPlayer : IDisposable
    {
        double Duration { get; }
        void Play();
    }

    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream);
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; } = new AudioManager();

        /// <summary>Raised with the player each time a sound plays.</summary>
        public static event Action<IAudioPlayer> Played;

        public IAudioPlayer CreatePlayer(Stream audioStream)
        {
            using var copy = new MemoryStream();
            audioStream.CopyTo(copy);
            return new Player(copy.ToArray());
        }

        sealed class Player : IAudioPlayer
        {
            readonly byte[] sound;

            public Player(byte[] sound) => this.sound = sound;

            /// <summary>Seconds of sound, from the WAV header's byte rate and data size.</summary>
            public double Duration
            {
                get
                {
                    if (sound.Length < 44 || sound[0] != 'R' || sound[8] != 'W')
                    {
                        return 0;
                    }

                    var byteRate = BitConverter.ToInt32(sound, 28);
                    return byteRate == 0 ? 0 : (double)(sound.Length - 44) / byteRate;
                }
            }

            public void Play() => Played?.Invoke(this);

            public void Dispose() { }
        }
    }
}
