// Stand-in for the PortSIP VoIP SDK, written from MiriNex's MainWindow calls: it keeps the state
// those calls set and reads, places no real call, sends no SIP message and raises no events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace PortSIP
{
  public enum AUDIOCODEC_TYPE { AUDIOCODEC_PCMU, AUDIOCODEC_PCMA, AUDIOCODEC_G729, AUDIOCODEC_DTMF }
  public enum TRANSPORT_TYPE { TRANSPORT_UDP }
  public enum PORTSIP_LOG_LEVEL { PORTSIP_LOG_NONE }
  public enum AUDIOSTREAM_CALLBACK_MODE { AUDIOSTREAM_LOCAL_MIX, AUDIOSTREAM_REMOTE_MIX, AUDIOSTREAM_LOCAL_PER_CHANNEL }
  public enum VIDEOSTREAM_CALLBACK_MODE { VIDEOSTREAM_LOCAL, VIDEOSTREAM_REMOTE }

  public static class PortSIP_Errors
  {
    public const int ECoreTrialVersionLicenseKey = -1001;
    public const int ECoreWrongLicenseKey = -1002;
  }

  // The events the SDK raises; this stand-in raises none.
  public interface SIPCallbackEvents
  {
  }

  public class PortSIPLib
  {
    private const int ERROR = -1;
    private const string PLAYOUT_DEVICE = "Default playout device";
    private const string RECORDING_DEVICE = "Default recording device";

    private bool _initialized;
    private int _lastSessionId;
    private int _speakerVolume;
    private int _micVolume;
    private List<string> _nics;

    /// <summary>
    /// The callback arguments are ignored; nothing here ever calls back.
    /// </summary>
    public PortSIPLib(int callbackIndex, int callbackObject, SIPCallbackEvents callbackEvents)
    {
    }

    private int ok() { return _initialized ? 0 : ERROR; }

    public void createCallbackHandlers() { }
    public void releaseCallbackHandlers() { }

    public int initialize(TRANSPORT_TYPE transport, PORTSIP_LOG_LEVEL logLevel, string logPath, int maxLines,
                          string userAgent, int virtualAudioDevice, int virtualVideoDevice)
    {
      if (_initialized) return ERROR;
      _initialized = true;
      return 0;
    }
    public void unInitialize() { _initialized = false; }

    public int setUser(string displayName, string proxyServer, string outboundServer, string userName,
                       string localIP, int proxyServerPort, string password, string authenticationName,
                       int outboundServerPort, string sipAgent, int option, string localSIPAddress, int stunPort)
    {
      return ok();
    }

    // The licence check stays in force: no key is accepted.
    public int setLicenseKey(string key) { return PortSIP_Errors.ECoreWrongLicenseKey; }

    //-------- devices and volumes --------//
    public int getNumOfPlayoutDevices() { return 1; }
    /// <summary>
    /// Each device count is fixed at one, whatever the machine has, unlike the real SDK, which
    /// counts the machine's devices.
    /// </summary>
    public int getNumOfRecordingDevices() { return 1; }
    public int getPlayoutDeviceName(int index, StringBuilder name, int size) { return deviceName(index, PLAYOUT_DEVICE, name); }
    public int getRecordingDeviceName(int index, StringBuilder name, int size) { return deviceName(index, RECORDING_DEVICE, name); }
    private int deviceName(int index, string device, StringBuilder name)
    {
      if (index != 0) return ERROR;
      name.Length = 0;
      name.Append(device);
      return 0;
    }
    public int setAudioDeviceId(int recordingDeviceId, int playoutDeviceId)
    {
      // Only device 0 exists here, so any id above 0 fails.
      return (recordingDeviceId > 0 || playoutDeviceId > 0) ? ERROR : ok();
    }
    public int getSpeakerVolume() { return _speakerVolume; }
    public int getMicVolume() { return _micVolume; }
    public int setSpeakerVolume(int volume) { _speakerVolume = volume; return ok(); }
    public int setMicVolume(int volume) { _micVolume = volume; return ok(); }
    public int muteMicrophone(bool mute) { return ok(); }

    //-------- codecs --------//
    public void clearAudioCodec() { }
    public int addAudioCodec(AUDIOCODEC_TYPE codec) { return ok(); }

    //-------- the machine's own IPv4 addresses --------//
    public int getNICNums()
    {
      _nics = NetworkInterface.GetAllNetworkInterfaces()
                              .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                              .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                              .Select(a => a.Address.ToString()).ToList();
      return _nics.Count;
    }
    public int getLocalIpAddress(int index, StringBuilder ip, int size)
    {
      if (_nics == null || index < 0 || index >= _nics.Count) return ERROR;
      ip.Length = 0;
      ip.Append(_nics[index]);
      return 0;
    }

    //-------- calls: session ids count up from 1 --------//
    public int call(string callee, bool sendSdp, bool video) { return _initialized ? ++_lastSessionId : ERROR; }
    public int acceptRefer(int referId, string referSignaling) { return _initialized ? ++_lastSessionId : ERROR; }
    public int rejectRefer(int referId) { return ok(); }
    public int answerCall(int sessionId, bool video) { return ok(); }
    public int rejectCall(int sessionId, int code) { return ok(); }
    public int hangUp(int sessionId) { return ok(); }
    public int hold(int sessionId) { return ok(); }
    public int unHold(int sessionId) { return ok(); }

    //-------- conference --------//
    public int createConference(IntPtr videoWindow, int width, int height, bool video) { return ok(); }
    public void destroyConference() { }
    public int joinToConference(int sessionId) { return ok(); }
  }
}
