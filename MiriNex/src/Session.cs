namespace PortSIP
{
  //======================================================================
  //  The state of one line: its call session, and whether it is in a call,
  //  ringing in, on hold, a refer call, or has early media.
  //======================================================================
  public class Session
  {
    private int _sessionId;
    private bool _sessionState;
    private bool _recvCallState;
    private bool _holdState;
    private bool _referCall;
    private int _originCallSessionId;
    private bool _earlyMedia;

    /// <summary>
    /// Every field goes back to zero or false, so a line reused for a new call keeps no hold, refer
    /// or early-media flag from its last one.
    /// </summary>
    public void reset()
    {
      _sessionId = 0;
      _sessionState = false;
      _recvCallState = false;
      _holdState = false;
      _referCall = false;
      _originCallSessionId = 0;
      _earlyMedia = false;
    }

    public int getSessionId() { return _sessionId; }
    public void setSessionId(int sessionId) { _sessionId = sessionId; }

    public bool getSessionState() { return _sessionState; }
    public void setSessionState(bool state) { _sessionState = state; }

    public bool getRecvCallState() { return _recvCallState; }
    public void setRecvCallState(bool state) { _recvCallState = state; }

    public bool getHoldState() { return _holdState; }
    public void setHoldState(bool state) { _holdState = state; }

    public bool isReferCall() { return _referCall; }
    public int getOriginCallSessionId() { return _originCallSessionId; }
    /// <summary>
    /// The flag and its origin session id are always set together; setReferCall(false, 0) clears
    /// both.
    /// </summary>
    public void setReferCall(bool referCall, int originSessionId)
    {
      _referCall = referCall;
      _originCallSessionId = originSessionId;
    }

    public bool hasEarlyMedia() { return _earlyMedia; }
    public void setEarlyMedia(bool earlyMedia) { _earlyMedia = earlyMedia; }
  }
}
