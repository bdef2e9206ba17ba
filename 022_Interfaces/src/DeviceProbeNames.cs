namespace Interfaces
{
    /// <summary>
    /// The probes whose temperatures and correction factors the controllers report. One probe has
    /// one name here, whatever a controller family calls it.
    /// </summary>
    public enum DeviceProbeNames
    {
        USDA1,
        USDA2,
        USDA3,
        USDA4,
        /// <summary>
        /// Supply (discharge) air, also called Supply, Supply1 and DischargeAirProbe. The log
        /// header stores its correction factor.
        /// </summary>
        SupplyAir,
        /// <summary>
        /// Return air, also called Return and ReturnAirProbe. The log header stores its
        /// correction factor.
        /// </summary>
        ReturnAir,
        /// <summary>
        /// Ambient air, also called Ambient. The log header stores its correction factor.
        /// </summary>
        AmbientAir,
        /// <summary>
        /// A second supply air probe.
        /// </summary>
        Supply2,
        Evaporator,
        DefrostProbe,
        CoreProbe,
        PPS,
        PO,
        ECT
    }
}
