// Stand-in for XNA Game Studio 3.1's Guide and its enums (Microsoft.Xna.Framework.GamerServices).
// No Guide is ever shown (IsVisible is false). The build is a trial and stays one: only a test may
// set IsTrialMode. ShowSignIn signs the user's login name in on PlayerIndex.One at once; the storage
// selector calls back at once with a connected device; a message box is printed to the console and
// answers with its default button on the next frame. Leaves out the keyboard input box, the other
// Show* screens and the PlayerIndex overloads.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>The Xbox Guide.</summary>
    public static class Guide
    {
        private static readonly object sync = new object();
        private static List<GuideResult> pendingMessageBoxes = new List<GuideResult>();

        static Guide()
        {
            IsTrialMode = true;
        }

        /// <summary>True: the stand-in's build is never bought.</summary>
        public static bool IsTrialMode { get; internal set; }

        public static bool SimulateTrialMode { get; set; }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static NotificationPosition NotificationPosition { get; set; }

        /// <summary>Signs the user's login name in on PlayerIndex.One (to Live too when onlineOnly);
        /// an online sign-in upgrades a local one.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            lock (Gamer.SignedIn)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
                if (gamer == null)
                {
                    Gamer.SignedIn.Add(new SignedInGamer(Environment.UserName, PlayerIndex.One, onlineOnly));
                }
                else if (onlineOnly)
                {
                    gamer.IsSignedInToLive = true;
                }
            }
        }

        /// <summary>Says that the Marketplace opened, and leaves the build unpaid.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace (stand-in): nothing can be bought here; the game stays a trial.");
        }

        /// <summary>Calls back at once (on this thread) with a connected device.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            GuideResult result = new GuideResult(state);
            result.Device = new StorageDevice();
            result.Complete(true);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((GuideResult)result).Device;
        }

        /// <summary>Prints the title and text; the box answers with the default button on the next frame.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title);
            Console.WriteLine(text);
            GuideResult result = new GuideResult(state);
            result.Button = focusButton;
            result.Callback = callback;
            lock (sync)
            {
                pendingMessageBoxes.Add(result);
            }
            return result;
        }

        /// <summary>The index of the button chosen.</summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((GuideResult)result).Button;
        }

        /// <summary>Called by Game.Tick: completes the message boxes shown before this frame.</summary>
        internal static void Pump()
        {
            List<GuideResult> due;
            lock (sync)
            {
                due = pendingMessageBoxes;
                pendingMessageBoxes = new List<GuideResult>();
            }
            foreach (GuideResult result in due)
            {
                result.Complete(false);
                if (result.Callback != null)
                {
                    result.Callback(result);
                }
            }
        }

        /// <summary>Back to the start: trial on, nobody signed in, no message boxes pending.</summary>
        internal static void Reset()
        {
            IsTrialMode = true;
            SimulateTrialMode = false;
            lock (Gamer.SignedIn)
            {
                Gamer.SignedIn.Clear();
            }
            lock (sync)
            {
                pendingMessageBoxes.Clear();
            }
        }

        /// <summary>The result of a Begin call.</summary>
        private sealed class GuideResult : IAsyncResult
        {
            private readonly ManualResetEvent done = new ManualResetEvent(false);

            public GuideResult(object state)
            {
                AsyncState = state;
            }

            public AsyncCallback Callback;
            public StorageDevice Device;
            public int? Button;

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return done; }
            }

            public bool CompletedSynchronously { get; private set; }

            public bool IsCompleted { get; private set; }

            public void Complete(bool synchronously)
            {
                CompletedSynchronously = synchronously;
                IsCompleted = true;
                done.Set();
            }
        }
    }

    /// <summary>Message box icons.</summary>
    public enum MessageBoxIcon
    {
        None,
    }

    /// <summary>Where the Guide's notifications appear.</summary>
    public enum NotificationPosition
    {
        BottomCenter,
    }
}
