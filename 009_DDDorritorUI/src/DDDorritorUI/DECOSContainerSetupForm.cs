/*
 * A full-screen menu form with three buttons: Probe Calibration and Container Information open
 * device screens through Forms, passing the shared DECOSModule.DeviceDriver, and Back closes the
 * form. DECOSForms keeps a single instance of this form and shows it modally.
 */
using System ;

using CommonUI ;

using Resources ;

namespace DDDorritorUI
{
  internal class DECOSContainerSetupForm : BaseForm
  {
    public DECOSContainerSetupForm()
    {
      InitializeComponent();
    }

    protected override void Dispose ( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      this.btnClose = new CustomButtonCtrl();
      this.btnProbeCalibration = new CustomButtonCtrl();
      this.btnContainerInformation = new CustomButtonCtrl();
      this.SuspendLayout();

      this.btnClose.Image = Resources.ButtonImages.Back32;
      this.btnClose.Location = new System.Drawing.Point(5, 132);
      this.btnClose.Name = "btnClose";
      this.btnClose.Shortcut = Shortcuts.F11;
      this.btnClose.Size = new System.Drawing.Size(230, 40);
      this.btnClose.TabIndex = 1;
      this.btnClose.Text = "Back";
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

      this.btnProbeCalibration.Image = Resources.ButtonImages.ProbeCalibration32;
      this.btnProbeCalibration.Location = new System.Drawing.Point(5, 40);
      this.btnProbeCalibration.Name = "btnProbeCalibration";
      this.btnProbeCalibration.Shortcut = Shortcuts.F2;
      this.btnProbeCalibration.Size = new System.Drawing.Size(230, 40);
      this.btnProbeCalibration.TabIndex = 2;
      this.btnProbeCalibration.Text = "Probe Calibration";
      this.btnProbeCalibration.Click += new System.EventHandler(this.btnProbeCalibration_Click);

      this.btnContainerInformation.Image = Resources.ButtonImages.ContainerInformation32;
      this.btnContainerInformation.Location = new System.Drawing.Point(5, 86);
      this.btnContainerInformation.Name = "btnContainerInformation";
      this.btnContainerInformation.Shortcut = Shortcuts.F3;
      this.btnContainerInformation.Size = new System.Drawing.Size(230, 40);
      this.btnContainerInformation.TabIndex = 2;
      this.btnContainerInformation.Text = "Container Information";
      this.btnContainerInformation.Click += new System.EventHandler(this.btnContainerInformation_Click);

      this.AutoScaleDimensions = new System.Drawing.SizeF(96F,96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(240,320);
      this.Controls.Add(this.btnContainerInformation);
      this.Controls.Add(this.btnProbeCalibration);
      this.Controls.Add(this.btnClose);
      this.Location = new System.Drawing.Point(0,0);
      this.Name = "DECOSContainerSetupForm";
      this.Text = "Container Setup";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Controls.SetChildIndex(this.btnClose,0);
      this.Controls.SetChildIndex(this.btnProbeCalibration,0);
      this.Controls.SetChildIndex(this.btnContainerInformation,0);
      this.ResumeLayout(false);
    }

    private void btnProbeCalibration_Click ( object sender , EventArgs e )
    {
      Forms.ShowProbeCalibrationForm(DECOSModule.DeviceDriver) ;
    }
    
    private void btnContainerInformation_Click ( object sender , EventArgs e )
    {
      Forms.ShowContainerInformationForm(DECOSModule.DeviceDriver) ;
    }
    private void btnClose_Click ( object sender , EventArgs e )
    {
      // DECOSForms shows this form with ShowDialog and keeps the instance, so closing only ends
      // the modal loop and the same object is shown again next time.
      Close() ;
    }

    private System.ComponentModel.IContainer components ;
    private CustomButtonCtrl btnClose ;
    private CustomButtonCtrl btnProbeCalibration ;
    private CustomButtonCtrl btnContainerInformation ;
  }
}
