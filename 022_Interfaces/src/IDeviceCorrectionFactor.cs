/*
 * A device whose correction factors can be read and written, with results raised through
 * CorrectionFactorResponse as a CorrectionFactorInfo.
 */
using System;

namespace Interfaces
{
    public interface IDeviceCorrectionFactor
    {
        event EventHandler<DeviceCorrectionFactorEventArgs> CorrectionFactorResponse;
        bool ReadCorrectionFactor();
        bool WriteCorrectionFactor(CorrectionFactorInfo correctionFactorInfo);
    }
}
