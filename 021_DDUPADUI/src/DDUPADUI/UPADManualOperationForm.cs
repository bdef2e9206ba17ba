/*
 * Modal menu form in which each button passes the shared UPADModule driver to a CommonUI form: log
 * transfer, container ID, date and time, or flash load with instruction text. Back closes the
 * form, which ends the ShowDialog call made in UPADForms.
 */
using CommonUI;
using Interfaces;
namespace DDUPADUI
{
  internal partial class UPADManualOperationForm : BaseForm
  {
   /// <summary>
   /// Given to the flash-load form as its instruction text argument.
   /// </summary>
   private const string FLASH_LOAD_INSTRUCTIONS =

    "Ensure proper connection using the\n" +
		" \"Cable-set for Thermoguard uP-D/A+\"\n";

    #region Constructor

    public UPADManualOperationForm()
    {
      InitializeComponent();
    }

    #endregion Constructor

   #region Event Handlers

    private void btnRetrieveTempLog_Click( object sender, System.EventArgs e )
    {
      DeviceLogCollection logsRequired = new DeviceLogCollection();
      // Only the temperature log is requested, with an empty filter. This matches the request
      // built for automatic operation.
      logsRequired.Add( DeviceLogType.TemperatureLog, DeviceLogFilter.Empty );
      
      Forms.ShowTransferringLogsForm (UPADModule.DeviceDriver, logsRequired);
    }

    private void btnContainerID_Click( object sender, System.EventArgs e )
    {
      Forms.ShowContainerIDForm (UPADModule.DeviceDriver);
    }

    private void btnContainerTime_Click( object sender, System.EventArgs e )
    {
      Forms.ShowDateTimeForm (UPADModule.DeviceDriver);
    }

    private void btnFlashLoad_Click( object sender, System.EventArgs e )
    {
      Forms.ShowFlashLoadForm (UPADModule.DeviceDriver, FLASH_LOAD_INSTRUCTIONS);
    }


    private void btnBack_Click( object sender, System.EventArgs e )
    {
      // Closing returns control to UPADForms.ShowManualOperationForm, which keeps the instance for
      // reuse.
      this.Close();
    }

	#endregion Event Handlers
  }
}
