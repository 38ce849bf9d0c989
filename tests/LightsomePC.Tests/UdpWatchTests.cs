/*
 * Runs ThreadUdpWatch.UDP_PROC on its own thread while the test plays the scanner on the loopback
 * address. Each watch event handler pushes the event's name into one queue, so the test thread can
 * wait for the events in the order they fire. The test sends a poll and checks the reply, then
 * sends a failed registration and a stop message, and finally expects the thread to end.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace LightsomePC.Tests
{
    /// <summary>
    /// UDP監視（ThreadUdpWatch.UDP_PROC）: テストが 127.0.0.1 のスキャナ役
    /// </summary>
    public class UdpWatchTests
    {
        [Fact]
        public void UdpProc_AnswersTheQueryReportsFailAndEndsOnTheStopRequest()
        {
            // Events fire on the watch thread, so TryTake with a 5 s limit turns each expected
            // event into a bounded wait rather than a race.
            var events = new BlockingCollection<string>();
            ThreadUdpWatch watch = new ThreadUdpWatch
            {
                SendIpAddr = "127.0.0.1",
                SendPortNo = TestProgram.ScannerPort,
                MyPortNo = TestProgram.WatchPort,
                TimeOut = 5000,
                UserName = "user1",
                PcName = "pc1",
                URL = "http://127.0.0.1:1/widgets/1",
            };
            watch.UDP_WATCH_TimeOut += (s, e) => events.Add("TimeOut");
            watch.UDP_WATCH_ButtonSetError += (s, e) => events.Add("ButtonSetError");
            watch.UDP_WATCH_ButtonSetSucsess += (s, e) => events.Add("ButtonSetSucsess");
            watch.UDP_WATCH_RcvPolling += (s, e) => events.Add("RcvPolling");
            watch.UDP_WATCH_RcvStopRep += (s, e) => events.Add("RcvStopRep");
            watch.UDP_WATCH_CommErr += (s, e) => events.Add("CommErr");
            Thread thread = new Thread(watch.UDP_PROC);
            string next;

            using (Scanner scanner = new Scanner())
            {
                // The thread starts only after the Scanner is created, so the scanner exists
                // before UDP_PROC begins.
                thread.Start();
                byte[] rsp = scanner.Poll();
                Assert.Equal(new byte[] { 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 0 }, rsp.Take(12).ToArray());
                byte[] name = Scanner.Name("pc1._lsometoolmngr._udp.local");
                Assert.Equal(name, rsp.Skip(12).Take(name.Length).ToArray());
                // No password is set on the watch, yet the reply still carries the password key
                // with an empty value.
                Assert.Equal(new[] { "user=user1", "pc=pc1", "url=http://127.0.0.1:1/widgets/1", "password=" }, Scanner.TxtStrings(rsp));
                Assert.True(events.TryTake(out next, 5000));
                Assert.Equal("RcvPolling", next);

                // A registration result of Fail must map to ButtonSetError, not ButtonSetSucsess.
                scanner.Send("register=Fail");
                Assert.True(events.TryTake(out next, 5000));
                Assert.Equal("ButtonSetError", next);

                scanner.Send(Scanner.Dns(0x84, false, "_lsomemfp._udp.local"));
                Assert.True(events.TryTake(out next, 5000));
                Assert.Equal("RcvStopRep", next);
                // Join proves UDP_PROC returns by itself after the stop message, before the
                // scanner is disposed.
                Assert.True(thread.Join(5000));
            }
        }
    }
}
