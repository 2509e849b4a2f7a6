/*
 * Checks the propsim component's per-connector powers, its range checks, and the IF peak target it
 * sets on the rig's head.
 */
using System;
using Keysight.InstrumentServices.Common.Domain;
using Xunit;

namespace Tests
{
    public class PropsimComponentTests
    {
        /// <summary>
        /// A fresh Rig per test, as xUnit builds the class anew for each one; it starts PropsimOut
        /// at -30 dBm in and -10 dBm maximum out.
        /// </summary>
        private readonly Rig rig = new Rig();

        private ConnectorId Out => rig.PropsimOut.Id;

        [Fact]
        public void Powers_AreKeptPerConnector_AndSetTheHeadsIfPeakTarget()
        {
            rig.Propsim.SetInputPower(Out, -35);
            rig.Propsim.SetMaximumOutputPower(Out, -12, -8);
            rig.Propsim.Configure(rig.PropsimOut, Direction.Downlink, 1e9, -20, -15);

            Assert.Equal(-35, rig.Propsim.GetInputPower(Out));
            Assert.Equal(-12, rig.Propsim.GetMaximumOutputPower(Out));
            // -5 equals the -20 dBm output less the -15 PAPR, just as -22 less -10 gives the -12
            // checked below.
            Assert.Equal(-5, rig.Head.IfPeakTarget);
            Assert.Equal(-20, rig.Propsim.GetOutputPower(Out));
            // The gain is output less input: -20 - (-35) = 15.
            Assert.Equal(15, rig.Propsim.GetGains(rig.PropsimOut, Direction.Downlink, 1e9, -20));
            Assert.Equal(15, rig.Propsim.GetGains(Out));

            rig.Propsim.SetOutputPower(Out, -25);
            rig.Propsim.SetRemoteRadioHeadInputPower(Out, -22, -10);

            Assert.Equal(-25, rig.Propsim.GetOutputPower(Out));
            Assert.Equal(-12, rig.Head.IfPeakTarget);
        }

        [Fact]
        public void MaximumOutputPower_OutsideItsRangeThrowsAndChangesNothing_AndTheIfPeakTargetHasAFloor()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Propsim.SetMaximumOutputPower(Out, -5, -3));
            // The rejected -5 leaves the rig's -10 dBm maximum and its IF peak target in place.
            Assert.Equal(-10, rig.Propsim.GetMaximumOutputPower(Out));
            Assert.Equal(-10, rig.Head.IfPeakTarget);

            rig.Propsim.SetMaximumOutputPower(Out, -30, 0);

            // A -30 dBm maximum lands on the -15 floor rather than lower.
            Assert.Equal(-15, rig.Head.IfPeakTarget);
        }

        [Fact]
        public void PowerChecks_RejectAConfigurationAboveTheMaximum_AndAnInputPowerNeverSet()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => rig.Propsim.Configure(rig.PropsimOut, Direction.Downlink, 1e9, -5, -15));
            Assert.Throws<ArgumentException>(() => rig.Propsim.GetInputPower((ConnectorId)2));
        }
    }
}
