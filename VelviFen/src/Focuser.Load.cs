/*
 * Runs once when the focuser form loads and puts the window, settings, log files and controls into
 * a known disconnected state before any serial connection is made. Saved settings are reloaded
 * first, and then drive the window position, log file paths, COM port and baud rate, step mode,
 * motor speed and temperature offset. The temperature compensation flags and the refresh timers
 * are forced off on every start. List-box change handlers are detached while their selection is
 * set from code and attached again afterwards. Values that cannot be parsed or mapped fall back to
 * a default.
 */
#region Using Directives

using Microsoft.Win32;
using System;
using System.Deployment.Application;
using System.Drawing;
using System.IO.Ports;
using System.Windows;
using System.Windows.Forms;
using VelviFen.Properties;

#endregion Using Directives

namespace VelviFen
{
   public partial class Focuser : Form
   {
      #region Methods




      private void Focuser_Load(object sender, EventArgs e)
      {
         // Prefix for this method's log lines.
         string fn="Load ";
         int index;
         DateTime today;


         // Get Screen Size to check window size is ok
         Rectangle resolution=Screen.PrimaryScreen.Bounds;
         ToolTip myToolTip=new ToolTip();
         myToolTip.SetToolTip(this.updatemotorspeedonconnectChkBox, "If checked, motorspeed will be sent to controller when connecting");

         // Logging starts off and is set from the saved setting further down.
         LoggingEnabled=false;
         updatingstepmodelistbox=false;
         joggingTimer.Enabled=false;
         joggingTimerActive=false;


         //Need to refresh the settings here.
         Settings.Default.Reload();


         // Only the upper bounds are checked. With a 1920-wide screen and an 800-wide form, a
         // saved X of 1500 exceeds 1120 and is reset to 0.
         Point loc = Settings.Default.FormLocation;
         if (loc.X > (resolution.Width - this.Size.Width))
               loc.X = 0;
         if (loc.Y > (resolution.Height - this.Size.Height))
               loc.Y = 0;
         Location = loc; 
  

         LoggingEnabled=Settings.Default.loggingerrors;

         // The current cultures are kept in the "this" fields, while the "new" fields end up as
         // en-US so the offset below parses with '.' as the decimal separator.
         newCulture=thisCulture=System.Globalization.CultureInfo.CurrentCulture;
         newICCulture=thisICCulture=System.Globalization.CultureInfo.CurrentUICulture;
         newCulture=System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
         newICCulture=System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

         Disconnected=false;

         myfp2m=false;


         elogpathfrm=new ErrorLogPathName();

         // Temperature compensation, recording and refocus flags are saved as off, so none of them
         // carries over from an earlier run.
         Settings.Default.TempCEnabled=false;
         Settings.Default.TempCompRecording=false;
         Settings.Default.TempReFocusNow=false;
         Settings.Default.Save();


         // When network deployed, the deployment version is appended to the title with no
         // separating space.
         if(ApplicationDeployment.IsNetworkDeployed)
         {
            myFocuserVer="Gemini Focuser Pro"+ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
            this.Text=myFocuserVer;
         } else {
            myFocuserVer="Gemini Focuser Pro";
            this.Text=myFocuserVer;
         }

         StatusMsgBar.Clear();
         StatusMsgBar.Update();

         elogpathfrm=new ErrorLogPathName();
         // With no saved log folder, the user is asked for one before any file names are built
         // from it.
         if(Settings.Default.errorlogpath=="")
         {
            elogpathfrm.ShowDialog();
         }

         today=DateTime.Now;
         today=today.Date;
         // The error log is named by day, so every start on the same day shares one file. The
         // temp, position and settings files below are named to the second, so each start gets new
         // ones.
         Errorlogfilename="GeminFocuseProLog-"+today.ToString("ddMMyyyy")+".txt";

         today=DateTime.Now;
         templogfilename="GeminFocuseProTemp-"+today.ToString("ddMMyy-HHmmss")+".csv";

         today=DateTime.Now;
         positionlogfilename="GeminFocuseProPosition-"+today.ToString("ddMMyy-HHmmss")+".csv";

         today=DateTime.Now;
         settingsfilename="GeminFocuseProSettings-"+today.ToString("ddMMyy-HHmmss")+".txt";

         int length = Settings.Default.errorlogpath.Length;
         // A length of 3 is taken as a drive root such as "C:\", which already ends in a
         // backslash. Anything else, for example "C:\Logs", gets "\" before the file name. An
         // empty path also takes this branch and yields "\name".
         if(length==3)
         {
            Errorlogfilename=Settings.Default.errorlogpath+Errorlogfilename;
            templogfilename=Settings.Default.errorlogpath+templogfilename;
            positionlogfilename=Settings.Default.errorlogpath+positionlogfilename;
            settingsfilename=Settings.Default.errorlogpath+settingsfilename;
         }
         else
         {
            Errorlogfilename=Settings.Default.errorlogpath+"\\"+Errorlogfilename;
            templogfilename=Settings.Default.errorlogpath+"\\"+templogfilename;
            positionlogfilename=Settings.Default.errorlogpath+"\\"+positionlogfilename;
            settingsfilename=Settings.Default.errorlogpath+"\\"+settingsfilename;
         }

         // The menu check marks are kept as opposites of each other so they match the flag.
         if(!Settings.Default.loggingerrors)
         {
            LoggingEnabled=false;
            disabledLoggingMenuItem.Checked=true;
            enabledLoggingMenuItem.Checked=false;
         }
         else
         {
            LoggingEnabled=true;
            disabledLoggingMenuItem.Checked=false;
            enabledLoggingMenuItem.Checked=true;
         }

         if(!Settings.Default.templogging)
         {
            tempLoggingEnabled=false;
            disableTempLoggingMenuItem.Checked=true;
            enableTempLoggingMenuItem.Checked=false;
         }
         else
         {
            tempLoggingEnabled=true;
            disableTempLoggingMenuItem.Checked=false;
            enableTempLoggingMenuItem.Checked=true;
         }

         if(!Settings.Default.positionlogging)
         {
            positionLoggingEnabled=false;
            disablePositionLoggingMenuItem.Checked=true;
            enablePositionLoggingMenuItem.Checked=false;
         }
         else
         {
            positionLoggingEnabled=true;
            disablePositionLoggingMenuItem.Checked=false;
            enablePositionLoggingMenuItem.Checked=true;
         }

         LogMessageToFile(fn+": =START=========================================================");
         LogMessageToFile("App version: " + myFocuserVer);
         LogMessageToFile(fn+": Set tool tips");
         setmytooltips();

         LogMessageToFile(fn+": Adding comports to list");
         // FindString returns the first item that starts with the saved name, or -1. That also
         // happens when ports exist but none match the saved name.
         comboBoxComPort.Items.AddRange(SerialPort.GetPortNames());
         ComPortName=Settings.Default.ComPortString;  // retrieves last saved com port name
         index=comboBoxComPort.FindString(ComPortName);
         if(index<0)
         {
            LogMessageToFile(fn+": No Comports found");
            statusmsg("Error - No Serial ports found");
         } else {
            comboBoxComPort.SelectedIndex=index;
         }


         LogMessageToFile(fn+": Setting Comport speed listbox");
         // The handler is detached so that selecting the saved rate from code does not raise
         // comportspeed_SelectedIndexChanged.
         comportspeed.SelectedIndexChanged-=new EventHandler(comportspeed_SelectedIndexChanged);
         comportspeed.Enabled=false;
         ComPortBaudRate=Settings.Default.ComPortSpeed;


         // The list order is assumed to match these rates. Any rate not listed, for example 4800,
         // selects index 0 (9600).
         switch(ComPortBaudRate)
         {
            case 9600:
               comportspeed.SetSelected(0, true);
               break;
            case 14400:
               comportspeed.SetSelected(1, true);
               break;
            case 19200:
               comportspeed.SetSelected(2, true);
               break;
            case 28800:
               comportspeed.SetSelected(3, true);
               break;
            case 38400:
               comportspeed.SetSelected(4, true);
               break;
            case 57600:
               comportspeed.SetSelected(5, true);
               break;
            case 115200:
               comportspeed.SetSelected(6, true);
               break;
            default:
               comportspeed.SetSelected(0, true);
               break;
         }
         comportspeed.Enabled=true;
         comportspeed.SelectedIndexChanged+=new EventHandler(comportspeed_SelectedIndexChanged);


         LogMessageToFile(fn+": Initialize focuser settings");
         ismoving=false;
         normalmode=true;
         ArduinoFirmwareRev="Not connected.";



         stepmode=Settings.Default.SteppingMode;
         tempcompisavailable=0;
         ConnectedState=false;

         //Check valid conversion of TempOffset

         string input=TempOffsetTxtBox.Text;
         // A comma decimal such as "1,5" becomes "1.5", and the text box shows the change, so the
         // en-US parse below accepts it.
         if(input.Contains(","))
         {
            input=input.Replace(',', '.');
             TempOffsetTxtBox.Text=input;
             TempOffsetTxtBox.Update();
         }

         LogMessageToFile("TempOffsetTxtBox: = " + TempOffsetTxtBox.Text);


         try
         {
            LogMessageToFile("Before conversion TempOffsetVal: = " + input);
            double offset = double.Parse(input, newCulture);
            LogMessageToFile("After conversion TempOffsetVal: = " + Convert.ToString(offset, newCulture));

            // The offset is clamped to ±3.0 and then rounded to two places. For example, 4.2
            // becomes 3.0, and -1.236 becomes -1.24, which is saved as "-1.24".
            if(offset<-3.0)
               offset=-3.0;
            if(offset>3.0)
               offset=3.0;

            LogMessageToFile("Before Rounding TempOffsetVal: = " + Convert.ToString(offset, newCulture));

            TempOffsetVal=(float)Math.Round(offset, 2);

            string offsettext=TempOffsetVal.ToString(newCulture);
            Settings.Default.TempOffset=offsettext;
            Settings.Default.Save();
            Settings.Default.Reload();

            LogMessageToFile("TempOffsetVal range checked: = " + offsettext);

         } catch(Exception conversionexception)
         {
            // On any parse failure the offset becomes 0.0, which is saved and reported in the
            // status bar.
            LogMessageToFile("TempOffset: EXCEPTION CONVERTING TEMPOFFSETVAL");
            TempOffsetVal=0.0f;
            Settings.Default.TempOffset=Convert.ToString(TempOffsetVal, newCulture);
            Settings.Default.Save();
            Settings.Default.Reload();
            StatusMsgBar.Text="TempOffset value not correct syntax: Setting value to 0.0";
            StatusMsgBar.Update();
            LogMessageToFile("Error in conversion - TempOffsetVal: = " + Convert.ToString(TempOffsetVal, newCulture) + "\n"+conversionexception);
         }

         LogMessageToFile(fn+": Enable menu setting options");
         // The LCD menu always starts as enabled, whatever was saved.
         enableLCDMenuItem.Checked=true;
         disableLCDMenuItem.Checked=false;

         mSpeedgb.Enabled=true;

         LogMessageToFile(fn+": Setting stepmode listbox");
         stepmodeListBox.Enabled=false;
         stepmodeListBox.SelectedIndexChanged-=new EventHandler(stepmodeListBox_SelectedIndexChanged);

         // Step modes are powers of two from 1 to 256, and each maps to the list index equal to
         // its exponent, so 16 selects index 4. Other values select index 0, while stepmode itself
         // keeps the unmapped value.
         switch(stepmode)
         {
            case 1:
               stepmodeListBox.SetSelected(0, true);
               break;
            case 2:
               stepmodeListBox.SetSelected(1, true);
               break;
            case 4:
               stepmodeListBox.SetSelected(2, true);
               break;
            case 8:
               stepmodeListBox.SetSelected(3, true);
               break;
            case 16:
               stepmodeListBox.SetSelected(4, true);
               break;
            case 32:
               stepmodeListBox.SetSelected(5, true);
               break;
            case 64:
               stepmodeListBox.SetSelected(6, true);
               break;
            case 128:
               stepmodeListBox.SetSelected(7, true);
               break;
            case 256:
               stepmodeListBox.SetSelected(8, true);
               break;
            default:
               stepmodeListBox.SetSelected(0, true);
               break;
         }

         stepmodeListBox.SelectedIndexChanged+=new EventHandler(stepmodeListBox_SelectedIndexChanged);
         stepmodeListBox.Enabled=true;
         LogMessageToFile(fn+": Set Motor Speed");
         MotorSpeed=Settings.Default.MotorSpeed;

         // Speeds 0, 1 and 2 map to slow, medium and fast. Any other value leaves all three radio
         // buttons in their designer state.
         if(Settings.Default.MotorSpeed==0)
            msSlowrb.Checked=true;


         else if(Settings.Default.MotorSpeed==1)
            msMedrb.Checked=true;


         else if(Settings.Default.MotorSpeed==2)
            msFastrb.Checked=true;

         LogMessageToFile(fn+": Set initial states");

         // oldstepmode starts equal to stepmode, so no change is seen before the user picks
         // another mode.
         oldstepmode=stepmode;

         TimeLastTempReading=DateTime.Now;

         LogMessageToFile(fn+": Setup default refresh timer settings");

         LogMessageToFile(fn+": Setup default refresh timer settings");
         // Both refresh timers get their saved intervals but stay disabled, and their enable
         // settings are cleared as well.
         TempRefreshTimer.Enabled=false;
         Settings.Default.TimerTempRefreshEnable=false;
         TempRefreshTimer.Interval=Settings.Default.TimerTempRefreshRate;

         PositionRefreshTimer.Enabled=false;
         Settings.Default.TimerPositionRefreshEnable=false;
         PositionRefreshTimer.Interval=Settings.Default.TimerPositionRefreshRate;

         LogMessageToFile(fn+": Disaable all");
         // Controls that need a connection are turned off after the state flags above have been
         // set.
         disableall();
         templogentries=false;
         positionlogentries=false;
         TempCompContinue=false;
         callrefocusnow=false;

         LogMessageToFile(fn+": Set jogBar");
         jogBar.Enabled=false;
         // The jog bar has three positions, -1, 0 and 1, and starts centred at 0.
         jogBar.Maximum=1;
         jogBar.Minimum=-1;
         jogBar.Value=0;
         jogBar.TickFrequency=1;
         jogBar.Enabled=false;


         LogMessageToFile(fn+": Set max increment");
         // The limit starts at 1024 and is capped at maxSteps, then raised to MaxLowerLimit. The
         // lower limit is applied last, so it wins. With maxSteps 500 and a lower limit of 600,
         // the result is 600.
         maxIncrements=1024;
         if(maxIncrements>maxSteps)
            maxIncrements=maxSteps;


         if(maxIncrements<Settings.Default.MaxLowerLimit)
            maxIncrements=Settings.Default.MaxLowerLimit;


         // The designer colours are stored before the buttons are recoloured.
         ConnectColor=ConnectBtn.BackColor;
         DisConnectColor=DisconnectBtn.BackColor;
         ConnectBtn.BackColor=Color.LightGreen;
         Exitbtn.BackColor=Color.FromArgb(255, 48, 48);

         ClearStatusMsgTimer.Enabled=true;
         // The delay setting is in seconds, so 5 becomes 5000 ms. Enabling the timer and then
         // calling Stop leaves it stopped with this interval set.
         ClearStatusMsgTimer.Interval=Convert.ToInt32(Settings.Default.StatusMsgClearDelay)*1000;
         ClearStatusMsgTimer.Stop();

         LogMessageToFile("focuserLoad(): =END===========================================================");
      }

      // --------------------------

      #endregion
  }
}
