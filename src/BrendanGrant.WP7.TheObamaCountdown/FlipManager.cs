/*
 * Runs a background animation loop. The page registers its flipping text boxes, and the first
 * Start call queues a single thread-pool worker. That worker picks a random registered box every
 * two seconds and calls Flip on it, forever.
 */
using System;
using System.Threading;

namespace BrendanGrant.WP7.TheObamaCountdown {

    internal class FlipManager {
        private static bool hasStarted = false;
        private static object LockObj = new object();
        internal static FlippingTextBox[] FlippingTextBoxes;


        internal static void Register(params FlippingTextBox[] flippingTextBoxes) {
            FlipManager.FlippingTextBoxes = flippingTextBoxes;
        }

        /// <summary>
        /// The lock and the hasStarted flag make every Start call after the first a no-op, so only
        /// one loop ever runs.
        /// </summary>
        internal static void Start() {
            lock (LockObj) {
                if (!hasStarted) {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(FlipManagerStart));
                    hasStarted = true;
                }
            }
        }

        private static void FlipManagerStart(object o) {
            Random r = new Random(DateTime.Now.Millisecond);
            int flipIndex;

            while (true) {
                // The loop reads the static array on each pass, so Register must run before Start,
                // and a later Register retargets the loop. With four boxes the index is 0 to 3.
                flipIndex = r.Next(0, FlippingTextBoxes.Length);
                FlippingTextBoxes[flipIndex].Flip();
                Thread.Sleep(2000);
            }
        }
    }

}
