/*
 * The manual operation menu. Each of its six buttons opens a device screen through Forms with the
 * shared DECOSModule.DeviceDriver, opens a DECOS submenu through DECOSForms, or closes the form.
 * Flash Load first builds an instruction message that includes the controller type read from the
 * driver.
 */
using System ;

using CommonUI ;

using Interfaces ;

using Resources ;

namespace DDDorritorUI
{
  internal class DECOSManualOperationForm : BaseForm
  {
    private const string FLASH_LOAD_INSTRUCTIONS = @"Ensure proper connection using the ""Cable-set for Dorritor DECOS III"" before starting flash load." ;
    /// <summary>
    /// Takes two arguments: {0} is the fixed instructions and {1} the controller type text,
    /// separated by a blank line; for controller text "X" the message ends with "X connected."
    /// </summary>
    private string FLASH_LOAD_INSTRUCTIONS_EXTENDED_FORMAT = "{0}\r\n\r\n{1} connected." ;

    public DECOSManualOperationForm()
    {
      InitializeComponent() ;
    }

    protected override void Dispose ( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose() ;
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.btnTransferLogs = new CustomButtonCtrl() ;
      this.btnContainerID = new CustomButtonCtrl() ;
      this.btnContainerTime = new CustomButtonCtrl() ;
      this.btnBack = new CustomButtonCtrl() ;
      this.btnContainerSetup = new CustomButtonCtrl() ;
      this.btnFlashLoad = new CustomButtonCtrl() ;
      this.SuspendLayout() ;

      this.btnTransferLogs.Image = Resources.ButtonImages.TransferLogs32 ;
      this.btnTransferLogs.Location = new System.Drawing.Point(5, 40);
      this.btnTransferLogs.Name = "btnTransferLogs" ;
      this.btnTransferLogs.Shortcut = CommonUI.Shortcuts.F2 ;
      this.btnTransferLogs.Size = new System.Drawing.Size(230, 40);
      this.btnTransferLogs.TabIndex = 1 ;
      this.btnTransferLogs.Text = "Transfer Logs" ;
      this.btnTransferLogs.Click += new System.EventHandler(this.btnTransferLogs_Click) ;

      this.btnContainerID.Image = Resources.ButtonImages.ContainerInformation32;
      this.btnContainerID.Location = new System.Drawing.Point(5, 85);
      this.btnContainerID.Name = "btnContainerID";
      this.btnContainerID.Shortcut = Shortcuts.F3 ;
      this.btnContainerID.Size = new System.Drawing.Size(230, 40) ;
      this.btnContainerID.TabIndex = 2;
      this.btnContainerID.Text = "Container ID";
      this.btnContainerID.Click += new System.EventHandler(this.btnContainerID_Click);

      this.btnContainerTime.Image = Resources.ButtonImages.ContainerTime32;
      this.btnContainerTime.Location = new System.Drawing.Point(5, 130);
      this.btnContainerTime.Name = "btnContainerTime";
      this.btnContainerTime.Shortcut = Shortcuts.F4;
      this.btnContainerTime.Size = new System.Drawing.Size(230, 40);
      this.btnContainerTime.TabIndex = 3;
      this.btnContainerTime.Text = "Container Time";
      this.btnContainerTime.Click += new System.EventHandler(this.btnContainerTime_Click);

      this.btnBack.Image = Resources.ButtonImages.BackToMainMenu32;
      this.btnBack.Location = new System.Drawing.Point(5, 265);
      this.btnBack.Name = "btnBack";
      this.btnBack.Shortcut = Shortcuts.F11;
      this.btnBack.Size = new System.Drawing.Size(230, 40);
      this.btnBack.TabIndex = 5;
      this.btnBack.Text = "Back to Main Menu";
      this.btnBack.Click += new System.EventHandler(this.btnBack_Click);

      this.btnContainerSetup.Image = Resources.ButtonImages.ContainerSetup32;
      this.btnContainerSetup.Location = new System.Drawing.Point(5, 175);
      this.btnContainerSetup.Name = "btnContainerSetup";
      this.btnContainerSetup.Shortcut = Shortcuts.F5;
      this.btnContainerSetup.Size = new System.Drawing.Size(230, 40);
      this.btnContainerSetup.TabIndex = 6;
      this.btnContainerSetup.Text = "Container Setup";
      this.btnContainerSetup.Click += new System.EventHandler(this.btnContainerSetup_Click);

      this.btnFlashLoad.Image = Resources.ButtonImages.FlashLoad32;
      this.btnFlashLoad.Location = new System.Drawing.Point(5, 220);
      this.btnFlashLoad.Name = "btnFlashLoad";
      this.btnFlashLoad.Shortcut = Shortcuts.F6;
      this.btnFlashLoad.Size = new System.Drawing.Size(230, 40);
      this.btnFlashLoad.TabIndex = 8;
      this.btnFlashLoad.Text = "Flash Load";
      this.btnFlashLoad.Click += new System.EventHandler(this.btnFlashLoad_Click);

      this.AutoScaleDimensions = new System.Drawing.SizeF(96F,96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(240,320);
      this.Controls.Add(this.btnFlashLoad);
      this.Controls.Add(this.btnContainerSetup);
      this.Controls.Add(this.btnTransferLogs);
      this.Controls.Add(this.btnBack);
      this.Controls.Add(this.btnContainerTime);
      this.Controls.Add(this.btnContainerID);
      this.Location = new System.Drawing.Point(0,0);
      this.Name = "DECOSManualOperationForm";
      this.Text = "Manual Operation";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Controls.SetChildIndex(this.btnContainerID,0);
      this.Controls.SetChildIndex(this.btnContainerTime,0);
      this.Controls.SetChildIndex(this.btnBack,0);
      this.Controls.SetChildIndex(this.btnTransferLogs,0);
      this.Controls.SetChildIndex(this.btnContainerSetup,0);
      this.Controls.SetChildIndex(this.btnFlashLoad,0);
      this.ResumeLayout(false);
    }

    private void btnContainerID_Click ( object sender , EventArgs e )
    {
      Forms.ShowContainerIDForm(DECOSModule.DeviceDriver) ;
    }

    private void btnTransferLogs_Click ( object sender , EventArgs e )
    {
      // The submenu comes from DECOSForms' cached instance and opens as a modal dialog on top of
      // this one.
      DECOSForms.ShowTransferAllInOneLogForm() ;
    }
    
    private void btnContainerTime_Click ( object sender , EventArgs e )
    {
      Forms.ShowDateTimeForm(DECOSModule.DeviceDriver) ;
    }
    
    private void btnContainerSetup_Click ( object sender , EventArgs e )
    {
      DECOSForms.ShowContainerSetupForm() ;
    }
 
    private void btnBack_Click ( object sender , EventArgs e )
    {
      // This form is cached by DECOSForms and shown modally, so closing it returns control to the
      // caller and leaves the instance available for reuse.
      Close() ;
    }

    private void btnFlashLoad_Click ( object sender , EventArgs e )
    {
      // The controller type is queried from the driver on every click instead of being stored, and
      // goes straight into the message shown by the flash load screen.
      string controllerTypeText = DECOSModule.DeviceDriver.GetControllerTypeText() ;
      string message = string.Format(FLASH_LOAD_INSTRUCTIONS_EXTENDED_FORMAT, FLASH_LOAD_INSTRUCTIONS, controllerTypeText) ;
      Forms.ShowFlashLoadForm(DECOSModule.DeviceDriver,message) ;
    }

    private System.ComponentModel.IContainer components ;
    private CustomButtonCtrl btnTransferLogs ;
    private CustomButtonCtrl btnContainerID ;
    private CustomButtonCtrl btnContainerTime ;
    private CustomButtonCtrl btnBack ;
    private CustomButtonCtrl btnContainerSetup ;
    private CustomButtonCtrl btnFlashLoad ;
  }
}
