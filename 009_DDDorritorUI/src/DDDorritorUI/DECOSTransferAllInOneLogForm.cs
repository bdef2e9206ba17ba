/*
 * Lets the user choose which part of the all-in-one log to transfer. Each transfer button builds a
 * DeviceLogCollection with one AllInOneLog entry that differs only in its filter: from trip start,
 * from a chosen date, or DeviceLogFilter.Empty for All Data. The collection goes with the shared
 * driver to the transferring-logs screen, and Back closes the form.
 */
using System ;

using CommonUI ;

using Interfaces ;

using Resources ;

namespace DDDorritorUI
{
  internal class DECOSTransferAllInOneLogForm : BaseForm
  {
    public DECOSTransferAllInOneLogForm()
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
      this.btnFromTripStart = new CustomButtonCtrl();
      this.btnFromDate = new CustomButtonCtrl();
      this.btnAllData = new CustomButtonCtrl();
      this.btnClose = new CustomButtonCtrl();
      this.SuspendLayout();

      this.btnFromTripStart.Image = Resources.ButtonImages.TransferLogsFromTripStart32;
      this.btnFromTripStart.Location = new System.Drawing.Point(5, 40);
      this.btnFromTripStart.Name = "btnFromTripStart";
      this.btnFromTripStart.Shortcut = Shortcuts.F2;
      this.btnFromTripStart.Size = new System.Drawing.Size(230, 40);
      this.btnFromTripStart.TabIndex = 2;
      this.btnFromTripStart.Text = "From Trip Start";
      this.btnFromTripStart.Click += new System.EventHandler(this.btnFromTripStart_Click);

      this.btnFromDate.Image = Resources.ButtonImages.TransferLogsFromDate32;
      this.btnFromDate.Location = new System.Drawing.Point(5, 85);
      this.btnFromDate.Name = "btnFromDate";
      this.btnFromDate.Shortcut = Shortcuts.F3;
      this.btnFromDate.Size = new System.Drawing.Size(230, 40);
      this.btnFromDate.TabIndex = 3;
      this.btnFromDate.Text = "From Date";
      this.btnFromDate.Click += new System.EventHandler(this.btnFromDate_Click);

      this.btnAllData.Image = Resources.ButtonImages.TransferLogsAll32;
      this.btnAllData.Location = new System.Drawing.Point(5, 130);
      this.btnAllData.Name = "btnAllData";
      this.btnAllData.Shortcut = Shortcuts.F4;
      this.btnAllData.Size = new System.Drawing.Size(230, 40);
      this.btnAllData.TabIndex = 4;
      this.btnAllData.Text = "All Data";
      this.btnAllData.Click += new System.EventHandler(this.btnAllData_Click);

      this.btnClose.Image = Resources.ButtonImages.Back32;
      this.btnClose.Location = new System.Drawing.Point(5, 175);
      this.btnClose.Name = "btnClose";
      this.btnClose.Shortcut = Shortcuts.F11;
      this.btnClose.Size = new System.Drawing.Size(230, 40);
      this.btnClose.TabIndex = 5;
      this.btnClose.Text = "Back";
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);

      this.AutoScaleDimensions = new System.Drawing.SizeF(96F,96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(240,320);
      this.Controls.Add(this.btnClose);
      this.Controls.Add(this.btnAllData);
      this.Controls.Add(this.btnFromDate);
      this.Controls.Add(this.btnFromTripStart);
      this.Location = new System.Drawing.Point(0,0);
      this.Name = "DECOSTransferAllInOneLogForm";
      this.Text = "Select Transfer Options";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Controls.SetChildIndex(this.btnFromTripStart,0);
      this.Controls.SetChildIndex(this.btnFromDate,0);
      this.Controls.SetChildIndex(this.btnAllData,0);
      this.Controls.SetChildIndex(this.btnClose,0);
      this.ResumeLayout(false);
    }

    private void btnFromTripStart_Click ( object sender , EventArgs e )
    {
      // The same request DECOSForms.ShowAutomaticOperationForm builds.
      DeviceLogCollection logCollection = new DeviceLogCollection() ;
      logCollection.Add(DeviceLogType.AllInOneLog,DeviceLogFilter.FromTripStart) ;
      Forms.ShowTransferringLogsForm(DECOSModule.DeviceDriver,logCollection) ;
    }

    private void btnFromDate_Click ( object sender , EventArgs e )
    {
      DateTime fromDate ;
      // The transfer starts only when the date dialog returns true; otherwise the click does
      // nothing and fromDate is left unused.
      if ( Forms.ShowSelectDateForm("From date",out fromDate) )
      {
        DeviceLogCollection logCollection = new DeviceLogCollection() ;
        logCollection.Add(DeviceLogType.AllInOneLog,DeviceLogFilter.GetFromDate(fromDate)) ;
        Forms.ShowTransferringLogsForm(DECOSModule.DeviceDriver,logCollection) ;
      }
    }

    private void btnAllData_Click ( object sender , EventArgs e )
    {
      DeviceLogCollection logCollection = new DeviceLogCollection() ;
      // All Data is the only path that passes DeviceLogFilter.Empty instead of a trip-start or
      // date filter.
      logCollection.Add(DeviceLogType.AllInOneLog,DeviceLogFilter.Empty) ;
      Forms.ShowTransferringLogsForm(DECOSModule.DeviceDriver,logCollection) ;
    }

    private void btnClose_Click ( object sender , EventArgs e )
    {
      Close();
    }

    private System.ComponentModel.IContainer components ;
    private CustomButtonCtrl btnFromTripStart ;
    private CustomButtonCtrl btnFromDate ;
    private CustomButtonCtrl btnAllData ;
    private CustomButtonCtrl btnClose ;
  }
}
