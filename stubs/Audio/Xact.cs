// Stand-in for XNA Game Studio 3.1's XACT audio: AudioEngine, WaveBank and SoundBank. Nothing is played:
// the constructors only check that the file exists (path relative to the exe folder, '\' becomes '/'),
// PlayCue is silent (after Dispose it throws ObjectDisposedException, as XNA's does), and Dispose may be
// called any number of times. Leaves out cues, categories, variables, Update, streaming wave banks and
// the other members.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>An XACT engine made from a global settings (.xgs) file.</summary>
    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile)
        {
            CheckFile(settingsFile);
        }

        public void Dispose()
        {
        }

        /// <summary>Throws FileNotFoundException when the file is not under the exe folder.</summary>
        internal static void CheckFile(string path)
        {
            string fullPath = Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/'));
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("XACT file not found: " + fullPath, fullPath);
            }
        }
    }

    /// <summary>A wave bank (.xwb) of an engine.</summary>
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
            AudioEngine.CheckFile(nonStreamingWaveBankFilename);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A sound bank (.xsb) of an engine; its cues are silent.</summary>
    public class SoundBank : IDisposable
    {
        private bool isDisposed;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioEngine.CheckFile(filename);
        }

        public void PlayCue(string name)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("SoundBank");
            }
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
