/*
 * Entry points that open the DECOS screens. Three of them create their form lazily in a static
 * field on first use and show it modally, so a form is built once and keeps its state between
 * visits. The automatic operation path creates no form of its own: it builds a one-entry log
 * request and hands it to the shared transferring-logs screen.
 */
using CommonUI ;

using Interfaces ;

namespace DDDorritorUI
{
  internal static class DECOSForms
  {
    public static void ShowAutomaticOperationForm()
    {
      DeviceLogCollection logCollection = new DeviceLogCollection() ;
      // This is the same request the From Trip Start button of DECOSTransferAllInOneLogForm
      // builds: the all-in-one log filtered from trip start.
      logCollection.Add(DeviceLogType.AllInOneLog,DeviceLogFilter.FromTripStart) ;
      Forms.ShowTransferringLogsForm(DECOSModule.DeviceDriver,logCollection) ;
    }

    public static void ShowManualOperationForm()
    {
      if ( m_manualOperationForm == null )
      {
        m_manualOperationForm = new DECOSManualOperationForm() ;
      }
      m_manualOperationForm.ShowDialog() ;
    }

    public static void ShowContainerSetupForm()
    {
      if ( m_containerSetupForm == null )
      {
        m_containerSetupForm = new DECOSContainerSetupForm() ;
      }
      m_containerSetupForm.ShowDialog() ;
    }

    public static void ShowTransferAllInOneLogForm()
    {
      if ( m_transferAllInOneLogForm == null )
      {
        m_transferAllInOneLogForm = new DECOSTransferAllInOneLogForm() ;
      }
      m_transferAllInOneLogForm.ShowDialog() ;
    }

    private static DECOSManualOperationForm m_manualOperationForm ;
    private static DECOSContainerSetupForm m_containerSetupForm ;
    private static DECOSTransferAllInOneLogForm m_transferAllInOneLogForm ;
  }
}
