/*
 * Checks RfManager and RfManagerInternal against the Rig system: the order of lifecycle calls over
 * components, how a signal's target frequency and final power become a source frequency and power
 * through the path gain and the head's 1.2 GHz LO, spectrum inversion, the PAPR choice, internal
 * loopback and correction sets. It also checks that detector, flatness and head settings calls
 * reach the component owning the connector. Each test gets a new Rig, so no setting carries over
 * between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keysight.InstrumentServices.Abstractions;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.InstrumentServices.RFManager;
using Keysight.Uxm.Platform.Services.Instruments.Model.Interface;
using Xunit;

namespace Tests
{
    public class RfManagerTests
    {
        private readonly Rig rig = new Rig();

        [Fact]
        public void Lifecycle_OpensAndPowersOnInOrder_AndClosesPowersOffAndDisposesInReverse()
        {
            var log = new List<string>();
            // The propsim comes first, then two recorders that fill log, so the expected list
            // shows the order in which the manager calls components.
            var manager = new RfManager(new SystemConfiguration(new Instrument[0], new ConnectorPath[0]), rig.Compensation,
                new IInstrumentComponent[] { rig.Propsim, new Recorder("a", log), new Recorder("b", log) });

            manager.Open();
            Assert.True(rig.Propsim.IsConnected);
            manager.PowerOff();
            manager.PowerOn();
            manager.Close();
            Assert.False(rig.Propsim.IsConnected);
            manager.Dispose();

            // Open opens and powers on each component in list order, PowerOn follows list order,
            // and PowerOff, Close and Dispose go in reverse.
            Assert.Equal(new[] { "a.Open", "a.PowerOn", "b.Open", "b.PowerOn", "b.PowerOff", "a.PowerOff", "a.PowerOn", "b.PowerOn",
                "b.Close", "a.Close", "b.Dispose", "a.Dispose" }, log);
        }

        [Fact]
        public void SetConfiguration_GivesEachSignalItsSourceFrequencyAndPower_AndThePathItsGain()
        {
            var signals = new[]
            {
                Rig.Signal("cw", Direction.Downlink, 1e9, -40), Rig.Signal("lte", Direction.Downlink, 1.005e9, -40),
                Rig.Signal("pusch", Direction.Uplink, 1e9, -50),
            };

            rig.Manager.SetConfiguration(rig.HeadExternal.Id, 1e9, signals);

            // Downlink: head 20 dB, cable -1.5 dB, propsim (-21.5 out, -30 in) 8.5 dB; the LO of 1.2 GHz inverts.
            Assert.Equal(new[] { 200e6, 195e6, 200e6 }, signals.Select(s => s.SourceFrequency));
            // Source power is final power less path gain: -40 - 27 = -13 downlink and -50 - (-20)
            // = -30 uplink; the lte source of 195 MHz is 1.2 - 1.005 GHz, its +5 MHz offset turned
            // into -5 MHz.
            Assert.Equal(new[] { -13d, -13d, -30d }, signals.Select(s => Math.Round(s.SourcePower, 9)));
            Assert.Equal(27, rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Downlink), 9);
            Assert.Equal(-20, rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Uplink), 9);
            // 1 GHz lies below the 1.2 GHz LO, and the connector is left marked as inverting.
            Assert.True(rig.HeadExternal.SpectrumInversion);
        }

        [Fact]
        public void SetConfiguration_WithHeadPortAndConnectorPath_ConfiguresThePathTheSameWay()
        {
            // A downlink-only RfManagerInternal built by hand from the rig's parts, to reach the
            // overload that takes a head port and a connector path string.
            var downlink = new RfManagerInternal(Direction.Downlink)
            {
                InternalAlignment = new InternalAlignment(), InternalCompensation = rig.Compensation,
                Configuration = rig.Configuration, Components = rig.Manager.Components,
            };

            // It returns the 200 MHz source frequency and gives out the 27 dB gain that
            // GetPathGain then reads back.
            double source = downlink.SetConfiguration(rig.HeadExternal, 1e9, -40, -3, 1, "head 1", out double gains);

            Assert.Equal(200e6, source);
            Assert.Equal(27, gains, 9);
            Assert.Equal(27, downlink.GetPathGain(rig.HeadExternal.Id), 9);
        }

        [Fact]
        public void ReadBack_GivesTheSourceFrequencyAndSpectrumInversionOfEachDirection()
        {
            // With nothing configured, source frequencies are 1.2 - 1.01 GHz and 1.3 - 1.2 GHz,
            // inversion holds below the LO and not above it, and the path gain reads 0.
            Assert.Equal(190e6, rig.Manager.GetSourceFrequency(rig.HeadExternal.Id, 1.01e9, Direction.Downlink));
            Assert.Equal(100e6, rig.Manager.GetSourceFrequency(rig.HeadExternal.Id, 1.3e9, Direction.Uplink));
            Assert.True(rig.Manager.IsSpectrumInverter(rig.HeadExternal.Id, 1e9, Direction.Uplink));
            Assert.False(rig.Manager.IsSpectrumInverter(rig.HeadExternal.Id, 1.3e9, Direction.Downlink));
            Assert.Equal(0, rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Downlink));

            // Each component on the path is asked with its own output connector.
            var log = new List<string>();
            // The recorder stands in for the propsim with its connectors and comes before the
            // head, whose own answer makes the result true.
            var downlink = new RfManagerInternal(Direction.Downlink)
            {
                Configuration = rig.Configuration,
                Components = new IInstrumentComponent[] { new Recorder("propsim", log) { Connectors = rig.Propsim.Connectors }, rig.Head },
            };
            Assert.True(downlink.IsSpectrumInverter(rig.HeadExternal.Id, 1e9));
            // The recorder is asked once, with PropsimOut, the propsim's connector on this path,
            // not with HeadExternal.
            Assert.Equal(new[] { $"propsim.IsSpectrumInverted {rig.PropsimOut.Id}" }, log);
        }

        [Fact]
        public void Directions_OnlyDownlinkAndUplinkAreReadBack_AndASignalOfBothConfiguresBoth()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Loopback));
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.None));

            // One signal flagged Downlink | Uplink configures both directions, so both report a
            // path gain.
            rig.Manager.SetConfiguration(rig.HeadExternal.Id, 1e9, new[] { Rig.Signal("cw", Direction.Downlink | Direction.Uplink, 1e9, -40) });

            Assert.Equal(27, rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Downlink), 9);
            Assert.Equal(-10, rig.Manager.GetPathGain(rig.HeadExternal.Id, Direction.Uplink), 9);
        }

        [Fact]
        public void SpectrumInversion_MirrorsOffsetsOnlyOnAnInvertingPath()
        {
            var signal = Rig.Signal("cw", Direction.Downlink, 1.305e9, -40);

            // At 1.3 GHz the head is not inverting, so the +5 MHz offset is kept: 1.305 - 1.2 GHz
            // = 105 MHz.
            rig.Manager.SetConfiguration(rig.HeadExternal.Id, 1.3e9, new[] { signal });

            Assert.False(rig.HeadExternal.SpectrumInversion);
            Assert.Equal(105e6, signal.SourceFrequency, 3);
        }

        [Fact]
        public void PeakAveragePowerRatio_IsMinus3ForCwSignalsOnly()
        {
            // The names hold cw in different case, and the expected -3 shows the match ignores
            // case.
            rig.Manager.SetConfiguration(rig.HeadExternal.Id, 1e9, new[] { Rig.Signal("cw 1", Direction.Downlink, 1e9, -40), Rig.Signal("CW 2", Direction.Downlink, 1e9, -40) });
            Assert.Equal(-3, rig.Head.Configuration.Papr);

            rig.Manager.SetConfiguration(rig.HeadExternal.Id, 1e9, new[] { Rig.Signal("cw", Direction.Downlink, 1e9, -40), Rig.Signal("lte", Direction.Downlink, 1e9, -40) });
            // One lte signal among the set is enough for -15.
            Assert.Equal(-15, rig.Head.Configuration.Papr);
        }

        [Fact]
        public void InternalLoopback_IsSetOnTheOwningDevice_AndLeavesComponentGainsOutOfThePathGain()
        {
            // Each call goes to the component that owns the connector: the head for 5, the CIU for
            // 12.
            rig.Manager.SetLoopbackInternalPath(rig.HeadExternal.Id, true);
            rig.Manager.SetLoopbackInternalPath(rig.CiuExternal.Id, true);

            Assert.True(rig.Head.Loopback[rig.HeadExternal.Id]);
            Assert.True(rig.Ciu.Loopback[rig.CiuExternal.Id]);
            // Each loopback gain is twice the component's gain: 2 × 20 and 2 × 10 dB.
            Assert.Equal(40, rig.Manager.GetInternalLoopbackPathGain(rig.HeadExternal.Id, 1e9));
            Assert.Equal(20, rig.Manager.GetInternalLoopbackPathGain(rig.CiuExternal.Id, 1e9));
            // With loopback on, only the -1.5 dB cable at 1 GHz is left in the path gain.
            Assert.Equal(-1.5, rig.ConfigureHead(1e9), 9);
            Assert.False(new InternalAlignment().GetStatus(rig.HeadExternal.Id));
        }

        [Fact]
        public void CorrectionSets_ReplaceCableGainWhileTheSystemStateIsOn()
        {
            // Path gain = 30 + 2 * c, c the gain after the head (the propsim's gain follows the power it carries).
            rig.Compensation.SystemState = true;
            // Port 5 is HeadExternal's id; an active set with no profile yet gives c = 0, so 30.
            rig.Compensation.ActiveCorrectionSets[5] = new List<CorrectionSet> { new CorrectionSet("head") };
            Assert.Equal(30, rig.ConfigureHead(1e9), 9);

            rig.Compensation.Profiles[(5, PortDirection.pdOutput)] = new ProfileData(new PathCorrectionData((0.5e9, -3), (1.5e9, -5)));
            // -4 dB at 1 GHz, halfway between -3 and -5, makes 30 + 2 × -4 = 22.
            Assert.Equal(22, rig.ConfigureHead(1e9), 9);

            rig.Compensation.Profiles[(5, PortDirection.pdOutput)] = new ProfileData(new PathCorrectionData((100e6, -6), (300e6, -8)));
            // 16 needs c = -7, the gain at 200 MHz, the head's source frequency, as 1 GHz lies
            // outside these points.
            Assert.Equal(16, rig.ConfigureHead(1e9), 9);

            rig.Compensation.SystemState = false;
            // With the state off the cable's -1.5 dB counts again: 30 - 3 = 27.
            Assert.Equal(27, rig.ConfigureHead(1e9), 9);
        }

        [Fact]
        public void DetectorCalls_GoToTheCiuOrTheHeadThatOwnsTheConnector()
        {
            rig.Manager.SetConfiguration(rig.CiuExternal.Id, 2e9, new[] { Rig.Signal("cw", Direction.Downlink, 2e9, -30) });

            // The CIU answers for connector 12 and the head for 5, and the two differ for the same
            // -15 target.
            Assert.Equal(-20, rig.Manager.GetDownlinkTargetInputPowerDetectorCal(rig.CiuExternal.Id, 2e9, -15, Direction.Downlink), 9);
            Assert.Equal(-45, rig.Manager.GetDownlinkTargetInputPowerDetectorCal(rig.HeadExternal.Id, 2e9, -15, Direction.Downlink), 9);
            // Each manager call must give what the owning component gives when called straight
            // with the connector.
            Assert.Equal(rig.Ciu.GetDetectorTargetLevel(rig.CiuExternal, Direction.Downlink, 2e9), rig.Manager.GetDetectorTargetLevel(rig.CiuExternal.Id, 2e9, Direction.Downlink));
            Assert.Equal(rig.Head.GetDetectorTargetLevel(rig.HeadExternal, Direction.Downlink, 2e9), rig.Manager.GetDetectorTargetLevel(rig.HeadExternal.Id, 2e9, Direction.Downlink));
            Assert.Equal(rig.Ciu.MeasureInputLevel(rig.CiuExternal, 2e9), rig.Manager.MeasureDetectorLevel(rig.CiuExternal.Id, 2e9, Direction.Downlink));
            Assert.Equal(rig.Head.MeasureDetectorLevel(rig.HeadExternal, Direction.Downlink), rig.Manager.MeasureDetectorLevel(rig.HeadExternal.Id, 2e9, Direction.Downlink));
        }

        [Fact]
        public void DetectorCalls_RejectBadArguments_AndGiveNegativeInfinityForNonExternalOrMockedConnectors()
        {
            // A positive target of 1 and a frequency of 0 are rejected, and a connector of
            // internal type is refused for measuring and loopback.
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Manager.GetDownlinkTargetInputPowerDetectorCal(rig.HeadExternal.Id, 1e9, 1, Direction.Downlink));
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Manager.GetDetectorTargetLevel(rig.HeadExternal.Id, 0, Direction.Downlink));
            Assert.Throws<ArgumentException>(() => rig.Manager.MeasureDetectorLevel(rig.HeadInternalType.Id, 1e9, Direction.Downlink));
            Assert.Throws<ArgumentException>(() => rig.Manager.SetLoopbackInternalPath(rig.HeadInternalType.Id, true));

            // PropsimOut is not external and MockExternal belongs to a HeadMock; both give
            // negative infinity instead of throwing.
            Assert.Equal(double.NegativeInfinity, rig.Manager.GetDetectorTargetLevel(rig.PropsimOut.Id, 1e9, Direction.Downlink));
            Assert.Equal(double.NegativeInfinity, rig.Manager.GetDownlinkTargetInputPowerDetectorCal(rig.MockExternal.Id, 1e9, -3, Direction.Downlink));
        }

        [Fact]
        public void SpectralFlatness_ComesFromTheHeads_AndIsEnabledOnExternalConnectorsOnly()
        {
            // The flatness list comes from the head for its connector, while the CIU's connector
            // gets an empty one.
            Assert.Equal(rig.Head.GetSpectralFlatness(rig.HeadExternal, Direction.Downlink, 1e9, 20e6, 5e6),
                rig.Manager.GetSpectralFlatness(rig.HeadExternal.Id, 1e9, 20e6, 5e6, Direction.Downlink));
            Assert.Empty(rig.Manager.GetSpectralFlatness(rig.CiuExternal.Id, 1e9, 20e6, 5e6, Direction.Downlink));

            // Flatness is on for the external head connector and off for the propsim's, and a new
            // setting reads back.
            Assert.True(rig.Manager.GetSpectralFlatnessState(rig.HeadExternal.Id));
            Assert.False(rig.Manager.GetSpectralFlatnessState(rig.PropsimOut.Id));
            rig.Manager.SetSpectralFlatnessState(rig.HeadExternal.Id, false);
            Assert.False(rig.Manager.GetSpectralFlatnessState(rig.HeadExternal.Id));
        }

        [Fact]
        public void HeadSettings_GoToTheHeadOfTheConnector()
        {
            Assert.Equal(rig.Head.GetBandwidth(rig.HeadExternal, 1e9), rig.Manager.GetHeadBandwidth(rig.HeadExternal.Id, 1e9));

            rig.Manager.SetTemperatureCompensation(rig.HeadExternal.Id, Direction.Uplink, true);

            // The setting lands on the head, keyed by connector id.
            Assert.True(rig.Head.TemperatureCompensation[rig.HeadExternal.Id]);
        }

        /// <summary>Records the lifecycle and spectrum inversion calls it gets.</summary>
        private class Recorder : IInstrumentComponent
        {
            private readonly string name;
            private readonly List<string> log;

            public Recorder(string name, List<string> log) => (this.name, this.log) = (name, log);

            /// <summary>
            /// Reports itself never connected, and the empty event accessors drop every handler, so
            /// it raises no state change.
            /// </summary>
            public bool IsConnected => false;
            public event InstrumentStateChangedEventHandler StateChanged { add { } remove { } }
            /// <summary>
            /// Settable so a test can hand it another component's connectors and have calls for
            /// them routed here.
            /// </summary>
            public IReadOnlyCollection<Connector> Connectors { get; set; } = new Connector[0];
            public bool IsSpectrumInverted(Connector connector, Direction direction, double frequency)
            {
                log.Add($"{name}.IsSpectrumInverted {connector.Id}");
                return false;
            }
            public void Configure(Connector connector, Direction direction, double frequency, double power, double papr) { }
            public void Configure(Connector connector, Direction direction, double frequency, double power, double papr, int headPort, string connectorPath) { }
            /// <summary>
            /// Passes the frequency through and adds no gain, so it changes nothing on a path it
            /// sits in.
            /// </summary>
            public double GetInputFrequency(Connector connector, Direction direction, double frequency) => frequency;
            public double GetGains(Connector connector, Direction direction, double frequency, double power) => 0;
            public void PowerOn() => log.Add(name + ".PowerOn");
            public void PowerOff() => log.Add(name + ".PowerOff");
            public void Open() => log.Add(name + ".Open");
            public void Close() => log.Add(name + ".Close");
            public void Dispose() => log.Add(name + ".Dispose");
        }
    }
}
