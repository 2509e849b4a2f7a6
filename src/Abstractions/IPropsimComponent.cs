using Keysight.InstrumentServices.Common.Domain;

namespace Keysight.InstrumentServices.Abstractions
{
    /// <summary>
    /// A propsim: the instrument that keeps per-connector powers and sets the head's IF peak target.
    /// </summary>
    public interface IPropsimComponent : IInstrumentComponent
    {
        double GetGains(ConnectorId connector);

        void SetInputPower(ConnectorId connector, double power);

        double GetInputPower(ConnectorId connector);

        void SetMaximumOutputPower(ConnectorId connector, double power, double papr);

        double GetMaximumOutputPower(ConnectorId connector);

        void SetOutputPower(ConnectorId connector, double power);

        double GetOutputPower(ConnectorId connector);

        void SetRemoteRadioHeadInputPower(ConnectorId connector, double power, double papr);
    }
}
