/*
 * Runs the background communication task for four units over TCP, plus grid and string helpers for
 * the form. Bk_Task_Loop polls each unit about every 10 ms and keeps the unit index in the shared
 * field b_UnitNo, which the Bk_ helpers read. Bk_Unit_Task moves that unit's state word through
 * the opening, connected and closing groups. A connected unit services UI request flags and steps
 * the settings machine in b_InitState. Once a second it runs seven measurement queries and an
 * alarm query, after which Bk_MeasUpdate starts, advances or ends a manual or sequence test. Log
 * lines go to a concurrent queue, and the task writes screen values into string arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows.Forms;

namespace VeltaRia {
	public partial class MainForm: Form {

    /// <summary>
    /// Set to 2 by Bk_MeasUpdate when the OFF timer runs out.
    /// </summary>
    private int s_Chk_EndCnt = 0;
    /// <summary>
    /// Display arrays: s_MO_Moni_dat has three rows per unit starting at s_MO_Moni_Col[unit], with
    /// columns 1..9. s_MO_Info_dat has one row per unit at s_MO_Info_Col[unit], with columns 0..10.
    /// s_CS_Conn_dat keeps model and serial in rows 7 and 8 of each unit's column.
    /// </summary>
    private string[,] s_MO_Moni_dat;
    private string[,] s_MO_Info_dat;
    private string[,] s_CS_Conn_dat;
    /// <summary>
    /// Bk_Comm_SendText looks for these substrings in every outgoing command to keep g_Now_OnOff in
    /// step with the input state.
    /// </summary>
    private const string COM_INP_ON = "LOAD ON";
    private const string COM_INP_OFF = "LOAD OFF";
    // Queries: the open list is indexed by LdDat_cls.QRY_*, the measurement list follows
    // Set_MeasData's b_MeasState 0..6, and the alarm query ends each cycle.
    private static readonly string[] COM_QRY_OPEN = { "MODEL?", "SERIAL?", "PHASE?", "ERR?", "PARA?", DEB_COM_IDN };
    /// <summary>
    /// Bk_Meas_Cycle compares b_MeasState with this array's length to decide when the alarm query
    /// follows, so each entry adds one query to every normal cycle; PSW debug mode sends only index
    /// 1.
    /// </summary>
    private static readonly string[] COM_QRY_MEAS = { "VOLT:MEAS?", "CURR:MEAS?", "POW:MEAS?", "VAR:MEAS?", "PF:MEAS?", "FREQ:MEAS?", "CF:MEAS?" };
    private const string COM_QRY_ALM = "ALM?";

    /// <summary>
    /// Index of the unit being served. Bk_Task_Loop rewrites it for each unit, and
    /// Bk_Comm_SendText, the log helpers and the wait timers use it instead of taking the unit as
    /// an argument, so they act on the current loop unit.
    /// </summary>
    private int b_UnitNo = 0;
    /// <summary>
    /// Close states sit in group 0x100. ST_CLOSE_OFF waits 100 ms so LOAD OFF can go out before
    /// closing; ST_CLOSE_ERR closes at once.
    /// </summary>
    private const int ST_CLOSE_OFF = 0x103;
    private const int ST_CLOSE_ERR = 0x104;
    /// <summary>
    /// This is the wait state of open query 1 (0x202+2*1), the serial query in s_Bk_OpenQry, so its
    /// time-out gets its own message.
    /// </summary>
    private const int ST_OPEN_SRNO = 0x204;
    /// <summary>
    /// Although in the 0x200 group, it is taken by the switch in Bk_Unit_Task before the open-query
    /// branch, like ST_OPEN_ST and ST_OPEN_CONN.
    /// </summary>
    private const int ST_OPEN_FAIL = 0x213;
    private const int ST_CLOSE_WAIT = 0x001;  // 切断中、接続要求待ち
    private const int ST_OPEN_CONN = 0x210;   // TCP接続待ち
    /// <summary>
    /// With n open queries the last states are 0x200+2n (wait) and 0x201+2n (done), so up to seven
    /// queries stay below ST_OPEN_CONN.
    /// </summary>
    private const int ST_OPEN_QRY = 0x201;    // 0x201+2k:問合せk送信 0x202+2k:応答待ち
    /// <summary>
    /// Added to the group base: 0x305 or 0x405 waits for a measurement reply, 0x306 or 0x406 for
    /// the alarm reply.
    /// </summary>
    private const int ST_MEAS_WAIT = 0x005;   // ST_NOMAL_WAIT/ST_SEQ_ST内の測定値応答待ち
    private const int ST_ALM_WAIT = 0x006;    // 同 アラーム応答待ち
    /// <summary>
    /// Steps of the b_InitState machine in Bk_ManuSet_ComSend. 21, 23, 25 and 27 send mode, value
    /// and phase/BW before a sequence. 31, 33 and 35 resend value and phase/BW inside it. 99
    /// returns the machine to idle 0.
    /// </summary>
    private const int LD_SQ_MODE = 0x15;    //SEQの前に付けた数字と共通にしてある
    private const int LD_SQ_VALU = 0x17;
    private const int LD_SC_VALU = 0x1F;
    private const int LD_SC_PHBW = 0x21;
    private const int LD_SC__END = 0x23;
    private const int LD_END_STP = 0x63;
    /// <summary>
    /// PSW debug mode: commands pass through Get_Deb_PswCommand, the open runs only the identity
    /// query, and each measurement cycle asks only for current.
    /// </summary>
    private bool d_Deb_PSWcnt = false;
    /// <summary>
    /// Per-unit data and TCP links, indexed 0..3 by b_UnitNo.
    /// </summary>
    private LdDat_cls[] s_LdDat;
    private Tcp_Com[] s_Tcp_If;
    private int[] s_MO_Moni_Col;
    private int[] s_MO_Info_Col;
    /// <summary>
    /// Per-unit trend span, copied to g_MsLog_Span when a run starts.
    /// </summary>
    private int[] s_CS_Fcs_Trend;
    /// <summary>
    /// Set when each measurement cycle completes and passed to LogCsv_Start as the log's base time.
    /// </summary>
    private DateTime b_BaseTime;
    /// <summary>
    /// Message texts indexed by number; the log calls here use 25..29, 31, 33..39, 41..43 and 56.
    /// </summary>
    private string[] s_Run_Msg;
    private const int ST_OPEN_ST = 0x200;
    private const int ST_NOMAL_WAIT = 0x300;
    private const int ST_SEQ_ST = 0x400;
    /// <summary>
    /// Group mask: 0x305 &amp; 0x0F00 gives 0x300, so every measurement wait state of a normal-mode
    /// unit is dispatched as ST_NOMAL_WAIT.
    /// </summary>
    private const int ST_MASK_BIT = 0x0F00;
    private DRAVEVIK_Rated_cls s_Dravevik_Rated = new DRAVEVIK_Rated_cls();
    /// <summary>
    /// Filled on the communication thread through Bk_Set_LogMsgStr and drained on another thread,
    /// hence a concurrent queue.
    /// </summary>
    private System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<int, string>> s_LogQueue = new System.Collections.Concurrent.ConcurrentQueue<KeyValuePair<int, string>>();
    /// <summary>
    /// Runs once per completed measurement cycle and ends by putting the unit back in its group
    /// state next. It copies readings to the monitor rows, then takes one of four exclusive paths
    /// in this order: an input-ON request starts a manual run, a sequence start begins a sequence
    /// run, a running test is checked for its end, and an idle unit with an OFF request only sends
    /// LOAD OFF. After that, a latched remark ends a running test, and any end closes the CSV log
    /// and sends LOAD OFF.
    /// </summary>
    void Bk_MeasUpdate(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if, int next) {
      // Single-phase units fill one monitor row; three-phase units fill three, one per phase
      // index.
      int max_ph = a_pdat.g_ThreePhase ? 3 : 1;
      for (int i = 0; i < max_ph; i++) {
        Bk_StrMs2Moni(ref a_pdat, i);
      }
      bool end_cond = false;
      // runstat is the mode at entry and changes only on the sequence-start path. Bk_Set_InfoData
      // fills the sequence columns only when it is 2, so they are written on the tick a sequence
      // starts, through the run, and on the tick it ends.
      int runstat = a_pdat.g_ExecMode;
      if (a_pdat.g_Req_InpOn) {
        a_pdat.g_Req_InpOn = false;
        a_pdat.Clr_SeqEndEvent();
        a_pdat.g_MsLog_Enb = true;
        a_pdat.g_MsLog_Span = s_CS_Fcs_Trend[b_UnitNo];
        a_pdat.b_Off_Timer = 0;
        a_pdat.g_Tst_SaveSec = 0;
        a_pdat.b_Mode_Seq = false;
        a_pdat.g_ExecMode = 1;
        string msg = s_Run_Msg[41] + "ON , " + a_pdat.g_Tst_StartMsg;
        Bk_Set_LogMsgStr("1", b_UnitNo, msg);
        // Bk_Comm_SendText also sets g_Now_OnOff true, because the command contains LOAD ON.
        Bk_Comm_SendText(COM_INP_ON);
        a_pdat.LogCsv_Start(b_BaseTime, a_pdat.g_MsLog_Span, false);
        a_pdat.CsvLog_Add(100000);
      }
      else if (a_pdat.b_Seq_Start) {
        a_pdat.b_Seq_Start = false;
        a_pdat.g_MsLog_Enb = true;
        a_pdat.g_MsLog_Span = s_CS_Fcs_Trend[b_UnitNo];
        a_pdat.b_Off_Timer = 0;
        a_pdat.b_Mode_Seq = true;
        runstat = a_pdat.g_ExecMode = 2;
        a_pdat.g_Old_OnOff = false;
        // The third LogCsv_Start argument is true only when g_Tst_SaveSec is positive; the manual
        // path zeroes g_Tst_SaveSec and passes false.
        bool svout = 0 < a_pdat.g_Tst_SaveSec;
        Bk_Set_LogMsgStr("1", b_UnitNo, s_Run_Msg[42]);
        Bk_Seq_PatternMsg(ref a_pdat);
        // Bk_Seq_StepStart reads g_Now_OnOff to decide whether LOAD ON is appended or LOAD OFF is
        // prefixed for the first step.
        Bk_Seq_StepStart(ref a_pdat);
        a_pdat.LogCsv_Start(b_BaseTime, a_pdat.g_MsLog_Span, svout);
        a_pdat.CsvLog_Add(100000);
        a_pdat.Set_SeqRtime_HMS();
      }
      else if (a_pdat.g_MsLog_Enb) {
        //運転中のみ
        a_pdat.Set_Test_StepInfo();
        //測定データ記録
        if (a_pdat.b_Mode_Seq) {
          // True when the sequence is over or a remark, stop request or judgement ends it; the
          // call also advances steps, program cycles and programs.
          end_cond = Bk_Sequence_ChkState(ref a_pdat);
          a_pdat.Set_SeqRtime_HMS();
          a_pdat.g_Old_OnOff = a_pdat.g_Now_OnOff;
        }
        else {
          if (a_pdat.b_Ramp_Enb) {
            // A manual ramp sends its next value once per cycle while b_Ramp_Enb stays set.
            Bk_Comm_SendText(a_pdat.Bk_Get_Ramp_ComSend());
          }
          //OFFタイマー稼働中なら
          if (0 < a_pdat.b_Off_Timer) {
            //タイマー減算し、ゼロになったら終了
            if (1 > --a_pdat.b_Off_Timer) {
              // The timer holds seconds. A 2-minute setting gives 120, and the run ends on the
              // 120th cycle, when the decrement reaches 0.
              end_cond = true;
              Bk_Set_LogMsgStr("5", b_UnitNo, s_Run_Msg[33]);
              if (a_pdat.b_Csv_RemarksNo == 0) {
                // A remark already latched, such as an alarm, is kept; the OFF-timer remark only
                // fills an empty slot.
                a_pdat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_TOFF_END;
              }
              //終了時に波形データをまとめて送信させる
              s_Chk_EndCnt = 2;
            }
          }
          //Offリクエストがあったら
          if (a_pdat.g_Req_InpOff) {
            // The OFF request is consumed only on the end path below, where g_Req_InpOff is
            // cleared.
            end_cond = true;
          }
        }
        //終了判定 Jdg_Etime
        if (end_cond && a_pdat.b_Csv_RemarksNo == 0) {
          // An end with no reason is recorded as a stop, so the remark check below also sees a
          // nonzero remark.
          a_pdat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_STOP;
        }
        a_pdat.CsvLog_Add(100000);
      }
      else if (a_pdat.g_Req_InpOff) {
        // Idle OFF request: the input is switched off without touching a CSV log, since
        // g_MsLog_Enb is off here.
        Bk_Comm_SendText(COM_INP_OFF);
        a_pdat.g_Req_InpOff = false;
        a_pdat.b_Off_Timer = 0;
        a_pdat.b_ExecEnb = false;
        a_pdat.b_Ramp_Enb = false;
        a_pdat.g_ExecMode = 0;
      }
      a_pdat.b_Seq_MeasWait = false;
      //メッセージチェック
      // Only a running test ends on a remark. An alarm that stays latched while idle is only
      // shown, so LOAD OFF and the OFF line are not repeated every tick until CLR.
      if (0 < a_pdat.b_Csv_RemarksNo && a_pdat.g_MsLog_Enb) {
        end_cond = true;
        a_pdat.b_Off_Timer = 0;
        if (a_pdat.b_Mode_Seq) {
          Bk_Set_LogMsgStr("5", b_UnitNo, s_Run_Msg[43] + a_pdat.g_Csv_RemarksMsg[a_pdat.b_Csv_RemarksNo]);
        }
      }
      if (end_cond) {
        // LogCsv_Stop gets true only after at least 5 counted seconds, since g_Now_Etime rises
        // once per logging cycle.
        a_pdat.LogCsv_Stop(5 <= a_pdat.g_Now_Etime ? true : false);
        Bk_Comm_SendText(COM_INP_OFF);
        a_pdat.g_Req_InpOff = false;
        // A normal sequence end logs no OFF line here.
        if (a_pdat.b_Csv_RemarksNo != LdDat_cls.ALM_MSG_SEQ_END) {
          Bk_Set_LogMsgStr("1", b_UnitNo, s_Run_Msg[41] + "OFF");
        }
        a_pdat.b_ExecEnb = false;
        a_pdat.g_ExecMode = 0;
      }
      a_pdat.Set_TestTime_HMS();
      Bk_Set_InfoData(b_UnitNo, ref a_pdat, runstat);
      //アラーム解除リクエストがあれば、二重送信は防止している
      //後でセットしないと、LOAD offコマンドにより画面情報が消えていまう
      if (a_pdat.g_Req_AlmClr) {
        a_pdat.g_Req_AlmClr = false;
        Bk_Comm_SendText("CLR");
        a_pdat.b_AlmChk_Skip = true;
      }
      // next is the group state, ST_NOMAL_WAIT or ST_SEQ_ST, so Bk_Meas_Cycle goes back to
      // servicing requests and waiting for the next second.
      a_ste = next;
    }

    /// <summary>
    /// Returns true only when a reply has arrived and Chk_OpenQuery accepts it for code. False
    /// means keep waiting unless a_ste was changed. It checks for a completed reply before scanning
    /// for more input. The reply must come within 300 ms of Bk_Query_Send restarting b_UnitWait. A
    /// late or refused reply goes to ST_OPEN_FAIL, and a failed scan goes to ST_CLOSE_ERR.
    /// </summary>
    bool Bk_OpenQuery_Wait(int code, int err, ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if) {
      if (300 < a_pdat.b_UnitWait.ElapsedMilliseconds) {
        Bk_Set_TimeOutErrMsg(b_UnitNo, a_ste);
        a_ste = ST_OPEN_FAIL;
        return false;
      }
      if (a_if.Chk_IfStr()) {
        if (!a_pdat.Chk_OpenQuery(code, a_if.Get_IfReceiveStr())) {
          a_ste = ST_OPEN_FAIL;
          Bk_Set_LogMsgStr("5", b_UnitNo, s_Run_Msg[err]);
          return false;
        }
        return true;
      }
      else if (!a_if.If_ReadScan()) {
        Bk_Set_TimeOutErrMsg(b_UnitNo, a_ste);
        a_ste = ST_CLOSE_ERR;
      }
      return false;
    }
    /// <summary>
    /// Step machine for sending settings. Odd states send one command and move to the following
    /// even state. The even states fall into the default branch and wait 80 ms before moving on. An
    /// empty command skips the wait by adding 2. States 21 and 31 are the entry points LD_SQ_MODE
    /// and LD_SC_VALU, and LD_END_STP ends the machine and resets it to 0.
    /// </summary>
    void Bk_ManuSet_ComSend(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if) {
      string msg = "";
      switch (a_pdat.b_InitState) {
        // 0 is idle. Bk_Req_Service begins a manual start, condition change or sequence only while
        // it is 0.
        case 0: return;
        // Manual start path from 1: mode, values with the flag true and phase/BW, then state 7
        // requests input ON.
        case 1: msg = a_pdat.GetCom_Mode(); break;
        case 3: msg = a_pdat.GetCom_Set_Data(true); break;
        case 5:
          msg = a_pdat.GetCom_Phase_Bw();
          //ログメッセージ
          Bk_Set_LogMsgStr("1", b_UnitNo, msg.Replace(";", ", ").Replace(":ANG", "位相"));
          break;
        case 7:
          // If a test is already logging, the settings go out but no new run is requested.
          if (!a_pdat.g_MsLog_Enb) {
            a_pdat.g_Req_InpOn = true;
          }
          a_pdat.b_InitState = LD_END_STP;
          return;
        // Condition change path from 11: the value command with the flag false and the phase/BW
        // command are collected in b_Manu_ChgCom, so state 15 logs them as one line.
        case 11: a_pdat.b_Manu_ChgCom = msg = a_pdat.GetCom_Set_Data(false); break;
        case 13:
          msg = a_pdat.GetCom_Phase_Bw();
          if (0 < msg.Length) {
            // Joined with ';' only when both parts exist: "A" and "B" give "A;B", and an empty
            // first part gives "B".
            if (0 < a_pdat.b_Manu_ChgCom.Length) a_pdat.b_Manu_ChgCom += ";";
            a_pdat.b_Manu_ChgCom += msg;
          }
          break;
        case 15: {
            if (0 < a_pdat.b_Manu_ChgCom.Length) {
              msg = a_pdat.b_Manu_ChgCom.Replace(";", ", ")
                .Replace("FREQ", "周波数").Replace(":ANG", "位相");
              Bk_Set_LogMsgStr("1", b_UnitNo, msg);
            }
            a_pdat.b_InitState = LD_END_STP;
            return;
          }
        case LD_SQ_MODE: msg = a_pdat.GetCom_Mode(); break;
        case LD_SQ_VALU: msg = a_pdat.GetCom_Set_Data(true); break;
        case 25: msg = a_pdat.GetCom_Phase_Bw(); break;
        // A sequence start runs once its settings are out; a mode change inside a run does not.
        case 27:
          if (!a_pdat.g_MsLog_Enb) {
            a_pdat.b_Seq_Start = true;
          }
          a_pdat.b_InitState = LD_END_STP;
          return;
        case LD_SC_VALU: msg = a_pdat.GetCom_Set_Data(false); break;
        case LD_SC_PHBW: msg = a_pdat.GetCom_Phase_Bw(); break;
        // The in-sequence update path needs no start step, so it ends here.
        case LD_SC__END: a_pdat.b_InitState = LD_END_STP; return;
        case LD_END_STP:
          a_pdat.b_InitState = 0;
          a_pdat.SendWaitT_Stop();
          return;
        default:
          //タイムアウト処理
          if (80 < a_pdat.b_SendWait.ElapsedMilliseconds) {
            a_pdat.b_InitState++;
            a_pdat.SendWaitT_Stop();
          }
          return;
      }
      // An empty command means nothing to change, so the state jumps past its wait: an empty mode
      // at 1 goes straight to 3 without starting the send timer.
      if (msg == "") {
        a_pdat.b_InitState += 2;
        return;
      }
      Bk_Comm_SendText(msg);
      // The timer started here is what the following even state measures in the default branch.
      a_pdat.SendWaitT_Start();
      a_pdat.b_InitState++;
    }
    /// <summary>
    /// Rows 7 and 8 of column ch in the connection grid hold model and serial; Bk_SetUnit_Clr
    /// blanks the same cells.
    /// </summary>
    void Bk_SetUnit_Info(int ch, ref LdDat_cls a_pdat) {
      s_CS_Conn_dat[7, ch] = a_pdat.g_ModelName;
      s_CS_Conn_dat[8, ch] = a_pdat.g_SerialNo;
    }
    void Bk_SetUnit_Clr(int ch) {
      s_CS_Conn_dat[7, ch] = "";
      s_CS_Conn_dat[8, ch] = "";
    }
    /// <summary>
    /// Blocks the calling thread for up to 1.5 s in a busy loop, polling the current unit for the
    /// ERR? reply. The first reply ends the wait, and CLR is sent only when that reply equals "20".
    /// </summary>
    void Bk_Debug_ErrorChk() {
      LdDat_cls ld = s_LdDat[b_UnitNo];
      Tcp_Com tf = s_Tcp_If[b_UnitNo];
      //エラーチェック
      Bk_Comm_SendText("ERR?");
      Bk_UnitWait_Start();
      while (ld.b_UnitWait.ElapsedMilliseconds < 1500) {
        tf.If_ReadScan();
        if (tf.Chk_IfStr()) {
          ld.b_UnitWait.Stop();
          if (tf.Get_IfReceiveStr() == "20") {
            Bk_Comm_SendText("CLR");
          }
          return;
        }
      }
      ld.b_UnitWait.Stop();
    }
    /// <summary>
    /// Finds the first program from no up to 6 that has steps. It loads that program's four header
    /// rows and step 0, prepares the next-step strings, and resets the pattern cycle to 1. It
    /// returns false, with b_Seq_PgNo unchanged, when no program from no onward has steps. Example:
    /// with steps only in programs 0 and 3, no=1 selects 3.
    /// </summary>
    bool Bk_Seq_NextProg(ref LdDat_cls a_pdat, int no) {
      while (no < 7) {
        if (0 < a_pdat.g_ProgStep[no].Count()) {
          a_pdat.b_Seq_StepMax = a_pdat.g_ProgStep[no].Count();
          //パターン情報取得
          Read_ProgRow1(a_pdat, no, false, a_pdat.g_ProgHeadr[no][0]);
          Read_ProgRow2(a_pdat, no, false, a_pdat.g_ProgHeadr[no][1]);
          Read_ProgRow3(a_pdat, no, false, a_pdat.g_ProgHeadr[no][2]);
          Read_ProgRow4(a_pdat, no, false, a_pdat.g_ProgHeadr[no][3]);
          //STEP情報取得
          Get_ProgStep(a_pdat, no, 0);
          Bk_Seq_StepCond_SendCom(ref a_pdat);
          a_pdat.Set_JudgeDisabled();
          a_pdat.b_Seq_PgNo = no;
          a_pdat.b_Seq_PgCyc = 1;
          return true;
        }
        no++;
      }
      return false;
    }
    /// <summary>
    /// Copies the loaded step into the g_Next_* strings that settings commands are built from.
    /// Frequency and BW become AUTO only when negative, so a frequency of 0 stays "0". CF and PF
    /// keep two decimals, so 1.4 gives "1.40". Modes other than CC and CP leave those fields as
    /// they were.
    /// </summary>
    void Bk_Seq_StepCond_SendCom(ref LdDat_cls a_pdat) {
      a_pdat.g_Next_Mode = a_pdat.g_Pg_Mode;
      a_pdat.g_Next_Valu = a_pdat.GetStr_SendPara(a_pdat.g_Pg_Mode, a_pdat.g_Pg_val);
      switch (a_pdat.g_Pg_Mode) {
        case "CC":
          a_pdat.g_Next_FREQ = (0 <= a_pdat.g_Pg_Hz) ? a_pdat.g_Pg_Hz.ToString() : "AUTO";
          a_pdat.g_Next___CF = a_pdat.g_Pg_CF.ToString("F2");
          a_pdat.g_Next___PF = a_pdat.g_Pg_PF.ToString("F2");
          break;
        case "CP":
          a_pdat.g_Next_CPRS = a_pdat.g_Pg_CpRsp.ToString();
          break;
      }
      a_pdat.g_Next_P_ON = a_pdat.g_Pg_Pon.ToString();
      a_pdat.g_Next_P_OF = a_pdat.g_Pg_Pof.ToString();
      a_pdat.g_Next___BW = (a_pdat.g_Pg_Bw < 0) ? "AUTO" : a_pdat.g_Pg_Bw.ToString();
    }
    /// <summary>
    /// Starts a step: it zeroes the step second counter and sends one command for the new value
    /// plus any input change. With input on and a ramp step, g_Send_Valu is put back to the value
    /// read before GetCom_Value, and then Bk_ManuValue_ComSend runs. If that enables the ramp, the
    /// first ramp command replaces the value command; otherwise the new value is recorded as sent.
    /// </summary>
    void Bk_Seq_StepStart(ref LdDat_cls a_pdat) {
      a_pdat.b_Seq_Esec = 0;
      a_pdat.g_Next_Valu = a_pdat.GetStr_SendPara(a_pdat.g_Pg_Mode, a_pdat.g_Pg_val);
      a_pdat.b_Ramp_Enb = false;  //前にランプ中だったら止める
      string base_cmd = a_pdat.g_Send_Valu;
      string cmd_str = a_pdat.GetCom_Value();
      if (a_pdat.g_Now_OnOff) {
        if (a_pdat.g_Pg_inp) {
          if (a_pdat.g_Pg_ramp) {
            a_pdat.g_Ramp_Sec = a_pdat.g_Pg_Sec;
            a_pdat.g_Send_Valu = base_cmd;
            a_pdat.Bk_ManuValue_ComSend();
            if (a_pdat.b_Ramp_Enb) {
              cmd_str = a_pdat.Bk_Get_Ramp_ComSend();
            }
            else {
              a_pdat.g_Send_Valu = a_pdat.g_Next_Valu;
            }
          }
        }
        else {
          // Example: value command "X" gives "LOAD OFF;X"; with no value command only LOAD OFF is
          // sent.
          cmd_str = (0 < cmd_str.Length) ? "LOAD OFF;" + cmd_str : COM_INP_OFF;
        }
      }
      else {
        // Ramp steps are not ramped while the input is off, and LOAD ON is appended after the
        // value when the step wants input.
        a_pdat.g_Pg_ramp = false;
        if (a_pdat.g_Pg_inp) {
          cmd_str = (0 < cmd_str.Length) ? cmd_str + ";LOAD ON" : COM_INP_ON;
        }
      }
      if (0 < cmd_str.Length) {
        Bk_Comm_SendText(cmd_str);
      }
    }
    /// <summary>
    /// Called once per measurement cycle during a sequence; true ends the run. Checks run in
    /// priority order: latched remark, restart request (sends LOAD ON and continues), stop request,
    /// measurement judgement, then step timing. When a step's time is up, it moves to the next
    /// step. After the last step it repeats the program up to g_Pg_MaxCyc, then moves to the next
    /// program with steps, and finally repeats the whole set up to g_Tst_MaxCyc.
    /// </summary>
    bool Bk_Sequence_ChkState(ref LdDat_cls a_pdat) {
      //自動CSV保存処理などに回す
      if (0 < a_pdat.b_Csv_RemarksNo) {
        return true;
      }
      if (a_pdat.g_Req_SeqReStart) {
        a_pdat.g_Req_SeqReStart = false;
        Bk_Comm_SendText(COM_INP_ON);
        return false;
      }
      if (a_pdat.g_Req_SeqStop) {
        a_pdat.g_Req_SeqStop = false;
        return true;
      }
      if (a_pdat.Bk_Seq_MeasJudge()) {
        return true;
      }
      if (a_pdat.b_Ramp_Enb) {
        Bk_Comm_SendText(a_pdat.Bk_Get_Ramp_ComSend());
      }
      // Example: g_Pg_Sec 3 with b_Seq_Esec reset to 0. The first two ticks give 1 and 2 and
      // continue; on the third, 3 is not below 3 and the step advances.
      if (a_pdat.g_Pg_Sec > ++a_pdat.b_Seq_Esec) {
        return false;
      }
      if (Get_ProgStep(a_pdat, a_pdat.b_Seq_PgNo, a_pdat.b_Seq_StepNo)) {
        Bk_Seq_StepStart(ref a_pdat);
        return false;
      }
      // b_Seq_PgCyc counts from 1, so g_Pg_MaxCyc 2 runs the program twice.
      if (a_pdat.b_Seq_PgCyc < a_pdat.g_Pg_MaxCyc) {
        a_pdat.b_Seq_PgCyc++;
        Get_ProgStep(a_pdat, a_pdat.b_Seq_PgNo, 0);
        Bk_Seq_StepStart(ref a_pdat);
        return false;
      }
      if (Bk_Seq_NextProg(ref a_pdat, a_pdat.b_Seq_PgNo + 1)) {
        return Bk_Sequence_NextStart(ref a_pdat);
      }
      // b_Seq_RunCyc also counts from 1: with g_Tst_MaxCyc 3 the run ends after the third pass,
      // and 0 never ends it here.
      if (a_pdat.b_Seq_RunCyc < a_pdat.g_Tst_MaxCyc || 0 == a_pdat.g_Tst_MaxCyc) {
        a_pdat.b_Seq_RunCyc++;
        Bk_Seq_NextProg(ref a_pdat, 0);
        return Bk_Sequence_NextStart(ref a_pdat);
      }
      // This remark makes Bk_MeasUpdate skip its OFF log line.
      a_pdat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_SEQ_END;
      return true;
    }
    /// <summary>
    /// Starts a new program inside a running sequence and returns false so the run goes on. With
    /// the same mode, the step starts now and the settings machine resends value and phase/BW from
    /// LD_SC_VALU. With a new mode, the input is switched off and the machine resends everything
    /// from LD_SQ_MODE. g_Req_SeqReStart then makes the next Bk_Sequence_ChkState send LOAD ON if
    /// the program wants input.
    /// </summary>
    bool Bk_Sequence_NextStart(ref LdDat_cls a_pdat) {
      Bk_Seq_PatternMsg(ref a_pdat);
      if (a_pdat.g_Next_Mode == a_pdat.g_Send_Mode) {
        //送信しているMODE 同一モードなら、値を即時更新し再開する
        Bk_Seq_StepStart(ref a_pdat);
        a_pdat.b_InitState = LD_SC_VALU;
      }
      else {
        //モードが違うなら、入力OFFし、モードから再設定する
        Bk_Comm_SendText(COM_INP_OFF);
        a_pdat.b_InitState = LD_SQ_MODE;
        a_pdat.g_Send_Valu = "";
        a_pdat.g_Req_SeqReStart = a_pdat.g_Pg_inp;
      }
      return false;
    }
    /// <summary>
    /// Run cycle 2, program index 0 and mode CC give "SEQ Cyc 2, PAT No 1,  MODE：CC".
    /// </summary>
    void Bk_Seq_PatternMsg(ref LdDat_cls a_pdat) {
      //パターンNo、MODE
      string msg = "SEQ Cyc " + a_pdat.b_Seq_RunCyc.ToString() + //
        ", PAT No " + (a_pdat.b_Seq_PgNo + 1).ToString() +  //
        ",  MODE：" + a_pdat.g_Next_Mode;
      Bk_Set_LogMsgStr("1", b_UnitNo, msg);
    }
    //ここまでSEQ
    void Bk_Comm_SendText(string msg) {
      if (0 <= msg.IndexOf(COM_INP_ON)) {
        s_LdDat[b_UnitNo].g_Now_OnOff = true;
      }
      if (0 <= msg.IndexOf(COM_INP_OFF)) {
        s_LdDat[b_UnitNo].g_Now_OnOff = false;
      }
      if (d_Deb_PSWcnt) {
        msg = Get_Deb_PswCommand(msg);
      }
      if (0 == msg.Length) {
        return; //送るものがない
      }
      if (msg.IndexOf("\n") < 0) {
        msg += "\n";
      }
      if (!s_Tcp_If[b_UnitNo].Send_IfData(msg)) {
        Bk_Set_LogMsgStr("7", b_UnitNo, s_Run_Msg[34]);
      }
    }
    // 通信タスク側のログ：UIスレッド（OnTimer）で Set_LogMessage へ
    void Bk_Set_LogMsgStr(string level, int uno, string msg) {
      // level must be a digit string, since int.Parse throws otherwise; callers here pass 1, 5 or
      // 7. Units are shown 1-based, so unit 0 gives "CH 1 : ".
      s_LogQueue.Enqueue(new KeyValuePair<int, string>(int.Parse(level), "CH " + (uno + 1).ToString() + " : " + msg));
    }
    void Bk_UnitWait_Start() {
      // Restart rather than Start, so each wait measures from this call.
      s_LdDat[b_UnitNo].b_UnitWait.Restart();
    }
    /// <summary>
    /// Example: a time-out in state 0x305 logs message 36 followed by " [x305]"; X03 pads to three
    /// hex digits.
    /// </summary>
    void Bk_Set_TimeOutErrMsg(int uno, int a_ste) {
      if (a_ste == ST_OPEN_SRNO) {
        Bk_Set_LogMsgStr("5", uno, s_Run_Msg[35]);
      }
      else {
        string msg = s_Run_Msg[36] + " [x" + a_ste.ToString("X03") + "]";
        Bk_Set_LogMsgStr("7", uno, msg);
      }
    }
    //常時処理用の無信号・エラー判定付き 受信判定
    bool Bk_Chk_QueryStr(ref int a_ste, ref Tcp_Com a_if) {
      // The 1500 ms limit counts from the last Bk_UnitWait_Start, which Bk_Query_Send calls for
      // each query, so each reply has its own limit.
      if (s_LdDat[b_UnitNo].b_UnitWait.ElapsedMilliseconds > 1500) {
        Bk_Set_TimeOutErrMsg(b_UnitNo, a_ste);
        a_ste = ST_CLOSE_ERR;
        return false;
      }
      return a_if.Chk_IfStr();
    }
    /// <summary>
    /// A reply that fails to parse latches the receive remark, switches the input off and closes
    /// the link through ST_CLOSE_OFF after 100 ms.
    /// </summary>
    void Bk_QueryDataError(ref int a_ste, ref LdDat_cls a_pdat) {
      a_pdat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_RCV;   //スレーブ異常
      Bk_Set_LogMsgStr("7", b_UnitNo, s_Run_Msg[56]);
      Bk_Comm_SendText(COM_INP_OFF);
      Bk_UnitWait_Start();
      a_ste = ST_CLOSE_OFF;
    }
    void Bk_StrMs2Moni(ref LdDat_cls a_pdat, int no) {
      // The row is the unit's first monitor row plus the phase index, so phases 0..2 use three
      // consecutive rows.
      int gyo = s_MO_Moni_Col[b_UnitNo] + no;
      // Voltage, current, power, VA and var are cut to 8 characters; PF, frequency, CF and kWh are
      // copied as received.
      s_MO_Moni_dat[gyo, 1] = Bk_Get_MoniStr(a_pdat.g_Str_MsVolt[no]);
      s_MO_Moni_dat[gyo, 2] = Bk_Get_MoniStr(a_pdat.g_Str_MsCurr[no]);
      s_MO_Moni_dat[gyo, 3] = Bk_Get_MoniStr(a_pdat.g_Str_MsWatt[no]);
      s_MO_Moni_dat[gyo, 4] = a_pdat.g_Str_Ms__PF[no];
      s_MO_Moni_dat[gyo, 5] = a_pdat.g_Str_MsFreq[no];
      s_MO_Moni_dat[gyo, 6] = a_pdat.g_Str_Ms__CF[no];
      s_MO_Moni_dat[gyo, 7] = Bk_Get_MoniStr(a_pdat.g_Str_Ms__VA[no]);
      s_MO_Moni_dat[gyo, 8] = Bk_Get_MoniStr(a_pdat.g_Str_Ms_Var[no]);
      s_MO_Moni_dat[gyo, 9] = a_pdat.g_Str_Ms_kWh[no];
    }
    string Bk_Get_MoniStr(string msg) {
      // "123.456789" becomes "123.4567"; strings of 8 characters or fewer pass unchanged.
      if (msg.Length <= 8)
        return msg;
      return msg.Substring(0, 8);
    }
    /// <summary>
    /// Columns 0..4 are written on every call, columns 5..10 only when sqrun is 2, so they keep
    /// their last values until Bk_ClrSeq_InfoData or Bk_Clr_MeasData clears them.
    /// </summary>
    void Bk_Set_InfoData(int ch, ref LdDat_cls a_pdat, int sqrun) {
      int gyo = s_MO_Info_Col[ch];
      s_MO_Info_dat[gyo, 0] = a_pdat.g_Str_Etime;
      s_MO_Info_dat[gyo, 1] = a_pdat.GetStr_State();
      s_MO_Info_dat[gyo, 2] = a_pdat.g_Send_Mode;
      s_MO_Info_dat[gyo, 3] = a_pdat.g_Send_Valu;
      s_MO_Info_dat[gyo, 4] = a_pdat.g_Str_Offtime;
      if (2 == sqrun) {
        s_MO_Info_dat[gyo, 5] = a_pdat.GetStr_SeqState();
        s_MO_Info_dat[gyo, 6] = a_pdat.b_Seq_RunCyc.ToString() + " / " + a_pdat.g_Tst_MaxCyc.ToString();
        s_MO_Info_dat[gyo, 7] = (a_pdat.b_Seq_PgNo + 1).ToString();
        s_MO_Info_dat[gyo, 8] = a_pdat.b_Seq_PgCyc.ToString() + " / " + a_pdat.g_Pg_MaxCyc.ToString();
        s_MO_Info_dat[gyo, 9] = a_pdat.b_Seq_StepNo.ToString() + " / " + a_pdat.b_Seq_StepMax.ToString();
        s_MO_Info_dat[gyo, 10] = a_pdat.g_Str_StepRtime;
      }
    }
    void Bk_ClrSeq_InfoData(int ch) {
      int gyo = s_MO_Info_Col[ch];
      for (int i = 5; i <= 10; i++) {
        s_MO_Info_dat[gyo, i] = "";
      }
    }
    void Bk_Clr_MeasData(int ch, bool all) {
      // Clears columns 1..9 of the unit's three monitor rows, then the info row: columns 0..10
      // when all is set, otherwise 0..4, leaving the sequence columns.
      int row = s_MO_Moni_Col[ch];
      for (int i = 0; i < 3; i++) {
        for (int j = 1; j <= 9; j++) {
          s_MO_Moni_dat[row, j] = "";
        }
        row++;
      }
      row = s_MO_Info_Col[ch];
      for (int i = 0; i <= ((all) ? 0x0A : 0x04); i++) {
        s_MO_Info_dat[row, i] = "";
      }
    }

    //ここから通信タスク
    private Thread s_Bk_Thread = null;
    private volatile bool s_Bk_TaskEnd = false;
    private DateTime[] s_Bk_NextMeas = new DateTime[4];
    // Open queries in order, and the s_Run_Msg index logged when a reply is refused.
    private int[] s_Bk_OpenQry = { LdDat_cls.QRY_NAME, LdDat_cls.QRY_SRNO, LdDat_cls.QRY_THREE, LdDat_cls.QRY_ERROR, LdDat_cls.QRY_PARA };
    private int[] s_Bk_OpenErr = { 25, 26, 27, 28, 29 };
    // PSW debug mode (d_Deb_PSWcnt): the supply is identified by its *IDN? reply alone.
    private int[] s_Bk_PswQry = { LdDat_cls.QRY_PSW };
    /// <summary>
    /// The thread is a background thread, so it does not keep the process alive on exit.
    /// </summary>
    void Bk_Task_Start() {
      s_Bk_TaskEnd = false;
      s_Bk_Thread = new Thread(Bk_Task_Loop);
      s_Bk_Thread.IsBackground = true;
      s_Bk_Thread.Start();
    }
    /// <summary>
    /// Asks every open unit to close, so LOAD OFF goes out, waits at most 2 s for them and then
    /// stops the task.
    /// </summary>
    void Bk_Task_CloseAll() {
      // Close requests are taken by Bk_Req_Service on the task thread, so the loop must still run
      // here; s_Bk_TaskEnd is set only after the wait.
      for (int uno = 0; uno < 4; uno++) {
        s_LdDat[uno].Request_Close();
      }
      System.Diagnostics.Stopwatch wsw = System.Diagnostics.Stopwatch.StartNew();
      // Waits until no unit has b_IF_Open set or 2 s have passed, checking every 20 ms.
      while (wsw.ElapsedMilliseconds < 2000 && s_LdDat.Any(ld => ld.b_IF_Open)) {
        Thread.Sleep(20);
      }
      s_Bk_TaskEnd = true;
      if (s_Bk_Thread != null) {
        // Waits up to 1 s for the loop to see the flag.
        s_Bk_Thread.Join(1000);
      }
    }
    //高速ポーリング：約10msごとに全ユニットを一巡
    void Bk_Task_Loop() {
      // s_Bk_TaskEnd is volatile, so the loop sees the flag that Bk_Task_CloseAll sets on another
      // thread.
      while (!s_Bk_TaskEnd) {
        for (b_UnitNo = 0; b_UnitNo < 4; b_UnitNo++) {
          LdDat_cls ld = s_LdDat[b_UnitNo];
          Tcp_Com tf = s_Tcp_If[b_UnitNo];
          // The state is copied to a local and written back after the call, so the helpers can
          // take it by ref.
          int ste = ld.b_ProcState;
          Bk_Unit_Task(ref ste, ref ld, ref tf);
          ld.b_ProcState = ste;
        }
        // Four units per pass, then 10 ms of sleep; time limits in this task use stopwatches or
        // clock time, not pass counts.
        Thread.Sleep(10);
      }
    }
    /// <summary>
    /// One fast poll of unit b_UnitNo. Closed units wait for an open request, 0x2xx are the open
    /// steps, the ST_NOMAL_WAIT group (and later ST_SEQ_ST) is connected, and the close states
    /// end in ST_CLOSE_WAIT.
    /// </summary>
    void Bk_Unit_Task(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if) {
      // The system simulator (SL_Deb_Manu) sets the states itself; no unit is served or opened.
      if (s_DebManual) {
        return;
      }
      // In the connected groups, the settings machine takes one step per tick before the
      // measurement cycle runs.
      int grp = a_ste & ST_MASK_BIT;
      if (grp == ST_NOMAL_WAIT || grp == ST_SEQ_ST) {
        Bk_ManuSet_ComSend(ref a_ste, ref a_pdat, ref a_if);
        Bk_Meas_Cycle(ref a_ste, ref a_pdat, ref a_if, grp);
        return;
      }
      switch (a_ste) {
        case ST_OPEN_ST:
          // 単相/三相はCSのマスター設定から（PHASE?の確認に必要）
          a_pdat.g_ThreePhase = (s_CS_MastCode[b_UnitNo] == 1);
          Bk_UnitWait_Start();
          a_ste = ST_OPEN_CONN;
          // ST_OPEN_CONN is set first, so a failed If_Open can override it with ST_OPEN_FAIL.
          if (!a_if.If_Open()) {
            Bk_Set_LogMsgStr("7", b_UnitNo, s_Run_Msg[39]);
            a_ste = ST_OPEN_FAIL;
          }
          return;
        case ST_OPEN_CONN: {
            // 接続待ちは最大1秒
            int chk = a_if.If_OpenChk();
            // A positive result means connected and a negative one failed; 0 keeps waiting for up
            // to 1000 ms.
            if (0 < chk) {
              a_ste = ST_OPEN_QRY;
            }
            else if (chk < 0 || 1000 < a_pdat.b_UnitWait.ElapsedMilliseconds) {
              Bk_Set_TimeOutErrMsg(b_UnitNo, a_ste);
              a_ste = ST_OPEN_FAIL;
            }
            return;
          }
        case ST_CLOSE_OFF:
          //LOAD OFFが出てから切断
          if (100 < a_pdat.b_UnitWait.ElapsedMilliseconds) {
            Bk_Unit_Close(ref a_ste, ref a_pdat, ref a_if, true);
          }
          return;
        case ST_CLOSE_ERR:
          // An error close logs the disconnect line; a failed open closes silently.
          Bk_Unit_Close(ref a_ste, ref a_pdat, ref a_if, true);
          return;
        case ST_OPEN_FAIL:
          Bk_Unit_Close(ref a_ste, ref a_pdat, ref a_if, false);
          return;
      }
      // Open-query states from 0x201 up reach here, since the switch has taken the other 0x2xx
      // states. A closed unit with g_Req_Open set starts over at ST_OPEN_ST.
      if (grp == ST_OPEN_ST) {
        Bk_Open_Query(ref a_ste, ref a_pdat, ref a_if);
      }
      else if (a_pdat.g_Req_Open) {
        a_ste = ST_OPEN_ST;
      }
    }
    /// <summary>
    /// 0x201+2k sends open query k, 0x202+2k waits for its reply through Bk_OpenQuery_Wait. The
    /// model reply sets the rated range. After the last query the unit is connected.
    /// </summary>
    void Bk_Open_Query(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if) {
      // Example: 0x203 gives offset 2 and k 1. The offset is even, so query 1 of the list is sent
      // and the state becomes 0x204. At 0x204 the offset 3 is odd, so the reply is awaited.
      int k = (a_ste - ST_OPEN_QRY) / 2;
      int[] qry = d_Deb_PSWcnt ? s_Bk_PswQry : s_Bk_OpenQry;
      // With five queries this is reached at 0x20B. s_Bk_NextMeas is set to now, so the first
      // measurement is due at once.
      if (qry.Length <= k) {
        a_pdat.Set_OpenSuccess();
        a_pdat.b_IF_Open = true;
        Bk_SetUnit_Info(b_UnitNo, ref a_pdat);
        Bk_Set_LogMsgStr("1", b_UnitNo, "○ " + a_pdat.g_ModelName + ", S/N " + a_pdat.g_SerialNo);
        s_Bk_NextMeas[b_UnitNo] = DateTime.Now;
        a_ste = ST_NOMAL_WAIT;
        return;
      }
      int code = qry[k];
      if (0 == ((a_ste - ST_OPEN_QRY) & 1)) {
        Bk_Query_Send(COM_QRY_OPEN[code]);
        a_ste++;
        return;
      }
      if (!Bk_OpenQuery_Wait(code, s_Bk_OpenErr[k], ref a_ste, ref a_pdat, ref a_if)) {
        return;
      }
      // A PSW supply takes the range of the model the debug buttons simulate.
      if ((code == LdDat_cls.QRY_NAME || code == LdDat_cls.QRY_PSW) &&
        !s_Dravevik_Rated.Set_RatedRange((code == LdDat_cls.QRY_PSW) ? "DRAVEVIK182-351" : a_pdat.g_ModelName, ref a_pdat.g_Lim_Min, ref a_pdat.g_Lim_Max, a_pdat.g_ConnPara)) {
        // A model for which Set_RatedRange fails aborts the open.
        Bk_Set_LogMsgStr("5", b_UnitNo, s_Run_Msg[31] + " : " + a_pdat.g_ModelName);
        a_ste = ST_OPEN_FAIL;
        return;
      }
      // Only an accepted reply moves on to the next query's send state.
      a_ste++;
    }
    /// <summary>
    /// Connected unit. Between cycles the UI requests are serviced. Once a second the seven
    /// measurement queries (b_MeasState 0..6) and the alarm query go out one after another, and
    /// Bk_MeasUpdate ends the cycle back in the group state grp.
    /// </summary>
    void Bk_Meas_Cycle(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if, int grp) {
      // At the group state the unit is between cycles. Requests are serviced every tick, and a
      // cycle starts only if the service left the state unchanged and the due time has come.
      if (a_ste == grp) {
        Bk_Req_Service(ref a_ste, ref a_pdat);
        if (a_ste != grp || DateTime.Now < s_Bk_NextMeas[b_UnitNo]) {
          return;
        }
        //1秒周期、遅れたら今から数え直す
        s_Bk_NextMeas[b_UnitNo] = s_Bk_NextMeas[b_UnitNo].AddSeconds(1);
        if (s_Bk_NextMeas[b_UnitNo] < DateTime.Now) {
          s_Bk_NextMeas[b_UnitNo] = DateTime.Now.AddSeconds(1);
        }
        a_pdat.b_MeasState = 0;
        if (d_Deb_PSWcnt) {
          // PSW: one current reading, Deb_Psw_MeasVal makes all the values from it
          Bk_Query_Send(COM_QRY_MEAS[1]);
          // PSW mode skips the measurement wait state; the current reply is parsed by
          // Deb_Psw_MeasVal in the alarm branch.
          a_ste = grp + ST_ALM_WAIT;
          return;
        }
        Bk_Query_Send(COM_QRY_MEAS[0]);
        a_ste = grp + ST_MEAS_WAIT;
        return;
      }
      // Here the link is scanned before the reply check, and a failed scan closes the unit with
      // the time-out message.
      if (!a_if.If_ReadScan()) {
        Bk_Set_TimeOutErrMsg(b_UnitNo, a_ste);
        a_ste = ST_CLOSE_ERR;
        return;
      }
      if (!Bk_Chk_QueryStr(ref a_ste, ref a_if)) {
        return;
      }
      string rcv = a_if.Get_IfReceiveStr();
      if (a_ste == grp + ST_MEAS_WAIT) {
        if (!a_pdat.Set_MeasData(rcv)) {
          Bk_QueryDataError(ref a_ste, ref a_pdat);
        }
        else if (++a_pdat.b_MeasState < COM_QRY_MEAS.Length) {
          Bk_Query_Send(COM_QRY_MEAS[a_pdat.b_MeasState]);
        }
        else {
          Bk_Query_Send(COM_QRY_ALM);
          a_ste = grp + ST_ALM_WAIT;
        }
        return;
      }
      if (!(d_Deb_PSWcnt ? a_pdat.Deb_Psw_MeasVal(rcv, d_Deb_PSWvolt) : a_pdat.Set_Alm2MeasEnd(rcv))) {
        Bk_QueryDataError(ref a_ste, ref a_pdat);
        return;
      }
      // The base time is taken when the alarm reply arrives, not when the cycle started.
      b_BaseTime = DateTime.Now;
      if (a_pdat.g_MsLog_Enb) {
        // g_Now_Etime counts completed cycles while logging, about one per second.
        a_pdat.g_Now_Etime++;
      }
      Bk_MeasUpdate(ref a_ste, ref a_pdat, ref a_if, grp);
    }
    /// <summary>
    /// UI requests. A close sends LOAD OFF first. Start and condition changes wait until the
    /// settings machine (b_InitState) is idle; a manual stop becomes an input OFF request that
    /// Bk_MeasUpdate ends on the next tick.
    /// </summary>
    void Bk_Req_Service(ref int a_ste, ref LdDat_cls a_pdat) {
      // A close preempts all other requests on this tick. A running test gets the stop remark
      // unless another remark is set.
      if (a_pdat.g_Req_Close) {
        if (a_pdat.g_MsLog_Enb && a_pdat.b_Csv_RemarksNo == 0) {
          a_pdat.b_Csv_RemarksNo = LdDat_cls.ALM_MSG_STOP;
        }
        Bk_Comm_SendText(COM_INP_OFF);
        Bk_UnitWait_Start();
        a_ste = ST_CLOSE_OFF;
        return;
      }
      if (a_pdat.g_Req_ManuStop) {
        a_pdat.g_Req_ManuStop = false;
        a_pdat.g_Req_InpOff = true;
      }
      // Start and condition change are not taken while a settings pass runs; they stay pending
      // until b_InitState returns to 0.
      if (0 == a_pdat.b_InitState) {
        if (a_pdat.g_Req_ManuStart) {
          // The send cache is cleared so MODE, value, conditions and phase/BW all go out again.
          a_pdat.g_Req_ManuStart = false;
          a_pdat.g_Next_Valu = a_pdat.GetStr_SendPara(a_pdat.g_Next_Mode, a_pdat.g_Set__Valu);
          a_pdat.SendCom_ClrData();
          a_pdat.b_ExecEnb = true;
          a_pdat.b_InitState = 1;
        }
        else if (a_pdat.g_Req_ManuCond) {
          a_pdat.g_Req_ManuCond = false;
          a_pdat.b_InitState = 11;
        }
      }
      // A value change is not gated by b_InitState and is sent at once.
      if (a_pdat.g_Req_ManuVal) {
        // A ramp of 2 s or more sends nothing now; Bk_MeasUpdate steps it once a tick.
        a_pdat.g_Req_ManuVal = false;
        a_pdat.g_Next_Valu = a_pdat.GetStr_SendPara(a_pdat.g_Next_Mode, a_pdat.g_Set__Valu);
        string cmd = a_pdat.Bk_ManuValue_ComSend();
        if (0 < cmd.Length) {
          Bk_Comm_SendText(cmd);
        }
        string msg = a_pdat.g_Next_Mode + " " + a_pdat.g_Set__Valu + a_pdat.b_Manu_ModeUnit;
        if (a_pdat.b_Ramp_Enb) {
          msg += " , ランプ " + a_pdat.g_Ramp_Sec.ToString() + "[s]";
        }
        Bk_Set_LogMsgStr("1", b_UnitNo, msg);
      }
      if (a_pdat.g_Req_OffTimer) {
        //OFFタイマーは分単位、測定1回(1秒)ごとに減算
        a_pdat.g_Req_OffTimer = false;
        // Example: g_Tst_OffTimer 5 gives 300 cycles.
        a_pdat.b_Off_Timer = a_pdat.g_Tst_OffTimer * 60;
        Bk_Set_LogMsgStr("1", b_UnitNo, s_Run_Msg[38] + a_pdat.g_Tst_OffTimer.ToString() + " [分]");
      }
      if (a_pdat.g_Req_ClrkWh) {
        a_pdat.g_Req_ClrkWh = false;
        a_pdat.Clear_kWh();
      }
      // A sequence loads its first program and sends everything from LD_SQ_MODE; state 27 then sets
      // b_Seq_Start. The unit stays in the ST_SEQ_ST group until the run ends (b_ExecEnb off).
      if (a_ste == ST_SEQ_ST && !a_pdat.b_ExecEnb) {
        // A finished sequence clears b_ExecEnb, so the unit returns to the normal group.
        // Bk_Meas_Cycle sees the changed state and skips this tick's cycle.
        a_ste = ST_NOMAL_WAIT;
      }
      else if (a_pdat.g_Req_SeqStart && 0 == a_pdat.b_InitState) {
        a_pdat.g_Req_SeqStart = false;
        // A stop confirmed after the last run had already ended must not end this one.
        a_pdat.g_Req_SeqStop = false;
        // Run cycle counts from 1, and the program search starts at 0.
        a_pdat.b_Seq_RunCyc = 1;
        Bk_Seq_NextProg(ref a_pdat, 0);
        if (a_pdat.g_Seq_ClrkWh) {
          a_pdat.Clear_kWh();
        }
        a_pdat.SendCom_ClrData();
        a_pdat.b_ExecEnb = true;
        a_pdat.b_InitState = LD_SQ_MODE;
        // Changing the state makes Bk_Meas_Cycle return early; from the next tick the unit is
        // served in the ST_SEQ_ST group.
        a_ste = ST_SEQ_ST;
      }
    }
    /// <summary>
    /// Each query restarts the unit's wait timer, so the 300 ms and 1500 ms limits count from the
    /// send.
    /// </summary>
    void Bk_Query_Send(string qry) {
      Bk_Comm_SendText(qry);
      Bk_UnitWait_Start();
    }
    /// <summary>
    /// Closes the link and clears the unit. A unit that was logging gets its last CSV row, with
    /// remark Comm unless one is already set. msg logs "切断"; a failed open closes without it.
    /// </summary>
    void Bk_Unit_Close(ref int a_ste, ref LdDat_cls a_pdat, ref Tcp_Com a_if, bool msg) {
      if (a_pdat.g_MsLog_Enb) {
        a_pdat.Csv_ComErrAdd(100000);
      }
      a_if.If_Close();
      a_pdat.Set_IdolValue();
      // Set directly, because this path sends no LOAD OFF through Bk_Comm_SendText.
      a_pdat.g_Now_OnOff = false;
      Bk_SetUnit_Clr(b_UnitNo);
      Bk_Clr_MeasData(b_UnitNo, true);
      if (msg) {
        Bk_Set_LogMsgStr("1", b_UnitNo, s_Run_Msg[37]);
      }
      // From ST_CLOSE_WAIT, Bk_Unit_Task reopens the unit as soon as g_Req_Open is set.
      a_ste = ST_CLOSE_WAIT;
    }
    //ここまで通信タスク

    void Set_ActiveForm() {
      // Switching TopMost on and off brings the form to the front without leaving it topmost.
      Activate();
      TopMost = true;
      TopMost = false;
    }

    int GetDgv_SelectRow(DataGridView dgv) {
      // -1 means no selection, both for an empty grid and for no current cell.
      if (dgv.RowCount == 0) return -1;
      if (dgv.CurrentCell != null) {
        return dgv.CurrentCell.RowIndex;
      }
      return -1;
    }
    int GetDgv_SelectCol(DataGridView dgv) {
      if (dgv.RowCount == 0) return -1;
      if (dgv.CurrentCell != null) {
        return dgv.CurrentCell.ColumnIndex;
      }
      return -1;
    }
    /// <summary>
    /// Negative indices and null cell values both read as an empty string.
    /// </summary>
    string GetDgv_Str(int col, int row, DataGridView dgv) {
      if (col < 0 || row < 0) return "";
      if (dgv[col, row].Value == null) return "";
      return dgv[col, row].Value.ToString();
    }

    void SetDgv_HeaderFcor(Color fcor, Color bcor, DataGridView dgv) {
      // Header colors from the style are used only with header visual styles off. Selection colors
      // match, so a selected header looks the same.
      dgv.EnableHeadersVisualStyles = false;
      dgv.ColumnHeadersDefaultCellStyle.ForeColor = fcor;
      dgv.ColumnHeadersDefaultCellStyle.SelectionForeColor = fcor;
      dgv.ColumnHeadersDefaultCellStyle.BackColor = bcor;
      dgv.ColumnHeadersDefaultCellStyle.SelectionBackColor = bcor;
    }

    void InitDgv_Width(bool bar, DataGridView dgv) {
      int dgvWidth = 0;
      for (int i = 0; i < dgv.Columns.Count; i++) {
        if (dgv.Columns[i].Visible) dgvWidth += dgv.Columns[i].Width;
      }
      // Adds 0x17 for a vertical scroll bar, otherwise 3; three visible 100-pixel columns with a
      // bar give 323.
      dgv.Width = dgvWidth + (bar ? 0x17 : 0x03); //横ｺｰﾄﾞ
    }

    //縦方向の自動化：主にMODEL検索確認ウィンドウ
    void InitDgv_Height(int row, DataGridView dgv) {
      // 'Sunken', 'Fixed3D', 'FixedSingle', 'None'  DataGridViewBorderStyle
      int border = (dgv.BorderStyle == BorderStyle.Fixed3D) ? 3 : 1;
      // ColumnHeaders   'Disable', 'EnableResizing_Only', 'AutoSize', 'EnableResizing'
      if (dgv.ColumnHeadersVisible) {
        // With headers shown, the header height replaces the border value, plus 2 unless the size
        // mode is AutoSize. Example: row height 20, 5 rows and a 25-pixel non-AutoSize header give
        // 100 + 27 = 127.
        border = dgv.ColumnHeadersHeight;
        border += (dgv.ColumnHeadersHeightSizeMode == DataGridViewColumnHeadersHeightSizeMode.AutoSize) ? 0 : 0x02;
      }
      dgv.Height = dgv.RowTemplate.Height * row + border;
    }

    void ColHeader_NoResize_Dgv(DataGridView dgv) {
      for (int i = 0; i < dgv.ColumnCount; i++) {
        dgv.Columns[i].Resizable = DataGridViewTriState.False;
      }
    }

    void AddDgv_CmbList(int col, string msg, DataGridView dgv) {
      // The column must be a DataGridViewComboBoxColumn, otherwise the cast throws.
      DataGridViewComboBoxColumn cmbCol = (DataGridViewComboBoxColumn)(dgv.Columns[col]);
      cmbCol.Items.Add(msg);
    }
    /// <summary>
    /// Replaces the cell with a combo box cell listing item and selects item[0], so item must not
    /// be empty.
    /// </summary>
    void SetDgv_CellComboBox(int col, int row, ref string[] item, DataGridView dgv) {
      DataGridViewComboBoxCell cmbCell;
      cmbCell = new DataGridViewComboBoxCell();
      cmbCell.DisplayMember = "Value";
      cmbCell.ValueMember = "Key";
      cmbCell.Style.Alignment = DataGridViewContentAlignment.MiddleLeft;
      for (int i = 0; i < item.Length; i++) cmbCell.Items.Add(item[i]);
      cmbCell.Style.ForeColor = Color.MediumBlue;
      cmbCell.FlatStyle = FlatStyle.Flat;
      dgv.Rows[row].Cells[col] = cmbCell;
      dgv.Rows[row].Cells[col].Value = item[0];
    }

    void SetDgv_CellButton(int col, int row, string msg, DataGridView dgv) {
      DataGridViewButtonCell btnCell;
      btnCell = new DataGridViewButtonCell();
      btnCell.Style.BackColor = btnCell.Style.SelectionBackColor = Color.WhiteSmoke;
      btnCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
      btnCell.Value = msg;
      dgv.Rows[row].Cells[col] = btnCell;
    }
    //フォントと横位置
    #region FontPos
    void SetDgv_CellStyle(int col, int row, int fnt, int pos, DataGridView dgv) {
      //cell fonts 変なのも見えるがしゃあない
      switch (fnt) {
        // fnt 1..8 choose the face, size 9.75 or 11.25, and regular or bold; any other value
        // leaves the font as it is.
        case 1: dgv[col, row].Style.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0x0080); break;
        case 2: dgv[col, row].Style.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0x0080); break;
        case 3: dgv[col, row].Style.Font = new Font("ＭＳ ゴシック", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0x0080); break;
        case 4: dgv[col, row].Style.Font = new Font("ＭＳ ゴシック", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0x0080); break;
        case 5: dgv[col, row].Style.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0x0080); break;
        case 6: dgv[col, row].Style.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Bold, GraphicsUnit.Point, 0x0080); break;
        case 7: dgv[col, row].Style.Font = new Font("ＭＳ ゴシック", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0x0080); break;
        case 8: dgv[col, row].Style.Font = new Font("ＭＳ ゴシック", 11.25F, FontStyle.Bold, GraphicsUnit.Point, 0x0080); break;
      }
      //横位置
      switch (pos) {
        // pos 1..3 set left, center or right alignment; other values leave it unchanged.
        case 1: dgv[col, row].Style.Alignment = DataGridViewContentAlignment.MiddleLeft; break;
        case 2: dgv[col, row].Style.Alignment = DataGridViewContentAlignment.MiddleCenter; break;
        case 3: dgv[col, row].Style.Alignment = DataGridViewContentAlignment.MiddleRight; break;
        default: return;
      }
    }
    #endregion
    //汎用子画面用

    private void Create_DefDgv(int ryw, int rmax, int vrow, bool sbar, DataGridView dgv) {
      //ryw行高さ，rmaxで行数，vrow 0超で固定高さ，0以下で高さ変更しない
      dgv.RowTemplate.Height = ryw;
      // Rows are rebuilt from scratch with height ryw. The height is fitted only when vrow is
      // positive; vrow 5 sizes the grid for five rows.
      dgv.Rows.Clear();
      for (int i = 0; i < rmax; i++) { dgv.Rows.Add(); }
      InitDgv_Width(sbar, dgv);
      if (0 < vrow)
        InitDgv_Height(vrow, dgv);
    }

    void Init_DspArray(DataGridView dgv, ref string[,] arr) {
      //データ表示用の文字列配列
      arr = new string[dgv.ColumnCount, dgv.RowCount];
      Create_StrArray2(ref arr);
    }
    void Create_StrArray2(ref string[,] arr) {
      for (int y = 0; y < arr.GetLength(0); y++) {
        for (int x = 0; x < arr.GetLength(1); x++) {
          arr[y, x] = "";
        }
      }
    }
    private void dataGridViewTextBox_KeyDown(object sender, KeyEventArgs e) {
    }
    private void dataGridViewTextBox_KeyUp(object sender, KeyEventArgs e) {
    }
    bool Not_BoolFlag(bool flg) {
      return (false == flg) ? true : false;
    }

    //string 共通
    string Get_Bool2Str(bool flg) {
      return (false == flg) ? "0" : "1";
    }
    bool Get_Str2Bool(string msg) {
      // Only the exact string "1" gives true, so Get_Bool2Str output reads back unchanged.
      return ("1" == msg) ? true : false;
    }
    int Get_Str2Int(string msg) {
      int val = 0;
      // A failed parse leaves 0, so bad text and "0" give the same result.
      int.TryParse(msg, out val);
      return val;
    }
    double Get_Str2Double(string msg) {
      double val = 0;
      // Parses with the current culture's number format; a failure gives 0.
      double.TryParse(msg, out val);
      return val;
    }
    decimal Get_Str2Dec(string msg) {
      decimal val = 0;
      decimal.TryParse(msg, out val);
      return val;
    }
    //文字列から無駄な「0」を削って返してくれる
    string Get_FloatStr2Short(string msg) {
      // Strings without a point are returned as they are, since zeros of an integer are
      // significant.
      if (msg.IndexOf('.') < 0) return msg;
      int max = msg.Length;
      // Examples: "12.500" gives "12.5", "3.000" gives "3", and ".000" is cut to nothing and
      // returned as "0".
      while (0 < max) {
        string str = msg.Substring(max - 0x01, 0x01);
        if (str == ".") { max--; break; }
        else if (str != "0") break;
        max--;
      }
      return (0 != max) ? msg.Substring(0, max) : "0";
    }

    bool Get_Jdg_MaxData(double max, string msg) {
      double val = 0.0;
      // The 0.00001 tolerance absorbs rounding: with max 10, "10.000005" passes and "10.0001"
      // fails, and unparsable text fails.
      if (double.TryParse(msg, out val) && val <= max + 0.00001)
        return true;
      return false;
    }
  }
}
