/*
 * Runs the head-unit screen, speech and key input for two flows. The first is a prompt that, after
 * an announced message, offers to start navigation or to call eDrive.option1. The second is a
 * privacy setting reached from the setup menu. Display and speech panels are read from a zip of
 * XML resources chosen by UI culture and speech language, and LoadHmiResources must succeed before
 * any method that reads mainPanel, speechPanel or the two questions. dmDisplayState is the shared
 * state: keys go to the privacy handler while it is Unknown and to the prompt handler otherwise,
 * and voice recognition, key handlers and both timers move it.
 */
using System;
using System.Globalization;
using System.IO;

using Microsoft.Automotive;
using Microsoft.Automotive.Display;
using Microsoft.Automotive.Shell;
using Microsoft.Automotive.Speech;
using Microsoft.Automotive.Telephony;
using Microsoft.Automotive.Windows;
using Microsoft.Automotive.Windows.Controls;
using Microsoft.Automotive.Windows.Serialization;
using Microsoft.Automotive.Diagnostics;
using Microsoft.Automotive.Threading;

using Microsoft.Automotive.Windows.Input;      // For KeyEventHandler

using Microsoft.Win32;
namespace RadioXoverNavDrv
{
  public class cHmi
  {
    private Window _mainWindows;
    /// <summary>
    /// Display panel loaded from the zip. It stays null until LoadHmiResources reads a mainPanel
    /// entry, so using it before then throws. Its resources are looked up by key and cast to
    /// DisplayMessage or MenuItem.
    /// </summary>
    public NonVisualPanel mainPanel;
    /// <summary>
    /// Speech panel loaded for sSpeechLang. It supplies the two questions, the privacy voice
    /// commands and texts, the DriveMeNotif prefix and the NAV_MSG texts.
    /// </summary>
    private NonVisualPanel speechPanel;
    private DisplayMessage _displayMessage;
    public string ConnectedPhone;
    private cUserSettings oUserSetting;
    /// <summary>
    /// Five-second timer. Any key handled while a prompt is active stops it. Its tick hides the
    /// window when no prompt is active, or redraws the navigation-only screen.
    /// </summary>
    public UITimer T3;
    /// <summary>
    /// Fifteen-second timer, started by keyRoutineAdd when only navigation is offered and stopped
    /// by any prompt key.
    /// </summary>
    public UITimer T11;

    /// <summary>
    /// Delegate currently attached to the window content's KeyDown, kept so SetKeyEventHndl can
    /// detach it before attaching another.
    /// </summary>
    private Microsoft.Automotive.Windows.Input.KeyEventHandler hCurrentKeyEventHnd;
    /// <summary>
    /// True when the privacy item was picked by hand and false when it was picked by voice.
    /// KeyEventHandlerPrivacy ignores every key while it is false.
    /// </summary>
    private bool bManualSelection;
    /// <summary>
    /// Pending privacy choice during manual selection: Down and Take flip it, and Tab and
    /// MediaNextTrack apply it.
    /// </summary>
    private bool bCurrentValue;
    /// <summary>
    /// States of the prompt. Unknown means no prompt is active and routes keys to the privacy
    /// handler; IncomingSMS waits for the announcement or a key; NavOrCall and CallOrNav are the
    /// two screens of the two-option prompt; StartNav is the navigation-only prompt; Call is set
    /// once a call is attempted.
    /// </summary>
    public enum DMdisplay { Unknown, IncomingSMS, StartNav, NavOrCall, CallOrNav, Call }

    /// <summary>
    /// Data of the current prompt, assigned from outside before the prompt starts. option1 is
    /// dialed as the number and option2 is split across the two display lines. driveMeUse is set to
    /// 1 when navigation is accepted and to 0 on the other reported outcomes.
    /// </summary>
    public EventDriveMe eDrive;
    private PhoneAppDialer serviceDialer;
    /// <summary>
    /// Raised with eDrive as its arguments whenever the prompt reports a result. The code raises it
    /// directly, so it expects a subscriber to be attached.
    /// </summary>
    public event EvtPressHandler eventDriveMe2;
    /// <summary>
    /// Raised by UIContextCallBackFnc before the assembled navigation message is spoken.
    /// </summary>
    public event EvtPressHandler eventNavigation;
    /// <summary>
    /// Created once and reused, so the same delegate instance can be removed from and re-added to
    /// the privacy item's Click.
    /// </summary>
    private MenuItemEventHandler hndlPrivacyMenuItem;

    //strHMIresArchive => Zip file with all the resources for Displaymessage and Speech
    private readonly string strHMIresArchive = @"RadioXoverNav_HMI_res.zip";

    // HMI Speech properties
    private string sSpeechLang = "it-IT";
    /// <summary>
    /// Sends the privacy status to the outside each time the setting changes.
    /// </summary>
    private HandleCTM2 oCTM2;

    // DriveMe related
    Microsoft.Automotive.Speech.SpeechDialog dialog;
    /// <summary>
    /// RequestQ offers both navigation and a call, while RequestQ2 offers navigation only. Both
    /// share the same Recognition and Ended handlers, which tell the answers apart by rule id.
    /// </summary>
    Question RequestQ, RequestQ2;
    public DMdisplay dmDisplayState;
    /// <summary>
    /// True once a result has been reported through eventDriveMe2. RequestQ_Ended then only clears
    /// it instead of reporting a second time.
    /// </summary>
    private bool alreadySent;

    public delegate void EvtPressHandler(object sender, EventArgs e);

    /// <summary>
    /// The constructor keeps the window and the dialer but loads no resources, so LoadHmiResources
    /// has to follow before any display or speech use.
    /// </summary>
    public cHmi(Microsoft.Automotive.Windows.Window mw, PhoneAppDialer ophone)
    {
      _mainWindows = mw;
      serviceDialer = ophone;
      // The content is replaced before SetKeyEventHndl runs, because the key handler is attached
      // to this panel's KeyDown.
      this._mainWindows.Content = new Microsoft.Automotive.Windows.Controls.NonVisualPanel();
      // Initial dialog. saySentence replaces it for every message, and the other methods use
      // whichever instance is current.
      dialog = new Microsoft.Automotive.Speech.SpeechDialog(SpeechPriority.Status);
      T3 = new UITimer(5000);
      T3.Tick += new EventHandler(T3event);
      T11 = new UITimer(15000);
      T11.Tick += new EventHandler(T11event);
      dmDisplayState = DMdisplay.Unknown;
      _displayMessage = new DisplayMessage();
      // All keys go through KeyEventHandler, which dispatches on dmDisplayState.
      SetKeyEventHndl(KeyEventHandler);
      oCTM2 = new HandleCTM2();

    }

    //****************************************************************************//
    private void KeyEventHandlerDriveMe(object sender, Microsoft.Automotive.Windows.Input.KeyEventArgs e)
    {
      // Any key on an active prompt cancels both pending timeouts, whether or not the switch below
      // handles that key.
      if (T3.IsEnabled)
      {
        T3.Stop();
      }
      if (T11.IsEnabled)
      {
        T11.Stop();
      }
      switch (e.Key)
      {
        case Microsoft.Automotive.Windows.Input.Key.Tab:
        case Microsoft.Automotive.Windows.Input.Key.MediaNextTrack:
          keyRoutineAdd();
          break;
        case Microsoft.Automotive.Windows.Input.Key.Down:
        case Microsoft.Automotive.Windows.Input.Key.Take:
          // Down and Take only swap between the two screens of the two-option prompt. NavOrCall
          // shows NAV_DRI_G_01_HIGH and CallOrNav shows NAV_DRI_G_02_HIGH, both filled with the
          // two lines of option2. In other states these keys do nothing.
          if (dmDisplayState == DMdisplay.NavOrCall)
          {
            _mainWindows.RequestActivation();
            string[] split2 = splitString(eDrive.option2);
            ((DisplayMessage)mainPanel.Resources["NAV_DRI_G_02_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
            dmDisplayState = DMdisplay.CallOrNav;
          }
          else if (dmDisplayState == DMdisplay.CallOrNav)
          {
            _mainWindows.RequestActivation();
            string[] split2 = splitString(eDrive.option2);
            ((DisplayMessage)mainPanel.Resources["NAV_DRI_G_01_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
            dmDisplayState = DMdisplay.NavOrCall;
          }
          break;
        case Microsoft.Automotive.Windows.Input.Key.KeyPadEnter:
          // KeyPadEnter closes any prompt state with driveMeUse 0. The state is set to Unknown
          // first, so a further press reaches the privacy handler instead of reporting again.
          if (dmDisplayState != DMdisplay.Unknown) // Guard against multiple entry
          {
            Logger.WriteLine(LogZone.Error, "RXN:cHMI:RequestQ_Recognition() Send data to radioNav ");
            dmDisplayState = DMdisplay.Unknown;
            dialog.End();
            eDrive.driveMeUse = 0;
            alreadySent = true;
            eventDriveMe2(this, eDrive);
            _mainWindows.Hide();

          }
          break;
      }
    }
    //****************************************************************************//
    private void keyRoutineAdd()
    {
        // From IncomingSMS this starts the prompt; from the prompt screens it confirms the current
        // choice. It runs on Tab or MediaNextTrack and, through ann_Ended, when the message
        // announcement finishes.
        if (dmDisplayState == DMdisplay.IncomingSMS)
        {
            string[] split2;
            // Both options are offered only when option1 is non-empty and a phone is connected.
            // Otherwise only navigation is offered, shown with OBN_HMI_101_HIGH, and the T11 limit
            // is armed.
            if (eDrive.option1 != string.Empty && this.ConnectedPhone != null)
            {
                dmDisplayState = DMdisplay.NavOrCall;
                if (!dialog.IsRunning)
                {
                    // The dialog is started if needed and its queue cleared, so only the chosen
                    // question is asked.
                    dialog.Start();
                }
                dialog.ClearQueue();
                dialog.Enqueue(RequestQ);
                _mainWindows.RequestActivation();
                split2 = splitString(eDrive.option2);
                ((DisplayMessage)mainPanel.Resources["NAV_DRI_G_01_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
            }
            else if (eDrive.option1 == string.Empty || this.ConnectedPhone == null)
            {
                if (!dialog.IsRunning)
                {
                    dialog.Start();
                }
                dialog.ClearQueue();
                dialog.Enqueue(RequestQ2);
                _mainWindows.RequestActivation();
                split2 = splitString(eDrive.option2);
                ((DisplayMessage)mainPanel.Resources["OBN_HMI_101_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
                dmDisplayState = DMdisplay.StartNav;
                T11.Start();
            }
        }
        else
        {
            // NavOrCall and StartNav both have navigation as the current choice, so confirming
            // reports driveMeUse 1, plays the sleep audio and hides the window.
            if (dmDisplayState == DMdisplay.NavOrCall || dmDisplayState == DMdisplay.StartNav) // Guard agianst misteaks
            {
                dmDisplayState = DMdisplay.Unknown;
                Logger.WriteLine(LogZone.Error, "RXN:cHMI:RequestQ_Recognition() Send data to radioNav ");
                dialog.End();
                eDrive.driveMeUse = 1;
                alreadySent = true;
                eventDriveMe2(this, eDrive);
                playSleep();
                _mainWindows.Hide();
                return;
            }
            // CallOrNav confirms the call. When Call returns 0 the window is hidden and nothing is
            // reported; when it returns -1 the prompt is reported with driveMeUse 0.
            if (dmDisplayState == DMdisplay.CallOrNav) // Guard agianst misteaks
            {
                dmDisplayState = DMdisplay.Call;
                dialog.End();
                if (Call(eDrive.option1) == 0)
                    _mainWindows.Hide();
                else
                {
                    eDrive.driveMeUse = 0;
                    eventDriveMe2(this, eDrive);
                }

            }
        }

    }
    //****************************************************************************//
    public void backToDriveMe()
    {
        // Shows the prompt again, but only when a call was attempted and eDrive is set. It chooses
        // between the two-option and navigation-only forms by the same test as keyRoutineAdd.
        // Unlike keyRoutineAdd, the navigation-only branch does not start T11.
        if (dmDisplayState == DMdisplay.Call && this.eDrive != null)
        {
            if (eDrive.option1 != string.Empty && this.ConnectedPhone != null) // full version
            {
                dmDisplayState = DMdisplay.NavOrCall;
                // The dialog is ended and started again so the question is asked from the
                // beginning.
                dialog.End();
                if (!dialog.IsRunning)
                {
                    dialog.Start();
                }
                dialog.ClearQueue();
                dialog.Enqueue(RequestQ);
                _mainWindows.RequestActivation();
                string[] split2 = splitString(eDrive.option2);
                ((DisplayMessage)mainPanel.Resources["NAV_DRI_G_01_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
            }
            else if (eDrive.option1 == string.Empty || this.ConnectedPhone == null) // noCallOption
            {
                if (!dialog.IsRunning)
                {
                    dialog.Start();
                }
                dialog.ClearQueue();
                dialog.Enqueue(RequestQ2);
                _mainWindows.RequestActivation();

                string[] split2 = splitString(eDrive.option2);
                ((DisplayMessage)mainPanel.Resources["OBN_HMI_101_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
                dmDisplayState = DMdisplay.StartNav;
            }
        }
    }
    //****************************************************************************//
    public void SetSpeechLanguage(string sLang)
    {
      sSpeechLang = sLang;
    }
    //****************************************************************************//
    public string GetSpeechLanguage()
    {
      return sSpeechLang;
    }

    public bool Is4LinesDisplay()
    {
        // Returns true as soon as any menu layout has four or more lines. A null layout array, or
        // no such layout, gives false.
        DisplayService displayService = DisplayService.Value;
        InformationLayout[] informationLayouts = displayService.GetInformationLayoutsByType(InformationLayoutType.Menu);
        if (informationLayouts != null)
        {
            foreach (InformationLayout item in informationLayouts)
            {
                if (item.LineCount >= 4)
                {
                    return true;
                }
            }
        }
        return false;
    }

    //****************************************************************************//
    public void LoadHmiResources(string strStartingDir)
    {
      string sSpeechSuffix;

      // The display panel follows the UI culture while the speech panel follows sSpeechLang, so
      // the two can be in different languages.
      string sLCulture = System.Globalization.CultureInfo.CurrentUICulture.Name;
      Stream myStream = null;
      
      try
      {
        // With the default sSpeechLang the entry read is it-IT.speechPanel.xml. The archive path
        // is a plain concatenation, so strStartingDir must end with a path separator.
        sSpeechSuffix = sSpeechLang + ".speechPanel.xml";
        myStream = cZipInterface.GetStreamFromZipArchive(strStartingDir + strHMIresArchive, sSpeechSuffix);
        if (myStream != null)
        {
          speechPanel = (NonVisualPanel)Parser.LoadXml(myStream);
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources() Loaded speech res, lang= " + sSpeechLang);
          myStream.Close();

          // The two questions are taken by key from the loaded panel and hooked to their handlers
          // only here, so they exist only after a successful speech load.
          RequestQ= (Question)(speechPanel.Resources["NAV_DST_LST_T_05"]);

          // Only the first grammar of each question raises RequestQ_Recognition.
          RequestQ.Grammars[0].Recognition += new EventHandler(RequestQ_Recognition);
          RequestQ.Ended += new Microsoft.Automotive.Speech.SpeechInteractionEndedEventHandler(RequestQ_Ended);

          RequestQ2 = (Question)(speechPanel.Resources["NAV_DST_LST_H_06"]);
    
          RequestQ2.Grammars[0].Recognition += new EventHandler(RequestQ_Recognition);
          RequestQ2.Ended += new Microsoft.Automotive.Speech.SpeechInteractionEndedEventHandler(RequestQ_Ended);

        }
        else
        {
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources() ERROR loading speech res for lang " + sSpeechLang);
        }
      }
      catch (Exception)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources() Exception loading speech res: " + sSpeechLang);
      }

      // A separate try block keeps a failed speech load from stopping the display load.
      try
      {
        // For a UI culture named en-US this reads en-US.mainPanel.xml from the same archive.
        string sDisplaySuffix = sLCulture + ".mainPanel.xml";
          
        myStream = cZipInterface.GetStreamFromZipArchive(strStartingDir + strHMIresArchive, sDisplaySuffix);
        if (myStream != null)
        {
          mainPanel = (NonVisualPanel)Parser.LoadXml(myStream);
          myStream.Close();
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources()  Loaded display res, lang= " + sLCulture);
        }
        else
        {
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources() ERROR loading display res for lang " + sLCulture);
        }
      }
      catch (Exception e)
      {
          Logger.WriteLine("Exception in LoadHMIResources: " + e.Message);
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:LoadHmiResources() Exception loading display res: " + sLCulture);
      }
    }
    //****************************************************************************//
    public string GetHMIResources(string id)
    {
        // Returns the string resource for id, or an empty string while mainPanel is not loaded.
        if (mainPanel != null)
        {
            return (string)mainPanel.FindResource(id);
        }
        else
            return string.Empty;
    }
    //***************Privacy********************//
    public void AddPrivacyMenu(cUserSettings oUS)
    {
      try
      {
        if (oUS == null)
          return;
        // Preparing the privacy menu
        oUserSetting = oUS;
        // The same panel resource instance is reused on every call.
        MenuItem privacyItem = (MenuItem)mainPanel.FindResource("Privacy");
        // set the right vocal command !!!
        
        //User had disable privacy --> ask for enable !!
        if (!oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
        {
          // The voice command offered depends on the current setting: VRC_X01 while privacy is
          // off, VRC_X02 while it is on.
          privacyItem.VoiceCommand = (string)speechPanel.FindResource("VRC_X01");
        }
        //User had enable privacy --> ask for disable !!
        else
        {
          privacyItem.VoiceCommand = (string)speechPanel.FindResource("VRC_X02");
        }
        // Check if it is already in List and remove it if so !!!
        MenuItem mi = (MenuItem)(MainMenu.Current.FindItem(privacyItem.Id));

        // Removing any entry with the same Id before adding keeps a single privacy item in the
        // setup menu. This lets the method be called again after each change to refresh the voice
        // command.
        if (mi != null)
        {
          MainMenu.Current.SetupMenu.MenuItems.Remove(mi);
        }
        // The click handler is attached once to each item: re-adding the same item would
        // otherwise fire privacyItem_Click several times per click, and a reloaded panel's item
        // would not fire it at all.
        if (hndlPrivacyMenuItem == null)
        {
          hndlPrivacyMenuItem = new MenuItemEventHandler(privacyItem_Click);
        }
        privacyItem.Click -= hndlPrivacyMenuItem;
        privacyItem.Click += hndlPrivacyMenuItem;
        // Add the menu
        MainMenu.Current.SetupMenu.MenuItems.Add(privacyItem);
      }
      catch (Exception)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:AddPrivacyMenu() Exception adding privacy menu");
      }
    }
    //****************************************************************************//
    public void RemovePrivacyMenu()
    {
      try
      {
        // Takes the privacy item out of the setup menu and detaches its click handler. If privacy
        // is on, it turns it off and reports that through oCTM2. Any exception, such as an
        // unloaded panel, is logged and ends the method.
        MenuItem privacyItem = (MenuItem)mainPanel.FindResource("Privacy");
        // Check if it is already in List and remove it if so !!!
        MenuItem mi = (MenuItem)(MainMenu.Current.FindItem(privacyItem.Id));
        if (mi != null)
        {
          MainMenu.Current.SetupMenu.MenuItems.Remove(mi);
        }
        // Remove the HMI callback
        if (hndlPrivacyMenuItem != null)
        {
          privacyItem.Click -= hndlPrivacyMenuItem;
          // Clearing the cached delegate makes AddPrivacyMenu create a new one next time.
          hndlPrivacyMenuItem = null;
        }
        // Power down privacy 
        if (oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
        {
          oUserSetting.oSettingsValue.bPrivacyIsEnalbed = false;
          oCTM2.sendPrivacySts(oUserSetting.oSettingsValue.bPrivacyIsEnalbed);
        }
      }
      catch (Exception e)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:RemovePrivacyMenu() Exception removing privacy menu: " + e.Message);
      }
    }

    //****************************************************************************//
    private void privacyItem_Click(object sender, MenuItemEventArgs e)
    {
      // A voice selection toggles privacy at once. A manual selection only shows the current state
      // and arms KeyEventHandlerPrivacy for the keys that follow.
      Logger.WriteLine(LogZone.Error, "RXN:cHMI:privacyItem_Click() Privacy Item selected! ");
      string res = string.Empty;
      _mainWindows.RequestActivation();
      if (e.VoiceActivated)
      {
        bManualSelection = false;
        // Say something
        if (!oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
        {
          res = (string)speechPanel.FindResource("TTS_X01");
          // The spoken confirmation ends with the same sleep audio tag that playSleep enqueues.
          res = res+"<audio src=\"sleep\">";
          Announcer a = new Announcer(res);
          SpeechService.Enqueue(a, SpeechPriority.Navigation);
          ((DisplayMessage)mainPanel.Resources["HMI_X04"]).TryWrite(new object[0]);
          // Enable privacy
          oUserSetting.oSettingsValue.bPrivacyIsEnalbed = true;
          oCTM2.sendPrivacySts(oUserSetting.oSettingsValue.bPrivacyIsEnalbed);
          // The registry value PrivacyEnabled mirrors the setting as 1 or 0. CreateSubKey opens
          // the key, or creates it if it is missing.
          RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
          if (regKey != null)
          {
            regKey.SetValue("PrivacyEnabled", 1);
            regKey.Close();
          }
        }
        else
        {
          res = (string)speechPanel.FindResource("TTS_X02");
          res = res + "<audio src=\"sleep\">"; 
          Announcer a = new Announcer(res);
          SpeechService.Enqueue(a, SpeechPriority.Navigation);
          ((DisplayMessage)mainPanel.Resources["HMI_X05"]).TryWrite(new object[0]);
          // Disable privacy
          oUserSetting.oSettingsValue.bPrivacyIsEnalbed = false;
          oCTM2.sendPrivacySts(oUserSetting.oSettingsValue.bPrivacyIsEnalbed);
          RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
          if (regKey != null)
          {
            regKey.SetValue("PrivacyEnabled", 0);
            regKey.Close();
          }
        }
        // Re-adding the item switches its voice command to the opposite action before the settings
        // are saved.
        AddPrivacyMenu(oUserSetting);
        oUserSetting.saveUserSettings();       
      }
      else
      {
        // Manual selection !!!
        bManualSelection = true;
        // bCurrentValue starts equal to the current setting. The screen shown is HMI_X03 for off
        // and HMI_X02 for on, the same pair that Down and Take alternate.
        if (!oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
        {
          ((DisplayMessage)mainPanel.Resources["HMI_X03"]).TryWrite(new object[0]);
          bCurrentValue = false;  // "Premi up/down per attivare privacy"
        }
        else
        {
          ((DisplayMessage)mainPanel.Resources["HMI_X02"]).TryWrite(new object[0]);
          bCurrentValue = true;  
        }
      }
    }
    //****************************************************************************//
    private void T3event(object sender, EventArgs e)
    {
      // The timer stops itself on its first tick. With no prompt it hides the window, during
      // IncomingSMS it does nothing, and during StartNav it redraws the navigation-only screen;
      // other states are left unchanged.
      T3.Stop();
      if (dmDisplayState == DMdisplay.Unknown)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:T3event() T3 TIMEOUT ");
        _mainWindows.Hide();
      }
      else if (dmDisplayState == DMdisplay.IncomingSMS)
      {
        return;
      }
      else if (dmDisplayState == DMdisplay.StartNav)
      {
        _mainWindows.RequestActivation();
        string[] split2 = splitString(eDrive.option2);
        ((DisplayMessage)mainPanel.Resources["OBN_HMI_101_HIGH"]).TryWrite(new object[] { split2[0], split2[1] });
      }
    }
    //****************************************************************************//
    private void T11event(object sender, EventArgs e)
    {
      // Both timers are stopped before the prompt is closed, so T3 cannot fire on a finished
      // prompt.
      T11.Stop();
      if (T3.IsEnabled)
      {
        T3.Stop();
      }
      // Time is up for the navigation-only prompt: it ends as a question left unanswered does.
      RequestQ_Ended(sender, null);
    }
    //****************************************************************************//
    private void playSleep()
    {
      // Enqueues an announcement holding only the sleep audio tag, at Navigation priority.
      string sleep = "<audio src=\"sleep\">";
      Announcer an = new Announcer(sleep);
      SpeechService.Enqueue(an, SpeechPriority.Navigation);
    }
    //****************************************************************************//
    public void saySentence(string sentence)
    {
        // alreadySent is cleared for each new message. The dialog in use is ended and a fresh
        // one created here, so the dialog object in use changes with every sentence.
        alreadySent = false;
        dialog.End();
        dialog = new Microsoft.Automotive.Speech.SpeechDialog(SpeechPriority.Status);
        dialog.ClearQueue();
        // The spoken text is the DriveMeNotif resource followed directly by the sentence, with
        // nothing inserted between them.
        Announcer ann = new Announcer((string)speechPanel.Resources["DriveMeNotif"] + sentence);
        // When the announcement ends, ann_Ended starts the prompt if the state is still
        // IncomingSMS.
        ann.Ended += new SpeechInteractionEndedEventHandler(ann_Ended);
        dialog.Enqueue(ann);
        try
        {
            // Only UnauthorizedAccessException is caught and logged; any other failure from Start
            // reaches the caller.
            dialog.Start();
        }
        catch (UnauthorizedAccessException UAex)
        {
            Logger.WriteLine(LogZone.Error, "RXN:cHMI:saySentence() Start DriveMe: " + UAex.Message);
        }

    }
    //****************************************************************************//
    private void ann_Ended(object sender, SpeechInteractionEndedEventArgs e)
    {
        // Continues to keyRoutineAdd only while the state is still IncomingSMS. A key that has
        // already moved the prompt on is therefore not followed by a second start.
        if (this.dmDisplayState == DMdisplay.IncomingSMS)
            keyRoutineAdd();
    }
    //****************************************************************************//
    public void playDriveMeNotif()
    {
      // Plays the DriveMeNotif resource alone on the current dialog. No Ended handler is attached,
      // so the prompt does not advance when it finishes, and UnauthorizedAccessException from
      // Start is dropped.
      dialog.ClearQueue();
      Announcer ann = new Announcer((string)speechPanel.Resources["DriveMeNotif"]);
      dialog.Enqueue(ann);
      try
      {
        dialog.Start();

      }
      catch (UnauthorizedAccessException)
      {
        return;
      }
    }
    //****************************************************************************//
    private void RequestQ_Recognition(object sender, EventArgs e)
    {
      // The sender is the grammar that recognized the answer, and its rule id picks the outcome.
      // The window is hidden first whatever the id, and the dialog is ended after the switch.
      Grammar g = (Grammar)sender;
      int ruleId = g.RecognitionResult.RuleId;
      _mainWindows.Hide();
      switch (ruleId)
      {
        // Rule 1 accepts navigation: driveMeUse 1 is reported, and alreadySent is set so the end
        // callback does not report again.
        case 1:
          dmDisplayState = DMdisplay.Unknown;
          eDrive.driveMeUse = 1;
          playSleep();
          alreadySent = true;
          eventDriveMe2(this, eDrive);
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:RequestQ_Recognition() Send data to radioNav ");
          break;
        // Rule 2 places the call to option1. On failure the prompt is reported with driveMeUse 0;
        // on success nothing is reported.
        case 2:
          dmDisplayState = DMdisplay.Call;
          if (Call(eDrive.option1) == 0)
          {
            _mainWindows.Hide();
          }
          else
          {
            eDrive.driveMeUse = 0;
            eventDriveMe2(this, eDrive);
          }
          break;
        // Rule 100, from the navigation-only question, accepts navigation in the same way as rule
        // 1.
        case 100:   // no call option
          _mainWindows.Hide();
          dmDisplayState = DMdisplay.Unknown;
          eDrive.driveMeUse = 1;
          playSleep();
          alreadySent = true;
          eventDriveMe2(this, eDrive);
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:RequestQ2_Recognition() Send data to radioNav ");
          break;
        // Rule 101 only hides the window and plays the sleep audio, reporting nothing here; any
        // other id reports nothing either.
        case 101:
          _mainWindows.Hide();
          playSleep();
          break;
      }
      dialog.End();
    }
    //****************************************************************************//
    public void StopDMflow()
    {
    }
    //****************************************************************************//
    private void RequestQ_NoRecognition(object sender, EventArgs e)
    {
    }
    //****************************************************************************//
    private void RequestQ_Ended(object sender, SpeechInteractionEndedEventArgs e)
    {
      // Runs when a question ends, and from T11event. While a prompt is still open and no result
      // was sent, the prompt is closed with driveMeUse 0. If a result was already sent, the flag
      // is cleared and nothing is reported. In other states it does nothing.
      if (this.dmDisplayState == DMdisplay.StartNav || this.dmDisplayState == DMdisplay.CallOrNav || this.dmDisplayState == DMdisplay.NavOrCall)
      {
        if (!this.alreadySent)
        {
          dialog.End();
          this.dmDisplayState = DMdisplay.Unknown;
          this.eDrive.driveMeUse = 0;
          this.eventDriveMe2(this, eDrive);
          if (this._mainWindows.CheckAccess()) // Make sure you're on the Window's thread.
          {
            this._mainWindows.Hide();
          }
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:RequestQ_Ended() Send data to radioNav ");
        }
        else
        {
          this.alreadySent = false;
        }
      }
    }

    //****************************************************************************//
    private int Call(string number)
    {
      // Returns 0 once MakeCall has been issued over Bluetooth, and -1 when the phone is not
      // connected or any step throws. Callers use the -1 to report the prompt instead.
      string format;
      NetworkStatus ns;

      try
      {
        // Send this message so the HMI can update (we don't get a dialing message)
        format = string.Format("{0}\n{1}", "", number);
        
        ns = serviceDialer.GetPhoneNetworkStatus(Device.Bluetooth);
        Logger.WriteLine(LogZone.Error, "RXN:DriveMe:Call()  Status = " + ns.Status + ";   Roaming = " + ns.RoamingStatus + ";   Signal Strength = " + ns.SignalStrength + ";   Carrier: " + ns.CarrierName);
        // The network status is read and logged before dialing, and only Status.Connected lets the
        // call go ahead.
        if (ns.Status == Status.Connected)
        {
          // The display text passed with the call has an empty first line followed by the number
          // on the second.
          serviceDialer.MakeCall(Device.Bluetooth, number, format);
        }
        else
        {
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:Call() Paired Phone no more connected");
          return -1;
        }
      }
      catch (Exception e1)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:Call() EXCEPTION calling MakeCall(): " + e1.Message);
        return -1;
      }
      return 0;
    }
    //****************************************************************************//
    public void InitSpeechInterface(Window mainWindows)
    {
    }
    /// <summary>
    /// Brings the window forward and writes the display message stored under res with no arguments.
    /// An unknown key or an unloaded mainPanel ends in the catch and is logged.
    /// </summary>
    public void WriteDisplay(string res)
    {
      if (_displayMessage != null)
      {
        try
        {
          bool r = this._mainWindows.RequestActivation();
          ((DisplayMessage)mainPanel.Resources[res]).TryWrite();
          Logger.WriteLine(LogZone.Error, "bRA: " + r);
        }
        catch (Exception e)
        {
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:WriteDisplay() EXCEPTION: " + e.Message);
        }
      }
   }
    private string[] splitString(string option)
    {
        // Breaks option into two display lines of about 14 characters at word boundaries. For
        // alpha beta gamma delta (22 characters), alpha and beta give a first line of 11
        // characters; adding gamma would reach 16, so the second line is gamma delta plus a space.
        // Text of 14 characters or fewer goes whole into the first line and the second stays
        // empty. option must not be null.
        string[] s = new string[2] { "", "" };
        if (option.Length > 14)
        {
            string[] splitList = option.Split(' ');
            // Each appended word adds a trailing space, so s[0] can end at up to 15 characters;
            // the loop goes on until a word that does not fit moves the rest to the second line.
            for (int i = 0; i < splitList.Length; i++)
            {
                if (s[0].Length + splitList[i].Length <= 14)
                {
                    s[0] += splitList[i] + " ";
                }
                else
                {
                    for (int j = i; j < splitList.Length; j++)
                        s[1] += splitList[j] + " ";
                    // Adding a large number to i ends the outer loop once the remaining words have
                    // been copied.
                    i += 10000000;
                }
            }
            // A single word longer than 14 characters lands whole in s[1]. Its head is moved to
            // fill what is left of the first line. If s[0] already holds 14 or more characters,
            // tagli is zero or below and nothing moves. Shorter words stay whole.
            if (s[1].IndexOf(' ') > 14)
            {
                // Example: ab followed by the 18-letter word cdefghijklmnopqrst. The first line is
                // ab plus a space (3 characters) and the word's space sits at index 18. tagli is
                // 11, so the first line becomes ab cdefghijklm (14) and the second nopqrst plus a
                // space.
                int tagli = 14 - s[0].Length;
                if (tagli > 0)
                {
                    s[0] += s[1].Substring(0, tagli);
                    s[1] = s[1].Substring(tagli);
                }
            }
        }
        else
        {
            s[0] = option;
        }
        return s;
    }
    //****************************************************************************//
    // This is the UIContext call back for TTS
    public object UIContextCallBackFnc(object iCodesArray)
    {
      // Builds a TTS sentence from up to eight message codes, raises eventNavigation and speaks
      // the sentence at Status priority. It always returns null.
      Logger.WriteLine(LogZone.Error, "RXN:cHMI:UIContextCallBackFnc() called! ");
      string res = "";
      // Only the first eight entries are read and zeros are skipped. A failure on one entry, such
      // as a shorter array or a missing resource, is logged and the loop moves on to the next.
      for (int i = 0; i < 8; i++)
      {
        try
        {
          if (((int[])iCodesArray)[i]!=0)
          {
            // Each code becomes a three-digit resource key: 7 gives NAV_MSG_007 and 42 gives
            // NAV_MSG_042. The texts are joined with a space after each.
            string sRes = string.Format("NAV_MSG_{0,3:D3}", ((int[])iCodesArray)[i]);
            res += (string)speechPanel.FindResource(sRes);
            res += " ";
          }
        }
        catch (Exception)
        {
            Logger.WriteLine(LogZone.Error, "RXN:cHMI:UIContextCallBackFnc() Exception building the TTS message! ");
        }
      }
      // Kick the Radio Event
      try
      {
        // The event is raised before the announcement is queued. If it throws, the announcement is
        // skipped and only the log entry remains.
        eventNavigation(this, EventArgs.Empty);
        Announcer a = new Announcer(res);
        SpeechService.Enqueue(a, SpeechPriority.Status);
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:UIContextCallBackFnc() TTSing: " + res);
      }
      catch (Exception)
      {
        Logger.WriteLine(LogZone.Error, "RXN:cHMI:UIContextCallBackFnc() Exception TTSing NAV message !");
      }

      return null;
    }
    //****************************************************************************//
    private void SetKeyEventHndl(Microsoft.Automotive.Windows.Input.KeyEventHandler dEvHndl)
    {
      // Remove previous callback (if any)
      if (hCurrentKeyEventHnd != null)
      {
        // The previous delegate is removed first so only one key handler is attached at a time. A
        // failure to remove is logged and the new handler is attached anyway.
        try
        {
          this._mainWindows.Content.KeyDown -= hCurrentKeyEventHnd;
        }
        catch (Exception e)
        {
          Logger.WriteLine(LogZone.Error, "RXN:cHMI:SetKeyEventHndl() ------ EXCEPTION removing event handler!!!!!!! ------" + e.ToString());
        }
      }

      hCurrentKeyEventHnd = new Microsoft.Automotive.Windows.Input.KeyEventHandler(dEvHndl);
      this._mainWindows.Content.KeyDown += hCurrentKeyEventHnd;
    }
    //***************DRIVE ME************************//
    public void SetKeyEventDM()
    {
      // Only asks for the window to be activated; the key handler is not changed.
      this._mainWindows.RequestActivation();
    }
    //****************************************************************************//
    public int GetLCIDLanguage()
    {
      // Uses CurrentCulture, which can differ from the CurrentUICulture used to choose the display
      // panel.
      int LCID = CultureInfo.CurrentCulture.LCID;
      Logger.WriteLine(LogZone.Error, "RXN:cHMI:GetLCIDLanguage : " + LCID);
      return LCID;
    }
    private void KeyEventHandler(object sender, Microsoft.Automotive.Windows.Input.KeyEventArgs e)
    {
        // Single KeyDown entry point: with no prompt active, keys go to the privacy handler;
        // otherwise they go to the prompt handler.
        if (dmDisplayState == DMdisplay.Unknown)
        {
            KeyEventHandlerPrivacy(this, e);
        }
        else
        {
            KeyEventHandlerDriveMe(this, e);
        }
    }

    //***************PRIVACY HANDLERS********************//
    //****************************************************************************//
    private void KeyEventHandlerPrivacy(object sender, Microsoft.Automotive.Windows.Input.KeyEventArgs e)
    {
      if ((e.Data & 0x40000000) != 0) // check for key repeats
      {
        return;
      }
      // Keys change privacy only after the item was picked by hand in privacyItem_Click.
      if (!bManualSelection)
        return;

      Logger.WriteLine(LogZone.Error, "RXN:cHMI:KeyEventHandler() Key=" + e.Key);

      switch (e.Key)
      {
        case Microsoft.Automotive.Windows.Input.Key.Down:
        case Microsoft.Automotive.Windows.Input.Key.Take:     //Relase
          // Change the valueA
          _mainWindows.RequestActivation();
          // Down and Take flip the pending choice and show the matching screen without changing
          // the setting yet.
          if (bCurrentValue) // "Premi up/down per disattivare privacy"
          {
            ((DisplayMessage)mainPanel.Resources["HMI_X03"]).TryWrite();
            bCurrentValue = false;
          }
          else
          {
            ((DisplayMessage)mainPanel.Resources["HMI_X02"]).TryWrite();
            bCurrentValue = true;
          }
          break;
        // Tab and MediaNextTrack apply the pending choice. oCTM2 is notified only when the setting
        // actually changes, while the registry value is written, the menu item refreshed and the
        // settings saved in both cases.
        case Microsoft.Automotive.Windows.Input.Key.Tab:
        case Microsoft.Automotive.Windows.Input.Key.MediaNextTrack:
          // Do something according to current value !!!
          if (bCurrentValue) // "Premi Tab per disattivare privacy"
          {
            ((DisplayMessage)mainPanel.Resources["HMI_X04"]).TryWrite();
            // Enable privacy
            if (!oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
            {
              oUserSetting.oSettingsValue.bPrivacyIsEnalbed = true;
              oCTM2.sendPrivacySts(oUserSetting.oSettingsValue.bPrivacyIsEnalbed);
            }
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
            if (regKey != null)
            {
              regKey.SetValue("PrivacyEnabled", 1);
              regKey.Close();
            }
          }
          else
          {
            ((DisplayMessage)mainPanel.Resources["HMI_X05"]).TryWrite();
            if (oUserSetting.oSettingsValue.bPrivacyIsEnalbed)
            {
              oUserSetting.oSettingsValue.bPrivacyIsEnalbed = false;
              oCTM2.sendPrivacySts(oUserSetting.oSettingsValue.bPrivacyIsEnalbed);
            }
            RegistryKey regKey = Registry.LocalMachine.CreateSubKey(@"Software\RALRETOR\SMS_Reader");
            if (regKey != null)
            {
              regKey.SetValue("PrivacyEnabled", 0);
              regKey.Close();
            }
          }
          AddPrivacyMenu(oUserSetting);
          oUserSetting.saveUserSettings();
          break;
        // KeyPadEnter hides the window without applying the pending choice.
        case Microsoft.Automotive.Windows.Input.Key.KeyPadEnter:
          // Exit
          _mainWindows.Hide();
          break;
      }
    }
    //***************PRIVACY HANDLERS********************//
    //****************************************************************************//
    private void keh_ExitOnSelection(object sender, Microsoft.Automotive.Windows.Input.KeyEventArgs e)
    {
      // Hides the window on a first press of Tab, KeyPadEnter or MediaNextTrack, ignoring repeats
      // and all other keys.
      if ((e.Data & 0x40000000) != 0) // check for key repeats
      {
        return;
      }

      switch (e.Key)
      {
        case Microsoft.Automotive.Windows.Input.Key.Tab:
        case Microsoft.Automotive.Windows.Input.Key.KeyPadEnter:
        case Microsoft.Automotive.Windows.Input.Key.MediaNextTrack: //Exit!
          _mainWindows.Hide();
          break;
      }
    }
    //****************************//
  }
}
