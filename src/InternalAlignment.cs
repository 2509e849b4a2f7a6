/*
 * Keeps a per-connector flag recording whether the internal RF loopback path is set. Connectors
 * never updated read as false. Each update writes a debug trace naming the connector and the new
 * state.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Keysight.InstrumentServices.Common.Domain;
using Keysight.Uxm.Platform.Logging;

namespace Keysight.InstrumentServices.RFManager
{
    public class InternalAlignment
    {
        private Dictionary<ConnectorId, bool> _intAlignmentActiveDic;

        public InternalAlignment()
        {
            _intAlignmentActiveDic = new Dictionary<ConnectorId, bool>();
        }

        public bool GetStatus(ConnectorId connector)
        {
            // An unknown connector reads as false instead of throwing KeyNotFoundException, so
            // callers may query before any update.
            if (false == _intAlignmentActiveDic.ContainsKey(connector)) return false;

            return _intAlignmentActiveDic[connector];
        }

        public void UpdateStatus(ConnectorId connector, bool state)
        {
            if (false == _intAlignmentActiveDic.ContainsKey(connector))
            {
                _intAlignmentActiveDic.Add(connector, false);
            }

            _intAlignmentActiveDic[connector] = state;

            if(true == state) Logger.Debug($"{connector} internal RF loopbak path is set");
            else Logger.Debug($"{connector} internal RF loopbak path is not set");

        }

        protected static TraceSource Logger = TraceManager.Create("RfManager");
    }
}
