/*
 * Pings each configured address in turn, round after round, until a key is pressed, logging either
 * the round-trip time or the failure together with a per-address count of consecutive successes or
 * errors. A 100 ms background timer increments a shared tick counter. Each round copies that
 * counter, resets it, and logs it in a header along with the seconds elapsed since the previous
 * round. Startup order is timer first, then log, then the loop; shutdown stops and disposes the
 * timer before the log is closed.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;
using PingEmailSentinelConsole.Properties;
using System.Timers;
using Jaltevo.Tools.Logging;

namespace PingEmailSentinelConsole
{
    class Program
    {
        /// <summary>
        /// Indexed like AdressesToCheck. A failure increments the fail count and zeroes the success
        /// count, and a success does the reverse, so after an address's first test at most one of
        /// its pair is nonzero.
        /// </summary>
        static int[] nbrConsecutiveFail;
        static int[] nbrConsecutiveSuccess;

        static void Main(string[] args)
        {
            Ping pingSender;
            PingReply reply;
            
            DateTime lastReferenceTest;
            DateTime thisReferenceTest;
            
            System.Timers.Timer timerBackgroundIteration;
            int backgroundIteration;
            int backgroundInt;

            backgroundIteration = 0;

            pingSender = new Ping();
            nbrConsecutiveFail = new int[Settings.Default.AdressesToCheck.Count];
            nbrConsecutiveSuccess = new int[Settings.Default.AdressesToCheck.Count];
            lastReferenceTest = DateTime.Now;
            thisReferenceTest = DateTime.Now;

            // Create a timer with a 100 ms interval.
            timerBackgroundIteration = new System.Timers.Timer(100);
            backgroundInt = 0;
            // Hook up the Elapsed event for the timer. 
            timerBackgroundIteration.Elapsed += (source, e) => { backgroundInt++; };
            timerBackgroundIteration.Enabled = true;

            // Open Log, THIS MUST STAY AFTER TIMER, to ensure counter
            Log.OpenLog();

            do
            {
                lastReferenceTest = thisReferenceTest;
                // Ticks counted since the previous round's second reset, which gives a rough
                // tick-based measure of the round next to the clock-based one.
                backgroundIteration = backgroundInt;
                backgroundInt = 0;
                // The gap to lastReferenceTest covers the whole previous round, pings plus sleep.
                // For example, 2345 ms is logged as 2.3 s and, being above a 2000 ms threshold,
                // also gets the Roundtrip Max marker.
                thisReferenceTest = DateTime.Now;

                // Écris la date
                Log.WriteLine(String.Format("----------- {0} ------------ LastTestMS = {1:0.0} s ({3}) {2},", thisReferenceTest,
                    thisReferenceTest.Subtract(lastReferenceTest).TotalMilliseconds / 1000d, 
                    (thisReferenceTest.Subtract(lastReferenceTest).TotalMilliseconds > Settings.Default.TestRoundtripMaxMarningMilliseconds) ? " *** Roundtrip Max Reached ***" : "", backgroundIteration), true);
                
                // Zeroing here as well keeps ticks spent writing the header out of the next count.
                backgroundInt = 0; // Reset Background iteration before start

                // Testing network
                for (int i = 0; i < Settings.Default.AdressesToCheck.Count; i++)
                {
                    try
                    {
                        // Send blocks for up to PingTimeoutMilliseconds per address. With a 500 ms
                        // timeout, three unreachable addresses lengthen the round by about 1.5 s.
                        reply = pingSender.Send(Settings.Default.AdressesToCheck[i], Settings.Default.PingTimeoutMilliseconds);
                    }
                    catch (Exception ex) when (ex is PingException || ex is System.Net.Sockets.SocketException)
                    {
                        nbrConsecutiveFail[i]++;
                        nbrConsecutiveSuccess[i] = 0;
                        // Logs the inner exception's message when there is one, otherwise the
                        // outer message.
                        if (ex.InnerException != null)
                        {
                            Log.WriteLine(string.Format("{0} : ******** ERROR ******* {1} ({2} consecutive errors)", Settings.Default.AdressesToCheck[i], ex.InnerException.Message, nbrConsecutiveFail[i]), true);
                        }
                        else
                        {
                            Log.WriteLine(string.Format("{0} : ******** ERROR ******* {1} ({2} consecutive errors)", Settings.Default.AdressesToCheck[i], ex.Message, nbrConsecutiveFail[i]), true);
                        }
                        // Skips the status check, because reply holds no result from this address
                        // on this path.
                        continue;
                    }
                    if (reply.Status == IPStatus.Success)
                    {
                        nbrConsecutiveFail[i] = 0;
                        nbrConsecutiveSuccess[i]++;
                        Log.WriteLine(String.Format("{0} : {1} ms ({2} consecutive success)", reply.Address, reply.RoundtripTime, nbrConsecutiveSuccess[i]), true);
                    }
                    else
                    {
                        // Any status other than Success, such as TimedOut, counts as a failure
                        // just like an exception.
                        nbrConsecutiveFail[i]++;
                        nbrConsecutiveSuccess[i] = 0;
                        Log.WriteLine(String.Format("{0} : ******** ERROR ******* {1} ({2} consecutive errors)", Settings.Default.AdressesToCheck[i], reply.Status, nbrConsecutiveFail[i]), true);
                    }
                }

                // Put in sleep mode a little
                Thread.Sleep(Settings.Default.SleepBeforeTestMilliseconds);

            } while (!Console.KeyAvailable);


            // The timer is stopped before the log closes, reversing the startup order.
            timerBackgroundIteration.Enabled = false;
            timerBackgroundIteration.Dispose();

            // Close log
            Log.CloseLog();
        }
    }
}
