using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace VeltaRia {
  /// <summary>
  /// The link to one load. A LAN unit (b_IF_Lan) is a TCP connection to g_AccAddr:g_AccPort, any
  /// other unit the serial port "COM" + g_AccPort. Received text is cut into lines without their
  /// terminator and kept until Get_IfReceiveStr takes them.
  /// </summary>
  class Tcp_Com {
    private LdDat_cls s_pdat;
    private TcpClient s_Tcp = null;
    private NetworkStream s_Stream = null;
    private SerialPort s_Port = null;
    private IAsyncResult s_Conn = null;
    private string s_RcvPart = "";
    private Queue<string> s_RcvLine = new Queue<string>();
    private byte[] s_RcvBuf = new byte[1024];

    public Tcp_Com(LdDat_cls a_pdat) {
      s_pdat = a_pdat;
    }

    /// <summary>
    /// Starts the connection to the unit's address. A serial port is open on return; a TCP
    /// connection goes on in the background and If_OpenChk tells when it is made, so an address
    /// where nothing answers does not hold up the task. Returns false on an immediate failure.
    /// </summary>
    public bool If_Open() {
      If_Close();
      try {
        if (s_pdat.b_IF_Lan) {
          s_Tcp = new TcpClient();
          s_Conn = s_Tcp.BeginConnect(s_pdat.g_AccAddr, s_pdat.g_AccPort, null, null);
        }
        else {
          s_Port = new SerialPort("COM" + s_pdat.g_AccPort.ToString(), 9600, Parity.None, 8, StopBits.One);
          s_Port.WriteTimeout = 1000;
          s_Port.Open();
          // Replies left over from an earlier session would otherwise answer the first query.
          s_Port.DiscardInBuffer();
        }
        return true;
      }
      catch (Exception) {
        If_Close();
        return false;
      }
    }

    /// <summary>
    /// 1: connected, 0: still connecting, -1: failed. The caller bounds the wait.
    /// </summary>
    public int If_OpenChk() {
      if (s_Conn == null) {
        return (s_Stream != null || s_Port != null) ? 1 : -1;
      }
      if (!s_Conn.IsCompleted) {
        return 0;
      }
      try {
        s_Tcp.EndConnect(s_Conn);
        s_Conn = null;
        s_Tcp.NoDelay = true;
        s_Stream = s_Tcp.GetStream();
        s_Stream.WriteTimeout = 1000;
        return 1;
      }
      catch (Exception) {
        If_Close();
        return -1;
      }
    }

    public void If_Close() {
      try {
        if (s_Stream != null) s_Stream.Close();
        if (s_Tcp != null) s_Tcp.Close();
        if (s_Port != null) s_Port.Close();
      }
      catch (Exception) {
      }
      s_Conn = null;
      s_Stream = null;
      s_Tcp = null;
      s_Port = null;
      s_RcvPart = "";
      s_RcvLine.Clear();
    }

    /// <summary>
    /// Takes whatever has arrived without waiting. Returns false when the link is not open, the
    /// peer has closed it, or the read fails.
    /// </summary>
    public bool If_ReadScan() {
      try {
        string rcv = "";
        if (s_Stream != null) {
          // A readable socket with nothing to read means the peer has closed the connection.
          if (s_Tcp.Client.Poll(0, SelectMode.SelectRead) && s_Tcp.Client.Available == 0) {
            return false;
          }
          while (s_Stream.DataAvailable) {
            int len = s_Stream.Read(s_RcvBuf, 0, s_RcvBuf.Length);
            rcv += Encoding.ASCII.GetString(s_RcvBuf, 0, len);
          }
        }
        else if (s_Port != null) {
          if (0 < s_Port.BytesToRead) {
            rcv = s_Port.ReadExisting();
          }
        }
        else {
          return false;
        }
        // Lines end in "\n", and a "\r" before it is dropped as well.
        string[] ary = (s_RcvPart + rcv).Split('\n');
        for (int i = 0; i < ary.Length - 1; i++) {
          s_RcvLine.Enqueue(ary[i].TrimEnd('\r'));
        }
        s_RcvPart = ary[ary.Length - 1];
        return true;
      }
      catch (Exception) {
        return false;
      }
    }

    public bool Chk_IfStr() {
      return 0 < s_RcvLine.Count;
    }

    public string Get_IfReceiveStr() {
      return (0 < s_RcvLine.Count) ? s_RcvLine.Dequeue() : "";
    }

    public bool Send_IfData(string msg) {
      try {
        byte[] dat = Encoding.ASCII.GetBytes(msg);
        if (s_Stream != null) {
          s_Stream.Write(dat, 0, dat.Length);
        }
        else if (s_Port != null) {
          s_Port.Write(dat, 0, dat.Length);
        }
        else {
          return false;
        }
        return true;
      }
      catch (Exception) {
        return false;
      }
    }
  }
}
