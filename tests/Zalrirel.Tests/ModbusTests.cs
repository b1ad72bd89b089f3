/*
 * Checks Modbus polling and writing over TCP and over RTU against a StandIn process that serves
 * the given registers and records each write in Lines as "W address=value". PollAndWrite is shared
 * by both transports. It starts a CommunicationHandler, waits until every table is read, checks
 * the decoded values, then sets a two-word register and waits for both words to be written. A
 * further test drops the TCP peer to force an error and then brings it back to check that the
 * handler reconnects.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Zalrirel.Tests
{
    public class ModbusTests
    {
        /// <summary>
        /// A Box Pro as the stand-in holds it: identity, WiFi status, inputs in every number
        /// format, and input type 1 (current) for AI0.
        /// </summary>
        static readonly string[] Registers =
        {
            "100=1000", "101=515", "103=1", "104=7", "105=1", "106=2",
            "200=2", "201=32512", "202=1",
            "300=1234", "302=65531", "303=16712", "304=0", "305=65535", "306=65534",
            "307=0", "308=1", "309=0", "310=2", "311=0", "312=3661", "313=5",
            "600=1"
        };

        static void PollAndWrite(ConnectionConfig connection, StandIn box)
        {
            DIODevice device = Plugins.NewBoxPro();
            var handler = new CommunicationHandler(connection);
            handler.AddDevice(device);
            handler.Start();
            handler.RefreshAll();

            // The condition checks values from two different tables, so both must have been polled
            // before the asserts below.
            Assert.True(StandIn.Until(() => device["InputSettings.Input.AI0.Type"].Value == 1 && device["Endpoint.Alarms"].Value == 5), "the tables were not read");
            // Words 105 and 106 give 1 × 65536 + 2 = 65538.
            Assert.Equal("7-65538", device.SerialText);
            Assert.Equal("127.0.0.1", device.CurrentIPAddress);
            Assert.Equal("Connected", device["WifiInfo.Connected"].NiceValue);
            Assert.Equal(1234, device["Endpoint.AI0"].Value);
            Assert.Equal(-5, device["Endpoint.Temperature"].Value);
            Assert.Equal(12.5m, device["Endpoint.Power"].Value);
            Assert.Equal(-2, device["Endpoint.Balance"].Value);
            Assert.Equal(4294967298m, device["Endpoint.PulseCount"].Value);
            Assert.Equal("01:01:01", device["Endpoint.Uptime"].NiceValue);
            Assert.Equal("Overvoltage, Sensor fault", device["Endpoint.Alarms"].NiceValue);
            Assert.Equal("Current", device["InputSettings.Input.AI0.Type"].NiceValue);

            // 100000 is split into high word 1 at 903 and low word 34464 at 904.
            device["SystemControl.Epoh"].Value = 100000;
            Assert.True(box.WaitFor(l => l == "W 904=34464"), "the set value was not written");
            Assert.Contains("W 903=1", box.Lines);
            handler.Stop();
        }

        [Fact]
        public void TcpPollsEveryTableAndWritesASetValue()
        {
            using (var box = new StandIn(new[] { "tcp", "127.0.0.1" }.Concat(Registers).ToArray()))
                PollAndWrite(new ConnectionConfig { IPAddress = "127.0.0.1" }, box);
        }

        [Fact]
        public void RtuPollsEveryTableAndWritesASetValue()
        {
            // The handler uses end A of the pseudo-terminal pair while StandIn answers on end B.
            // The 500 ms read timeout keeps a lost reply from holding up the poll.
            using (var pty = new PtyPair())
            using (var box = new StandIn(new[] { "rtu", pty.B }.Concat(Registers).ToArray()))
                PollAndWrite(new ConnectionConfig { Port = pty.A, ReadTimeout = 500 }, box);
        }

        [Fact]
        public void TcpHandlerReportsAnErrorAndReconnects()
        {
            var states = new List<bool>();
            DIODevice device = Plugins.NewBoxPro();
            var handler = new CommunicationHandler(new ConnectionConfig { IPAddress = "127.0.0.1" });
            handler.CommunicationStateChanged += error => { lock (states) states.Add(error); };
            handler.AddDevice(device);
            // Polling is started on the device before the handler starts.
            device.StartTablePoll(true);
            using (new StandIn("tcp", "127.0.0.1", "300=1"))
            {
                handler.Start();
                Assert.True(StandIn.Until(() => device["Endpoint.AI0"].Value == 1));
            }

            // When the first StandIn is disposed, the peer disappears and the handler must report
            // true, meaning an error.
            Assert.True(StandIn.Until(() => { lock (states) return states.Contains(true); }), "no error was reported");
            using (new StandIn("tcp", "127.0.0.1", "300=2"))
            {
                // The second peer serves 300=2. Seeing that value shows the handler reconnected on
                // its own within 15 s, and the last reported state must then be false.
                Assert.True(StandIn.Until(() => device["Endpoint.AI0"].Value == 2, 15000), "no reconnect");
                lock (states)
                    Assert.False(states.Last());
            }
            handler.Stop();
        }
    }
}
