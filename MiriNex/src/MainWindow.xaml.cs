using ObraVio;
using PortSIP;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MiriNex
{
  //======================================================================
  //============================ MAIN WINDOW =============================
  //======================================================================
  public partial class MainWindow : Window , PortSIP.SIPCallbackEvents
  {
    // constant variables
    private const int MAX_LINES = 9;
    private const int LINE_BASE = 1; 

    //-------- SDK library object --------//
    private PortSIP.PortSIPLib _sdkLib;

    //-------- parameters flag --------//
    private bool _parametersOK;
    private bool _SIPInited;

    //-------- flag varie --------//
    private bool _is_closing;
    public bool _is_mute;
    public bool _is_mute_on {get { return _is_mute;}}  
    private bool _is_holded; 
    private IniFile  _ini_conf;
    private IniFile  _ini_stat; 


    public bool _abort { get; set; }
 
    private System.Timers.Timer _timer_close;
    private TimeSpan TTotalCall;
    private DateTime TStartCall;



    //-------- Call Status variables for 9 lines --------//
    private int _CurrentlyLine = LINE_BASE;
    private bool first_caller = true;
    private PortSIP.Session[] _CallSessions = new PortSIP.Session[MAX_LINES];

    //---------private --------//
    private string _speaker_selected = "";
    private string _mic_selected = "";

    private int _nProcessID;



    public int get_num_audioDevice()
    {
      int n = 0;
      ManagementScope mScope = new ManagementScope(@"\\" + "." + @"\root\CIMV2");
      ObjectQuery mQuery = new ObjectQuery("SELECT * FROM Win32_SoundDevice");
      using (ManagementObjectSearcher mSearcher = new ManagementObjectSearcher(mScope, mQuery))
      using (ManagementObjectCollection mObjects = mSearcher.Get())
      foreach (ManagementObject mo in mObjects)
      {
        n++;
      }
      return n;
    }
    public void scrivi_statistiche(string chiave, string valore)
    {
      if (null != _ini_stat)
        _ini_stat.IniWriteValue(CommandLine.Parameters.GID,
                                chiave,
                                valore);
    }


    //-------- Constructor --------//
    public MainWindow()
    {
      //-------- Check the program parameters --------//
      GlobalVariables._Program_Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
      _parametersOK = CommandLine.CheckParameters();


      this.ShowInTaskbar = false;
      this.Visibility = Visibility.Hidden;


      if (_parametersOK)
      {
        GlobalVariables.Fmain = this;
        _nProcessID = Process.GetCurrentProcess().Id;

        this._abort = false;

        InitializeComponent();

        //---------------------//
        for (int index = 0; index < MAX_LINES; ++index)
        {
          _CallSessions[index] = new PortSIP.Session();
          _CallSessions[index].reset();
        }

        this.l_stato.Content = "";
        if (CommandLine.Parameters.Show)
        {
          this.ShowInTaskbar = true;
          this.Visibility = Visibility.Visible;
          return;
        }


        RunConnectProcedure();
      }
      else
      {
        this.Close();
      }

    }


    //=================================================================
    public void closeApplication()
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action(closeApplication));
        return;
      }

      this.Close();
    }



    //=================================================================
    public void Update_l_stato_tag(string tag)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action<string>(Update_l_stato_tag), tag);
        return;
      }

      this.l_stato.Tag = tag;
    }

    public void UpdateHoldBlink(string holding)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action<string>(UpdateHoldBlink), holding);
        return;
      }

      this.b_hold.Tag = holding;
    }
    public void UpdateLabelStatus(string msg)
    {
      if (!Dispatcher.CheckAccess())
      {
        Dispatcher.Invoke(new Action<string>(UpdateLabelStatus), msg);
        return;
      }

      this.l_stato.Content = msg;
    }

    public void check_close_app(Object source, ElapsedEventArgs e)
    {
      _timer_close.Enabled = false;
      if (true == _is_closing)
      {
        closeApplication();
        return;
      }
      _timer_close.Enabled = true;
    }


    //=================================================================
    //=================================================================
    //=================================================================
    //=================================================================
    //---------- Load audio codecs, speaker and device. --------//
    private void loadConfiguration()
    {
      UtilityVarie.log("Load Configuration settings", "log");
      if ("" != CommandLine.Parameters.Configfilename)
      {
        _ini_conf = new IniFile(CommandLine.Parameters.Configfilename);
        _speaker_selected = _ini_conf.IniReadValue("IrVoIP", "SpeakerSelected");
        _mic_selected = _ini_conf.IniReadValue("IrVoIP", "MicrophonesSelected");
      }
    }
    private void loadDevices()
    {
      if (false == _SIPInited) return;
      int i, nRet, n;

      UtilityVarie.log("Load devices", "log");
      n = _sdkLib.getNumOfPlayoutDevices();
      int selected_device = 0;
      for (i = 0; i < n; i++)
      {
        StringBuilder deviceName = new StringBuilder();
        deviceName.Length = 256;

        nRet = _sdkLib.getPlayoutDeviceName(i, deviceName, 256);
        if (nRet == 0)
        {
          ComboBoxSpeakers.Items.Add(deviceName.ToString());
          if (_speaker_selected == deviceName.ToString())
            selected_device = i;
        }
      }
      ComboBoxSpeakers.SelectedIndex = selected_device;


      selected_device = 0;
      n = _sdkLib.getNumOfRecordingDevices();
      for (i = 0; i < n; i++)
      {
        StringBuilder deviceName = new StringBuilder();
        deviceName.Length = 256;

        nRet = _sdkLib.getRecordingDeviceName(i, deviceName, 256);
        if (nRet == 0)
        {
          ComboBoxMicrophones.Items.Add(deviceName.ToString());
          if (_mic_selected == deviceName.ToString())
            selected_device = i;
        }
      }
      ComboBoxMicrophones.SelectedIndex = selected_device;


      int nSpeakerVolume = _sdkLib.getSpeakerVolume();
      sliderSpeaker.Value = nSpeakerVolume;


      int nMicVolume = _sdkLib.getMicVolume();
      sliderMicrophone.Value = nMicVolume;
    }

    private void InitDefaultAudioCodecs()
    {
      if (false == _SIPInited) return;

      _sdkLib.clearAudioCodec();

      _sdkLib.addAudioCodec(PortSIP.AUDIOCODEC_TYPE.AUDIOCODEC_PCMU);
      _sdkLib.addAudioCodec(PortSIP.AUDIOCODEC_TYPE.AUDIOCODEC_PCMA);
      _sdkLib.addAudioCodec(PortSIP.AUDIOCODEC_TYPE.AUDIOCODEC_G729);
      _sdkLib.addAudioCodec(PortSIP.AUDIOCODEC_TYPE.AUDIOCODEC_DTMF);
    }


    // GET scheda di rete LAN, prendi il primo

    private String getLocalIP() 
    {
      IniFile conf = new IniFile(GlobalVariables._IxlebexRemote_file_path + "IxlebexRemote.ini");
      String l_IP = conf.IniReadValue("VoIP", "IP");
      if ("" == l_IP)
      {
        const int bufSize = 64;
        StringBuilder localIp = new StringBuilder();
        localIp.Length = bufSize;
        int nicNums = _sdkLib.getNICNums();
        for (int i = 0; i < nicNums; i++)
        {
          _sdkLib.getLocalIpAddress(i, localIp, bufSize);
          if (System.Net.IPAddress.Parse(localIp.ToString()).AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
              || System.Net.IPAddress.IsLoopback(System.Net.IPAddress.Parse(localIp.ToString()))) continue;
          break;
        }
        l_IP = localIp.ToString();
      }
      return l_IP;
    }
    public bool initializeVoIP(int port)
    {
      bool ret = false;
      //------ Initialize the SIP User Agent --------//
      try
      {
        this._sdkLib = new PortSIP.PortSIPLib(0, 0, this);
        this._sdkLib.createCallbackHandlers();

        string path = GlobalVariables._program_data_path;

        string userAgent = "PortSIP VoIP SDK 11.2";
        string sipAgent = string.Empty;

        int virtualAudioDevice = 0;
        int virtualVideoDevice = 0;
        if(0 == get_num_audioDevice())
        {
          virtualAudioDevice = 1;
          UtilityVarie.log("No Audio Device (Virtual)", "log");
        }


        int res = this._sdkLib.initialize(PortSIP.TRANSPORT_TYPE.TRANSPORT_UDP,
                                 PortSIP.PORTSIP_LOG_LEVEL.PORTSIP_LOG_NONE,
                                 path,
                                 MAX_LINES,
                                 userAgent,
                                 virtualAudioDevice,
                                 virtualVideoDevice);
        if (res != 0)
        {
          this._sdkLib.releaseCallbackHandlers();
          UtilityVarie.log("Failed to initialize the SDK.", "log");
          UpdateLabelStatus("Inizializzazione componente fallita!!");
          return false;
        }
        else
        {
          UtilityVarie.log("Iinitialized OK", "log");
          this.UpdateLabelStatus("Inizializzato!");
          this._SIPInited = true;

          this.loadConfiguration();
          this.loadDevices();

          //-------- prendo l'indirizzo IP del primo scheda di rete locale disponibile --------//
          String local_IP = getLocalIP();

          //-------- Configure the SDK user information --------//
          string displayName = CommandLine.Parameters.UserName;
          string userName = string.Empty;
          string password = string.Empty;
          string authenticationName = string.Empty;
          string localSIPAddress = string.Empty;
          string proxyServer = CommandLine.Parameters.UserName;
          string outboundServer = string.Empty;
          int proxyServerPort = port;
          int outboundServerPort = 0;
          int STUNport = 0;

          res = _sdkLib.setUser(displayName, proxyServer, outboundServer, userName,
                                                     local_IP, proxyServerPort,
                                                     password, authenticationName, outboundServerPort, sipAgent, 0,
                                                     localSIPAddress, STUNport);
          if (res != 0)
          {
            this._sdkLib.unInitialize();
            this._sdkLib.releaseCallbackHandlers();
            _SIPInited = false;
            UtilityVarie.log("setUser failure : COD " + res, "Information");
            return false;
          }
          else
          {
            ret = true;
            UtilityVarie.log("Succeeded set user information.", "log");

            //---------------------//
            res = _sdkLib.setLicenseKey(GlobalVariables.licenseKey);
            if (res == PortSIP.PortSIP_Errors.ECoreTrialVersionLicenseKey)
            {
              this.Title += " <Trial Version>";
            }
            else if (res == PortSIP.PortSIP_Errors.ECoreWrongLicenseKey)
            {
              this.Title += " <Wrong Version>";
            }


          }

          this.InitDefaultAudioCodecs();


        }
      }
      catch (Exception e)
      {
        UtilityVarie.log("Errore inizializzazione: " + e.Message, "Information");
        this.UpdateLabelStatus("Errore inizializzazione DLL");
      }

      return ret;
    }
    private void AnswerCalling()
    {
      if (false == _SIPInited) return;
      bool b_conta = false;//true quando c'è stata la risposta!!
      //---------------------//

      int _contatore_OUT_via = 0;
      while (b_conta == false && _contatore_OUT_via < 5)
      {
        if (false == _CallSessions[_CurrentlyLine].getRecvCallState())
        {
          UpdateLabelStatus("In attesa di una chiamata..");
          UtilityVarie.log("No incoming call on current line, please switch a line.", "log");
          Thread.Sleep(500);
          _contatore_OUT_via++;
          continue;
        }

        _CallSessions[_CurrentlyLine].setRecvCallState(false);
        _CallSessions[_CurrentlyLine].setSessionState(true);

        bool bVideo = false;
        if (0 == _sdkLib.answerCall(_CallSessions[_CurrentlyLine].getSessionId(), bVideo))
        {
          UtilityVarie.log("Line " + _CurrentlyLine.ToString() + ": Call established", "log");
          UpdateLabelStatus("In Linea");
          b_conta = true;
        }
        else
        {
          _CallSessions[_CurrentlyLine].reset();
          UtilityVarie.log("Line " + _CurrentlyLine.ToString() + ": Failed to answer call.", "log");
          UpdateLabelStatus("Impossibile rispondere alla chiamata.");
        }
      }

      if (false == b_conta)
      {
        _is_closing = true;
      }


    }
    private void sendCalling()
    {
      UtilityVarie.log("Sending call..", "log");


      _sdkLib.setAudioDeviceId(ComboBoxMicrophones.SelectedIndex, ComboBoxSpeakers.SelectedIndex);



      string calleeURL = "sip:" + CommandLine.Parameters.Remote_UserName + "@" 
                               + CommandLine.Parameters.Rempote_IP + ":" 
                               + CommandLine.Parameters.Remote_PORT;


      //---------------------//
      int sessionId = _sdkLib.call(calleeURL, true, false);
      if (sessionId <= 0)
      {
        UtilityVarie.log("Failed to call", "log");
        UpdateLabelStatus("Chiamata Fallita!");
        _is_closing = true;
        return;
      }
      _CallSessions[_CurrentlyLine].setSessionId(sessionId);
      _CallSessions[_CurrentlyLine].setSessionState(true);
      UtilityVarie.log("Line " + _CurrentlyLine.ToString() + ": Calling...", "log");
      UpdateLabelStatus("Chiamata in corso..");
    }




    //Start all the procedures
    private void RunConnectProcedure()
    {
      _timer_close = new System.Timers.Timer();
      _timer_close.Elapsed += new ElapsedEventHandler(check_close_app);
      _timer_close.Interval = 500;
      _timer_close.Enabled = true;


      if (true == _parametersOK)
      {
        GlobalVariables._program_data_path = UtilityVarie.getProgramDataPath() + "\\IxlebexRemote\\clishare\\";
        GlobalVariables._default_log_path = GlobalVariables._program_data_path + "log\\";

        if ("" == CommandLine.Parameters.Logfolder)
        {
          // cartelle di default
          if (!Directory.Exists(GlobalVariables._program_data_path)) Directory.CreateDirectory(GlobalVariables._program_data_path);
          if (!Directory.Exists(GlobalVariables._default_log_path)) Directory.CreateDirectory(GlobalVariables._default_log_path);
        }
        else if ("" != CommandLine.Parameters.Statfilename)
        {
          _ini_stat = new IniFile(CommandLine.Parameters.Logfolder + CommandLine.Parameters.Statfilename);
        }



        //------ Initialize the SIP User Agent --------//   
        if (true == initializeVoIP(CommandLine.Parameters.Port))
        {
          //---------------------//
          switch (CommandLine.Parameters.Command)
          {
            case "SEND": // chiama
              sendCalling();
              break;

            case "RECEIVE": // rispondi
              int res = _sdkLib.createConference(IntPtr.Zero, 0, 0, false);
              if (0 == res)
              {
                UtilityVarie.log("Waiting for a call..", "log");
                UpdateLabelStatus("In attesa di una chiamata..");
              }
              else
              {
                UtilityVarie.log("Conference error: " + res, "log");
                UpdateLabelStatus("Impossibile creare la conferenza..");
                _is_closing = true;
              }
              break;
            default:
              break;
          }
        }
        else
        {
          _is_closing = true;
        }
      }
    }




    #region window event handlers
    //=================================================================

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // move the window to the top right   
      System.Windows.Rect rect = SystemParameters.WorkArea;
      this.Left = rect.Right - this.Width;
      this.Top = 0;
      if (CommandLine.Parameters.Windows_Status == "minimized")
        this.WindowState = WindowState.Minimized;



      this.Title = "Ixlebex VoIP [" + GlobalVariables._Program_Version + "] ";

      this.l_mute_on.Tag = "0";

      this._SIPInited = false;
      this._CurrentlyLine = LINE_BASE;

      RunConnectProcedure();
    }

    

    private void PART_TITLEBAR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      DragMove();
    }

    private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
    {
      this.WindowState = WindowState.Minimized;
    }

    private void sliderSpeaker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (false == _SIPInited) return;
      _sdkLib.setSpeakerVolume((int)e.NewValue);
    }

    private void sliderMicrophone_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (false == _SIPInited) return;
      _sdkLib.setMicVolume((int)e.NewValue);
    }
    private string GetString(Byte[] bytes)
    {
      return Encoding.Default.GetString(bytes);
    }

    private void ComboBoxSpeakers_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (true == _SIPInited)
      {
        _sdkLib.setAudioDeviceId(ComboBoxMicrophones.SelectedIndex, ComboBoxSpeakers.SelectedIndex);

        if (null != _ini_conf)
          _ini_conf.IniWriteValue("IrVoIP", "SpeakerSelected", ComboBoxSpeakers.SelectedValue.ToString());
      }
    }

    private void ComboBoxMicrophones_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (true == _SIPInited)
      {
        _sdkLib.setAudioDeviceId(ComboBoxMicrophones.SelectedIndex, ComboBoxSpeakers.SelectedIndex);

        if (null != _ini_conf)
          _ini_conf.IniWriteValue("IrVoIP", "MicrophonesSelected", ComboBoxMicrophones.SelectedValue.ToString());
      }
    }


    //--- Hang up call ---//
    private void b_close_Click(object sender, RoutedEventArgs e)
    {
      if (false == _SIPInited) return;

      if (("SEND" == CommandLine.Parameters.Command) && (true == _CallSessions[_CurrentlyLine].getSessionState()))
      {
        _sdkLib.hangUp(_CallSessions[_CurrentlyLine].getSessionId());
        _CallSessions[_CurrentlyLine].reset();
        UpdateLabelStatus("Chiamata chiusa");
      }

      if ("RECEIVE" == CommandLine.Parameters.Command)
      {
        //--------- Hold all lines  --------//
        for (int index = LINE_BASE; index < MAX_LINES; ++index)
        {
          if ((true == _CallSessions[index].getSessionState()) &&
              (false == _CallSessions[index].getHoldState()))
          {
            int sessionId = _CallSessions[index].getSessionId();
            _sdkLib.hold(sessionId);
            _CallSessions[index].setHoldState(true);
          }
        }
        _sdkLib.destroyConference();

        //--------- Hang up all lines  --------//
        for (int index = LINE_BASE; index < MAX_LINES; ++index)
        {
          if (true == _CallSessions[index].getSessionState())
          {
            _sdkLib.hangUp(_CallSessions[index].getSessionId());
            _CallSessions[index].reset();
          }
        }
      }
      this.Close();
    }


    private void Window_Closing(object sender, CancelEventArgs e)
    {
      TTotalCall = (DateTime.MinValue == TStartCall) ? TimeSpan.Zero : System.DateTime.Now - TStartCall;
      scrivi_statistiche("Durata Chiamata", TTotalCall.TotalSeconds.ToString());
      if (false == _SIPInited) return;
      for (int index = LINE_BASE; index < MAX_LINES; ++index)
      {
        if (true == _CallSessions[index].getRecvCallState())
        {
          _sdkLib.rejectCall(_CallSessions[index].getSessionId(), 486);
        }
        else if (true == _CallSessions[index].getSessionState())
        {
          _sdkLib.hangUp(_CallSessions[index].getSessionId());
        }
        _CallSessions[index].reset();
      }

      if (true == _SIPInited)
      {
        _sdkLib.unInitialize();
        _sdkLib.releaseCallbackHandlers();
        _SIPInited = false;
      }

      _CurrentlyLine = LINE_BASE;


      ComboBoxSpeakers.Items.Clear();
      ComboBoxMicrophones.Items.Clear();
    }



    //--- Mute microphone - on/off --- //
    private void b_mute_Click(object sender, RoutedEventArgs e)
    {
      if (false == _SIPInited) return;
      _is_mute = !_is_mute;


      if (true == _is_mute)
      {
        this.b_mute.Tag = "1";
        this.b_mute.ToolTip = "Mute OFF";
        this.l_mute_on.Tag = "1";
      }
      else
      {
        this.b_mute.Tag = "0";
        this.l_mute_on.Tag = "0";
        this.b_mute.ToolTip = "Mute ON";
      }

      _sdkLib.muteMicrophone(_is_mute);
    }



    //---- Hold/Un-Hold call --- //
    private void b_hold_Click(object sender, RoutedEventArgs e)
    {
      if (false == _SIPInited) return;
      if (true == _is_holded) return;

      for (int index = LINE_BASE; index < MAX_LINES; ++index)
      {
        if (true == _CallSessions[index].getSessionState())
        {
          if (true == _CallSessions[index].getHoldState())
          {
            if (0 != _sdkLib.unHold(_CallSessions[index].getSessionId()))
            {
              UtilityVarie.log("Line " + index.ToString() + ": Un-Hold failure.", "log");
              return;
            }

            _CallSessions[index].setHoldState(false);
            UtilityVarie.log("Line " + index.ToString() + ": Un-Hold", "log");
            UpdateLabelStatus("In Linea");
            this.b_hold.Tag = "0";
            this.l_stato.Tag = "0";
          }
          else
          {
            if (0 != _sdkLib.hold(_CallSessions[index].getSessionId()))
            {
              UtilityVarie.log("Line " + index.ToString() + ": hold failure.", "log");
              return;
            }

            _CallSessions[index].setHoldState(true);
            UtilityVarie.log("Line " + index.ToString() + ": hold", "log");
            UpdateLabelStatus("In pausa!");
            b_hold.Tag = "1";
            this.l_stato.Tag = "1";
          }
        }
      }
    }
    #endregion  //window event handlers

    //=================================================================
    private void joinConference(int index)
    {
      if (false == _SIPInited) return;

      _sdkLib.joinToConference(_CallSessions[index].getSessionId());

      if (_CallSessions[index].getHoldState())
      {
        _sdkLib.unHold(_CallSessions[index].getSessionId());
        _CallSessions[index].setHoldState(false);
      }
    }
    private int findSession(int sessionId)
    {
      int index = -1;
      for (int i = LINE_BASE; i < MAX_LINES; i++)
      {
        if (_CallSessions[i].getSessionId() == sessionId)
        {
          index = i;
          break;
        }
      }
      return index;
    }








    //=================================================================
    //=================================================================
    //=================================================================
    //---------------------// PORT SIP EVENTS //---------------------//
    //------// Register event //------//
    public int onRegisterSuccess(int callbackIndex, int callbackObject, string statusText, int statusCode)
    {
      UtilityVarie.log("Registration succeeded", "log");
      return 0;
    }
    public int onRegisterFailure(int callbackIndex, int callbackObject, string statusText, int statusCode)
    {
      UtilityVarie.log("Registration failure", "log");
      return 0;
    }




    //---// onInviteIncoming event //---//
    public int onInviteIncoming(int callbackIndex, int callbackObject, int sessionId,
                                string callerDisplayName, string caller, string calleeDisplayName, string callee,
                                string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo)
    {
      int index = -1;
      for (int i = LINE_BASE; i < MAX_LINES; i++)
      {
        if ((false == _CallSessions[i].getSessionState()) &&
            (false == _CallSessions[i].getRecvCallState()))
        {
          index = i;
          _CallSessions[i].setRecvCallState(true);
          break;
        }
      }

      if (index == -1)
      {
        _sdkLib.rejectCall(sessionId, 486);
        return 0;
      }
      _CallSessions[index].setSessionId(sessionId);

      string note = string.Empty;
      bool hasVideo = false;

      _CallSessions[index].setRecvCallState(false);
      _CallSessions[index].setSessionState(true);
      int res = _sdkLib.answerCall(_CallSessions[index].getSessionId(), hasVideo);
      if (res == 0)
      {
        note = "Line " + index.ToString();
        note += ": Answered call by Auto answer ";

        UpdateLabelStatus("Riposta in corso alla chiamata");

        //-------- Join the answered call to the conference --------//
        if (_CallSessions[index].getSessionState())
        {
          joinConference(index);
        }

        if (true == first_caller)
        {
          this.TStartCall = System.DateTime.Now;
          first_caller = false;
        }
        scrivi_statistiche("Chiamante", callerDisplayName);
      }
      else
        {
        _CallSessions[index].reset();
        note = "Line " + index.ToString();
        note += ": Answered call failed by Auto answer : " + res;

        UpdateLabelStatus("Riposta non riuscita alla chiamata");
      }

      UtilityVarie.log(note, "log");
      return 0;
    }


    //------ onInviteTrying event ------//
    public int onInviteTrying(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Call is trying...", "log");
      return 0;
    }


    //-------- onInviteSessionProgress event  --------//
    public int onInviteSessionProgress(int callbackIndex, int callbackObject, int sessionId,
                                        string audioCodecNames, string videoCodecNames,
                                        bool existsEarlyMedia, bool existsAudio, bool existsVideo)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      _CallSessions[index].setSessionState(true);
      UtilityVarie.log("Line " + index.ToString() + ": Call session progress.", "log");

      _CallSessions[index].setEarlyMedia(existsEarlyMedia);

      return 0;
    }




    //------ onInviteRinging event          ------//
    //                 
    //  NOTE : The event called when received a 180 Ringing or 183 message.
    //	     The early media maybe included in 183 message, if so your need to call
    //	     createAudioChannel after this event.
    //
    //
    public int onInviteRinging(int callbackIndex, int callbackObject, int sessionId, string statusText, int statusCode)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      _CallSessions[index].hasEarlyMedia();
      UtilityVarie.log("Line " + index.ToString() + ": Ringing...", "log");
      return 0;
    }




    //------ onInviteAnswered event  ------//
    public int onInviteAnswered(int callbackIndex, int callbackObject, int sessionId,
                                string callerDisplayName, string caller, string calleeDisplayName, string callee,
                                string audioCodecNames, string videoCodecNames, bool existsAudio, bool existsVideo)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      _CallSessions[index].setSessionState(true);
      string note = "Line " + index.ToString() + ": Call established";

      UtilityVarie.log(note, "log");
      UpdateLabelStatus("In Linea");

      this.TStartCall = System.DateTime.Now;

      //-------- If the call is outgoing, and it established. --------//
      if (_CallSessions[index].isReferCall())
      {
        _CallSessions[index].setReferCall(false, 0);
      }

      return 0;
    }




    //------ onInviteFailure event ------//
    public int onInviteFailure(int callbackIndex, int callbackObject, int sessionId, string reason, int code)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      string note = "Line " + index.ToString() + ": call failure, " + reason + ", " + code.ToString();

      UpdateLabelStatus("Call failure");
      UtilityVarie.log(note, "log");

      //-------- If the call is an out going call, we should un-hold and switch to the call --------//
      if (_CallSessions[index].isReferCall())
      {
        //-------- process refer call --------// 
        int originCallIndex = -1;
        for (int i = LINE_BASE; i < MAX_LINES; ++i)
        {
          if (_CallSessions[i].getSessionId() == _CallSessions[index].getOriginCallSessionId())
          {
            originCallIndex = i;
            break;
          }
        }

        if (-1 != originCallIndex)
        {
          _sdkLib.unHold(_CallSessions[index].getOriginCallSessionId());
          _CallSessions[originCallIndex].setHoldState(false);

          _CurrentlyLine = originCallIndex;
          UtilityVarie.log("Current line is set to: " + _CurrentlyLine.ToString(), "log");
        }
      }

      _CallSessions[index].reset();

      //-------- Close when no line has a call left --------//
      _is_closing = true;
      for (int index2 = LINE_BASE; index2 < MAX_LINES; ++index2)
        if (_CallSessions[index2].getSessionState() || _CallSessions[index2].getRecvCallState()) _is_closing = false;
      return 0;
    }



    public int onInviteUpdated(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames,
                               string videoCodecNames, bool existsAudio, bool existsVideo)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Call is updated", "log");
      return 0;
    }



    public int onInviteConnected(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Call is connected", "log");
      UpdateLabelStatus("In Linea");

      return 0;
    }




    public int onInviteBeginingForward(int callbackIndex, int callbackObject, string forwardTo)
    {
      UtilityVarie.log("Call has been forwarded to: " + forwardTo, "log");
      return 0;
    }




    //------ onInviteClosed event ------//
    public int onInviteClosed(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;


      _CallSessions[index].reset();
      UtilityVarie.log("Line " + index.ToString() + ": Call closed", "log");

      //-------- Check any line has call --------//
      bool anyLineHasCall = false;
      for (int index2 = LINE_BASE; index2 < MAX_LINES; ++index2)
      {
        if ((_CallSessions[index2].getSessionState()) ||
            (_CallSessions[index2].getRecvCallState()))
        {
          anyLineHasCall = true;
          break;
        }
      }
      _is_closing = !anyLineHasCall;
      if (_is_closing)
        UpdateLabelStatus("Chimata Chiusa");

      return 0;
    }






    //------ onRemoteHold event ------//
    public int onRemoteHold(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Placed on hold by remote.", "log");
      return 0;
    }




    //------ onRemoteUnHold event ------//
    public int onRemoteUnHold(int callbackIndex, int callbackObject, int sessionId, string audioCodecNames,
                              string videoCodecNames, bool existsAudio, bool existsVideo)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Take off hold by remote.", "log");
      return 0;
    }





    /*
      - If receive REFER request on a line
      - Close the existing call on that line
      - Accept the REFER
      - Keep the new call on the same line
      */
    public int onReceivedRefer(int callbackIndex, int callbackObject, int sessionId,
                               int referId, string to, string from, string referSipMessage)
    {
      int index = findSession(sessionId);
      if (-1 == index)
      {
        _sdkLib.rejectRefer(referId);
        return 0;
      }

      string referMessage = "Received REFER on line ";
      referMessage += index.ToString();
      referMessage += ", refer to ";
      referMessage += to;

      UtilityVarie.log(referMessage, "log");

      int ret = _sdkLib.acceptRefer(referId, referSipMessage);
      if (ret <= 0)
      {
        referMessage = "Failed to accept REFER on line ";
        referMessage += index.ToString();
        UtilityVarie.log(referMessage, "log");
      }
      else
      {
        _sdkLib.hangUp(_CallSessions[index].getSessionId());
        _CallSessions[index].reset();

        _CallSessions[index].setSessionId(ret);
        _CallSessions[index].setSessionState(true);

        UtilityVarie.log(referMessage, "log");
      }
      return 0;
    }




    public int onReferAccepted(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ", the REFER was accepted", "log");
      return 0;
    }
    public int onReferRejected(int callbackIndex, int callbackObject, int sessionId,
                               string reason, int code)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ", the REFER was rejected", "log");
      return 0;
    }




    //------ Transfer events ------//
    public int onTransferTrying(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Transfer Trying", "log");
      return 0;
    }
    public int onTransferRinging(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Transfer Ringing", "log");
      return 0;
    }
    public int onACTVTransferSuccess(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      _sdkLib.hangUp(_CallSessions[index].getSessionId());
      _CallSessions[index].reset();
      UtilityVarie.log("Line " + index.ToString() + ": Transfer succeeded, call closed.", "log");
      return 0;
    }
    public int onACTVTransferFailure(int callbackIndex, int callbackObject, int sessionId,
                                     string reason, int code)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Line " + index.ToString() + ": Transfer failure", "log");
      return 0;
    }




    //==================== Signaling Messages ====================//
    public int onReceivedSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling)
    {
      //This event will be fired when the SDK received a SIP message
      //you can use signaling to access the SIP message.
      return 0;
    }
    public int onSendingSignaling(int callbackIndex, int callbackObject, int sessionId, StringBuilder signaling)
    {
      //This event will be fired when the SDK sent a SIP message
      //you can use signaling to access the SIP message.
      return 0;
    }
    public int onWaitingVoiceMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount,
                                     int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
    {
      UtilityVarie.log(messageAccount + " has voice message.", "log");
      return 0;
    }
    public int onWaitingFaxMessage(int callbackIndex, int callbackObject, string messageAccount, int urgentNewMessageCount,
                                   int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
    {
      UtilityVarie.log(messageAccount + " has FAX message.", "log");
      return 0;
    }




    //-------- DTMF event --------//
    public int onRecvDtmfTone(int callbackIndex, int callbackObject, int sessionId, int tone)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      string strDTMF = tone.ToString();
      switch (tone)
      {
        case 10:
          strDTMF = "*";
          break;
        case 11:
          strDTMF = "#";
          break;
        case 12:
          strDTMF = "A";
          break;
        case 13:
          strDTMF = "B";
          break;
        case 14:
          strDTMF = "C";
          break;
        case 15:
          strDTMF = "D";
          break;
        case 16:
          strDTMF = "FLASH";
          break;
      }
      UtilityVarie.log("Received DTMF Tone: " + strDTMF + " on line " + index.ToString(), "log");
      return 0;
    }
    //------ Instant Message/Presence event ------//
    public int onPresenceRecvSubscribe(int callbackIndex, int callbackObject, int subscribeId,
                                       string fromDisplayName, string from, string subject)
    {
      return 0;
    }



    public int onPresenceOnline(int callbackIndex, int callbackObject,
                                string fromDisplayName, string from,
                                string stateText)
    {
      return 0;
    }
    public int onPresenceOffline(int callbackIndex, int callbackObject,
                                 string fromDisplayName, string from)
    {
      return 0;
    }


    public int onRecvOptions(int callbackIndex, int callbackObject, StringBuilder optionsMessage)
    {
      return 0;
    }
    public int onRecvInfo(int callbackIndex, int callbackObject, StringBuilder infoMessage)
    {
      MessageBox.Show("Received a INFO message: " + infoMessage.ToString(), "Received a INFO message.");
      return 0;
    }


    public int onRecvMessage(int callbackIndex, int callbackObject,
                             int sessionId, string mimeType, string subMimeType,
                             byte[] messageData,
                             int messageDataLength)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      string note = "Received a MESSAGE message on line " + index.ToString();
      if ((mimeType == "text") && (subMimeType == "plain"))
      {
        GetString(messageData);
      }
      else if ((mimeType == "application") && (subMimeType == "vnd.3gpp.sms"))
      {

      }
      else if ((mimeType == "application") && (subMimeType == "vnd.3gpp2.sms"))
      {

      }

      MessageBox.Show(note, "Received a MESSAGE message");
      return 0;
    }
    public int onRecvOutOfDialogMessage(int callbackIndex, int callbackObject,
                                        string fromDisplayName, string from, string toDisplayName, string to,
                                        string mimeType, string subMimeType,
                                        byte[] messageData,
                                        int messageDataLength)
    {
      string note = "Received a message(out of dialog) from " + from;
      if ((mimeType == "text") && (subMimeType == "plain"))
      {
        GetString(messageData);
      }
      else if ((mimeType == "application") && (subMimeType == "vnd.3gpp.sms"))
      {

      }
      else if ((mimeType == "application") && (subMimeType == "vnd.3gpp2.sms"))
      {

      }

      MessageBox.Show(note, "Received a out of dialog MESSAGE message");
      return 0;
    }

    public int onSendMessageSuccess(int callbackIndex, int callbackObject, int sessionId, int messageId)
    {
      return 0;
    }
    public int onSendMessageFailure(int callbackIndex, int callbackObject, int sessionId,
                                    int messageId, string reason, int code)
    {
      return 0;
    }
    public int onSendOutOfDialogMessageSuccess(int callbackIndex, int callbackObject, int messageId,
                                               string fromDisplayName, string from, string toDisplayName, string to)
    {
      return 0;
    }
    public int onSendOutOfDialogMessageFailure(int callbackIndex, int callbackObject, int messageId,
                                               string fromDisplayName, string from, string toDisplayName, string to,
                                               string reason, int code)
    {
      return 0;
    }


    //-------- Play file event --------//
    public int onPlayAudioFileFinished(int callbackIndex, int callbackObject, int sessionId, string fileName)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Play audio file - " + fileName + " end on line: " + index.ToString(), "log");
      return 0;
    }
    public int onPlayVideoFileFinished(int callbackIndex, int callbackObject, int sessionId)
    {
      int index = findSession(sessionId);
      if (-1 == index) return 0;

      UtilityVarie.log("Play video file end on line: " + index.ToString(), "log");
      return 0;
    }





    public int onReceivedRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio,
                                   byte[] RTPPacket,
                                   int packetSize)
    {
      return 0;
    }
    public int onSendingRtpPacket(IntPtr callbackObject, int sessionId, bool isAudio,
                                  byte[] RTPPacket,
                                  int packetSize)
    {
      return 0;
    }


    public int onAudioRawCallback(IntPtr callbackObject, int sessionId, int callbackType,
                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] data,
                                  int dataLength, int samplingFreqHz)
    {


      switch ((AUDIOSTREAM_CALLBACK_MODE)callbackType)
      {
        case AUDIOSTREAM_CALLBACK_MODE.AUDIOSTREAM_LOCAL_MIX:
          break;
        case AUDIOSTREAM_CALLBACK_MODE.AUDIOSTREAM_REMOTE_MIX:
          break;
        case AUDIOSTREAM_CALLBACK_MODE.AUDIOSTREAM_LOCAL_PER_CHANNEL:
          break;
        default:
          break;
      }
      return 0;
    }
    public int onVideoRawCallback(IntPtr callbackObject, int sessionId, int callbackType, int width, int height,
                                  [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data,
                                  int dataLength)
    {
      switch ((VIDEOSTREAM_CALLBACK_MODE)callbackType)
      {
        case VIDEOSTREAM_CALLBACK_MODE.VIDEOSTREAM_LOCAL:
          break;
        case VIDEOSTREAM_CALLBACK_MODE.VIDEOSTREAM_REMOTE:
          break;
        default:
          break;
      }

      return 0;
    }


    public int onVideoDecoderCallback(IntPtr callbackObject, int sessionId, int width, int height, int framerate, int bitrate)
    {
      return 0;
    }
  }
}
