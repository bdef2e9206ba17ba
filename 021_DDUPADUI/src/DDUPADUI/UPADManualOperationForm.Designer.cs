using System.ComponentModel;
using CommonUI;
using Resources;

namespace DDUPADUI
{
  internal partial class UPADManualOperationForm
  {
    #region Windows Forms Designer generated code

    /// <summary>
    /// Container for required designer variable.
    /// </summary>
    private IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnRetrieveTempLog = new CustomButtonCtrl();
      this.btnContainerID = new CustomButtonCtrl();
      this.btnContainerTime = new CustomButtonCtrl();
      this.btnBack = new CustomButtonCtrl();
      this.btnFlashLoad = new CustomButtonCtrl();
      this.SuspendLayout();
      // 
      // btnRetrieveTempLog
      // 
      this.btnRetrieveTempLog.Image = ButtonImages.GraphIcon;
      this.btnRetrieveTempLog.Location = new System.Drawing.Point( 5, 40 );
      this.btnRetrieveTempLog.Name = "btnRetrieveTempLog";
      this.btnRetrieveTempLog.Shortcut = CommonUI.Shortcuts.Home;
      this.btnRetrieveTempLog.Size = new System.Drawing.Size( 230, 40 );
      this.btnRetrieveTempLog.TabIndex = 1;
      this.btnRetrieveTempLog.Text = "Retrieve Temperature Log";
      this.btnRetrieveTempLog.Click += new System.EventHandler( this.btnRetrieveTempLog_Click );
      // 
      // btnContainerID
      // 
      this.btnContainerID.Image = ButtonImages.SettingsIcon;
      this.btnContainerID.Location = new System.Drawing.Point( 5, 85 );
      this.btnContainerID.Name = "btnContainerID";
      this.btnContainerID.Shortcut = CommonUI.Shortcuts.AddShipper;
      this.btnContainerID.Size = new System.Drawing.Size( 230, 40 );
      this.btnContainerID.TabIndex = 2;
      this.btnContainerID.Text = "Container ID";
      this.btnContainerID.Click += new System.EventHandler( this.btnContainerID_Click );
      // 
      // btnContainerTime
      // 
      this.btnContainerTime.Image = ButtonImages.ClockIcon;
      this.btnContainerTime.Location = new System.Drawing.Point( 5, 130 );
      this.btnContainerTime.Name = "btnContainerTime";
      this.btnContainerTime.Shortcut = CommonUI.Shortcuts.BackupLogs;
      this.btnContainerTime.Size = new System.Drawing.Size( 230, 40 );
      this.btnContainerTime.TabIndex = 3;
      this.btnContainerTime.Text = "Container Time";
      this.btnContainerTime.Click += new System.EventHandler( this.btnContainerTime_Click );
      // 
      // btnBack
      // 
      this.btnBack.Image = ButtonImages.BlocksIcon;
      this.btnBack.Location = new System.Drawing.Point( 5, 220 );
      this.btnBack.Name = "btnBack";
      this.btnBack.Shortcut = CommonUI.Shortcuts.BackStep;
      this.btnBack.Size = new System.Drawing.Size( 230, 40 );
      this.btnBack.TabIndex = 5;
      this.btnBack.Text = "Back to Main Menu";
      this.btnBack.Click += new System.EventHandler( this.btnBack_Click );
      // 
      // btnFlashLoad
      // 
      this.btnFlashLoad.Image = ButtonImages.PlusIcon;
      this.btnFlashLoad.Location = new System.Drawing.Point( 5, 175 );
      this.btnFlashLoad.Name = "btnFlashLoad";
      this.btnFlashLoad.Shortcut = CommonUI.Shortcuts.Favourites;
      this.btnFlashLoad.Size = new System.Drawing.Size( 230, 40 );
      this.btnFlashLoad.TabIndex = 6;
      this.btnFlashLoad.Text = "Flash Load";
      this.btnFlashLoad.Click += new System.EventHandler( this.btnFlashLoad_Click );
      // 
      // UPADManualOperationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size( 240, 320 );
      this.Controls.Add( this.btnFlashLoad );
      this.Controls.Add( this.btnRetrieveTempLog );
      this.Controls.Add( this.btnBack );
      this.Controls.Add( this.btnContainerTime );
      this.Controls.Add( this.btnContainerID );
      this.Location = new System.Drawing.Point( 0, 0 );
      this.Name = "UPADManualOperationForm";
      this.Text = "Manual Operation";
      this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
      this.Controls.SetChildIndex( this.btnContainerID, 0 );
      this.Controls.SetChildIndex( this.btnContainerTime, 0 );
      this.Controls.SetChildIndex( this.btnBack, 0 );
      this.Controls.SetChildIndex( this.btnRetrieveTempLog, 0 );
      this.Controls.SetChildIndex( this.btnFlashLoad, 0 );
      this.ResumeLayout( false );

    }

    #endregion Windows Form Designer generated code

    private CustomButtonCtrl btnRetrieveTempLog;
    private CustomButtonCtrl btnContainerID;
    private CustomButtonCtrl btnContainerTime;
    private CustomButtonCtrl btnBack;
    private CustomButtonCtrl btnFlashLoad;

    #endregion Windows Forms Designer generated code
  }
}
