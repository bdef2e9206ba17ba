/*
 * Opens the SolvaBex screens as modal dialogs. Each setup screen is created on its first request,
 * kept in a static field and shown again on later calls, so whatever state a form holds carries
 * over between showings. The automatic-operation entry creates no local form: it builds a log list
 * holding only the event log and hands it, with the module's device driver, to the shared log
 * transfer screen.
 */
using SolvaBex;
using CommonUI;
using Interfaces;

namespace SolvaBexUI
{
   internal static class Forms
   {
      /// <summary>
      /// Each cache field stays null until its Show method first runs, and the instance is never
      /// released here.
      /// </summary>
      private static ManualOperationForm m_manualOperationForm = null;
      private static GensetSetupForm m_gensetSetupForm = null;
      private static UnitSerialForm m_unitSerialForm = null;
      private static HourMeterForm m_hourMeterForm = null;
      private static FuelTankSizeForm m_fuelTankSizeForm = null;
      private static LowFuelWarningLevelForm m_lowFuelWarningLevelForm = null;
      private static OptionsForm m_optionsForm = null;

      public static void ShowAutomaticOperationForm()
      {
         // Unlike the manual event-log button, this path uses the collection overload, so more log
         // types could be added to the list.
         DeviceLogCollection logTypes = new DeviceLogCollection();
         logTypes.Add(DeviceLogType.EventLog);

         CommonUI.Forms.ShowTransferringLogsForm(Module.DeviceDriver, logTypes);
      }

      public static void ShowManualOperationForm()
      {
         if (m_manualOperationForm == null)
         {
            m_manualOperationForm = new ManualOperationForm();
         }

         // ShowDialog blocks until the user closes the form, and the cached instance is then
         // reused on the next call.
         m_manualOperationForm.ShowDialog();
      }

      internal static void ShowGensetSetupForm()
      {
         if (m_gensetSetupForm == null)
         {
            m_gensetSetupForm = new GensetSetupForm();
         }

         m_gensetSetupForm.ShowDialog();
      }

      internal static void ShowUnitSerialForm()
      {
         if (m_unitSerialForm == null)
         {
            m_unitSerialForm = new UnitSerialForm();
         }

         m_unitSerialForm.ShowDialog();
      }

      internal static void ShowHourMeterForm()
      {
         if (m_hourMeterForm == null)
         {
            m_hourMeterForm = new HourMeterForm();
         }

         m_hourMeterForm.ShowDialog();
      }

      internal static void ShowFuelTankSizeForm()
      {
         if (m_fuelTankSizeForm == null)
         {
            m_fuelTankSizeForm = new FuelTankSizeForm();
         }

         m_fuelTankSizeForm.ShowDialog();
      }

      internal static void ShowLowFuelWarningLevelForm()
      {
         if (m_lowFuelWarningLevelForm == null)
         {
            m_lowFuelWarningLevelForm = new LowFuelWarningLevelForm();
         }

         m_lowFuelWarningLevelForm.ShowDialog();
      }

      internal static void ShowOptionsForm()
      {
         if (m_optionsForm == null)
         {
            m_optionsForm = new OptionsForm();
         }

         m_optionsForm.ShowDialog();
      }
   }
}
