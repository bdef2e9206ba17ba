/*
 * Plugs the DECOS device driver into the DeviceDriverModule base. A single static driver object is
 * shared by every module instance and by all DECOS forms through DeviceDriver, and both operation
 * entry points forward to DECOSForms.
 */
using DDCore;
using DDDorritor;

using Common ;

namespace DDDorritorUI
{
  public sealed class DECOSModule : DeviceDriverModule
  {
    /// <summary>
    /// Created once when the class is initialized; every DECOSModule constructor passes this same
    /// object to the base class.
    /// </summary>
    private static readonly DECOSDeviceDriver m_deviceDriver = new DECOSDeviceDriver();

    public DECOSModule()
      : base(m_deviceDriver)
    {
    }

    internal static DECOSDeviceDriver DeviceDriver
    {
      get { return m_deviceDriver; }
    }

    public override string ControllerNames
    {
      get { return "Dorritor DECOS IIIb..IIIg, DECOS V"; }
    }

    public override void ShowAutomaticOperationForm()
    {
      DECOSForms.ShowAutomaticOperationForm() ;
    }

    public override void ShowManualOperationForm()
    {
      DECOSForms.ShowManualOperationForm() ;
    }
  }
}
