/*
 * Shows this device's operation forms. Automatic operation requests a temperature-log transfer
 * through the shared UPADModule driver. Manual operation shows one cached modal menu form.
 */
using CommonUI;
using TORROMEX;

namespace DDUPADUI
{
  internal static class UPADForms
  {
	  /// <summary>
	  /// Created on the first manual-operation request and reused on every later call, because
	  /// nothing here clears it.
	  /// </summary>
	  private static UPADManualOperationForm m_manualOperationForm;

		public static void ShowAutomaticOperationForm()
		{
      DeviceLogCollection logsRequired = new DeviceLogCollection();
      logsRequired.Add( Interfaces.DeviceLogType.TemperatureLog, Interfaces.DeviceLogFilter.Empty );
      CommonUI.Forms.ShowTransferringLogsForm (UPADModule.DeviceDriver, logsRequired);
    }

		public static void ShowManualOperationForm()
		{
			// Display the manual operation form, if it doesn't already exist
			if( m_manualOperationForm == null )
			{
				m_manualOperationForm = new UPADManualOperationForm();
			}
			m_manualOperationForm.ShowDialog();
		}
  }
}
