// Stand-in for the meter's driver and the meter: the parts reached through Identity and
// DriverOperation.
namespace Ivi.Driver.Interop
{
    public class IdentityPart
    {
        public string Revision => "1.0 (stand-in)";
        public string Vendor => "stubs/ of this project";
        public string Description => "Stand-in for the meter's driver and the meter";
        public string InstrumentModel => "Simulated meter, input from DMM_SIGNAL";
        public string InstrumentFirmwareRevision => "none (simulated)";
    }

    public class DriverOperationPart
    {
        public bool Simulate { get; internal set; }
    }
}
