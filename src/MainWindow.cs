/*
 * Declares the main window's shared state and has no logic of its own. It imports Win32 functions
 * for reading and writing INI-style profile files and for reading window rectangles. It holds
 * per-unit constants and worker thread fields, plus references to the controls on every tab. The
 * ECU, TCU, AC, CC and 4WS units follow one pattern: a 740-wide graph, four graph selections, a
 * 730-wide data area, a scan thread and a graph thread. Units with a memory tab add radio-button
 * index constants and a memory-read thread. Tab indices, radio-button indices and map kinds are
 * plain positional integers, so they must stay in step with the order of the matching items in the
 * window.
 */
using FTD2XX_NET;
using MediaStatic;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// No CharSet is given, so strings marshal as ANSI and text passes through the system code
        /// page. The value is copied into the StringBuilder, at most nSize characters including the
        /// terminating null, so nSize must not exceed the builder's capacity. The return is the
        /// number of characters copied, without the null. A missing key yields lpDefault. With a
        /// null section or key the API writes a list of names separated by null characters, and a
        /// StringBuilder keeps only the text before the first null. A file name without a path is
        /// looked up in the Windows directory.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileString")]
        public static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName);
        /// <summary>
        /// Returns the integer found under the key, or nDefault when the key or file is missing.
        /// The return type is uint, so a negative number read back needs an explicit cast to int to
        /// get its sign again. For example, a stored -1 arrives as 4294967295.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileInt")]
        public static extern uint GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int nDefault,
            string lpFileName);
        /// <summary>
        /// Returns nonzero on success and zero on failure. A null key removes the whole section. A
        /// null value string removes just the key. Like the read functions, it marshals strings as
        /// ANSI.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(String lpApplicationName, String lpKeyName, String lpstring, String lpFileName);

        /// <summary>
        /// Fills the RECT with the window's screen coordinates and returns nonzero on success. With
        /// desktop composition the rectangle includes the invisible resize border, so it is larger
        /// than the visible frame.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowRect(IntPtr hWnd, out RECT lpRect);
        /// <summary>
        /// The handle can belong to any process, not only to this window. It can be IntPtr.Zero
        /// while activation is changing, so check it before passing it to the rectangle functions.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// Returns an HRESULT, where zero means success rather than failure. cbAttribute has to
        /// equal the marshalled size of the out value, here RECT, or the call fails.
        /// </summary>
        [DllImport("DwmApi.dll")]
        private static extern uint DwmGetWindowAttribute(IntPtr hWnd, DWMWINDOWATTRIBUTE dwAttribute, out RECT rect, int cbAttribute);

        #region 4WS
        #region 4WS共通
        private const Int32 FWS_GRAPH_WIDTH = 740;         // グラフ横幅
        private const Int32 FWS_GRAPH_HEIGHT = 190;        // グラフ縦幅
        /// <summary>
        /// Four graph patterns, matching the four graph selection combo boxes on the 4WS
        /// measurement tab.
        /// </summary>
        private const Int32 NUM_4WS_ITEM = 4;              // グラフパターン数
        /// <summary>
        /// The data area is 10 narrower than the 740 graph width. The same 740/730 pair is used for
        /// every unit.
        /// </summary>
        private const Int32 FWS_DATA_WIDTH = 730;          // データ表示域の横幅

        /// <summary>
        /// Thread fields stay null until assigned. A Thread object can be started only once, so
        /// running a scan or graph again needs a new Thread stored in the field.
        /// </summary>
        private Thread th_4ws_scan;        // 4WSデータ取り込みスレッド
        private Thread th_4ws_graph;       // 4WSグラフ描画スレッド
        #endregion
        #region 4WSメモリアクセス
        /// <summary>
        /// The 4WS memory tab has a single region index, RAM at 0.
        /// </summary>
        private const Int32 CB_4WS_RAM = 0;        // ラジオボタンのインデックス
        private Thread th_4ws_mem_read;
        #endregion
        #endregion

        #region AC
        #region AC共通
        private const Int32 AC_GRAPH_WIDTH = 740;         // グラフ横幅
        private const Int32 AC_GRAPH_HEIGHT = 190;        // グラフ縦幅
        private const Int32 NUM_AC_ITEM = 4;              // グラフパターン数
        private const Int32 TEMP_ITEMS = 8;               // 温度データの数
        private const Int32 AC_DATA_WIDTH = 730;          // データ表示域の横幅

        private Thread th_ac_scan;        // ACのデータ取り込みスレッド
        private Thread th_ac_graph;       // ACのグラフ描画スレッド
        #endregion
        #endregion

        #region CC
        #region CC共通
        private const Int32 CC_GRAPH_WIDTH = 740;         // グラフ横幅
        private const Int32 CC_GRAPH_HEIGHT = 190;        // グラフ縦幅
        private const Int32 NUM_CC_ITEM = 4;              // グラフパターン数
        private const Int32 CC_DATA_WIDTH = 730;          // データ表示域の横幅

        private Thread th_cc_scan;        // CCのデータ取り込みスレッド
        private Thread th_cc_graph;       // CCのグラフ描画スレッド
        #endregion
        #region CCメモリアクセス
        /// <summary>
        /// CC orders its regions IO, RAM, ROM, while TCU puts RAM before IO. An index value means
        /// different regions in different units and must not be shared between them.
        /// </summary>
        private const Int32 CB_CC_IO = 0;        // ラジオボタンのインデックス
        private const Int32 CB_CC_RAM = 1;        // ラジオボタンのインデックス
        private const Int32 CB_CC_ROM = 2;        // ラジオボタンのインデックス
        private Thread th_cc_rom_read;
        #endregion
        #endregion

        #region ECU
        #region ECU共通
        /// <summary>
        /// Number of communication attempts before the exchange is given up.
        /// </summary>
        private const Int32 CMD_RETRY = 15;               // ECU通信リトライ回数
        /// <summary>
        /// 18 units of 8 ms give a packet timeout of 144 ms.
        /// </summary>
        private const Int32 CMD_TIMEOUT = 18;             // ECUパケット受信のタイムアウト時期(１単位8msec)
        /// <summary>
        /// 8 units of 8 ms give 64 ms for the stop reply, less than half of the 144 ms packet
        /// timeout.
        /// </summary>
        private const Int32 STOP_TIMEOUT = 8;             // 停止要求応答のタイムアウト時間(１単位8msec)
        private const Int32 ECU_GRAPH_WIDTH = 740;        // グラフ横幅
        private const Int32 ECU_GRAPH_HEIGHT = 190;       // グラフ縦幅
        /// <summary>
        /// 5-pixel margins around the map line graph, whose drawing area is MAP_GRAPH_WIDTH by
        /// MAP_GRAPH_HEIGHT.
        /// </summary>
        private const Int32 V_MARGIN = 5;                 // マップのグラフの縦マージン
        private const Int32 H_MARGIN = 5;                 // マップのグラフの横マージン
        private const Int32 NUM_ECU_ITEM = 4;             // グラフパターン数
        private const Int32 ECU_DATA_WIDTH = 730;         // データ表示域の横幅

        private Thread th_ecu_scan;       // ECUのデータ取り込みスレッド
        private Thread th_ecu_graph;      // ECUのデータのグラフ描画スレッド
        #endregion
        #region ECUマップ
        /// <summary>
        /// The three map kinds are the dense values 0, 1 and 2, so they can serve directly as a
        /// selection index.
        /// </summary>
        private const Int32 MAP_KIND_FUEL = 0;                // 燃料マップ
        private const Int32 MAP_KIND_TIMING_BASE = 1;         // 点火時期ベースマップ
        private const Int32 MAP_KIND_TIMING_ADVANCE = 2;      // 点火時期進角マップ
        /// <summary>
        /// The map graph area is 280 by 240, narrower but taller than the 740 by 190 unit graphs.
        /// </summary>
        private const Int32 MAP_GRAPH_WIDTH = 280;            // マップ折れ線グラフ描画域の横幅
        private const Int32 MAP_GRAPH_HEIGHT = 240;           // マップ折れ線グラフ描画域の縦幅
        #endregion
        #region ECUメモリアクセス
        /// <summary>
        /// The six ECU memory regions run contiguously from 0 to 5, with CB_ECU_ALL last. A new
        /// region inserted in the middle shifts every later index.
        /// </summary>
        private const Int32 CB_ECU_IO = 0;        // ラジオボタンのインデックス
        private const Int32 CB_ECU_RAM = 1;       // ラジオボタンのインデックス
        private const Int32 CB_ECU_ATMOSPHERIC = 2;       // ラジオボタンのインデックス
        private const Int32 CB_ECU_UNKNOWN = 3;       // ラジオボタンのインデックス
        private const Int32 CB_ECU_ROM = 4;       // ラジオボタンのインデックス
        private const Int32 CB_ECU_ALL = 5;       // ラジオボタンのインデックス

        private Thread th_ecu_rom_read;
        #endregion
        #endregion

        #region TCU
        #region TCU共通
        private const Int32 TCU_GRAPH_WIDTH = 740;         // グラフ横幅
        private const Int32 TCU_GRAPH_HEIGHT = 190;        // グラフ縦幅
        private const Int32 NUM_TCU_ITEM = 4;              // グラフパターン数
        private const Int32 TCU_DATA_WIDTH = 730;          // データ表示域の横幅

        private Thread th_tcu_scan;        // TCUのデータ取り込みスレッド
        private Thread th_tcu_graph;       // TCUのグラフ描画スレッド
        #endregion
        #region TCUメモリアクセス
        /// <summary>
        /// TCU orders its regions RAM, IO, ROM, ALL, which differs from both the ECU and the CC
        /// order.
        /// </summary>
        private const Int32 CB_TCU_RAM = 0;        // ラジオボタンのインデックス
        private const Int32 CB_TCU_IO = 1;        // ラジオボタンのインデックス
        private const Int32 CB_TCU_ROM = 2;        // ラジオボタンのインデックス
        private const Int32 CB_TCU_ALL = 3;        // ラジオボタンのインデックス

        private Thread th_tcu_rom_read;
        #endregion
        #endregion

        #region COMポート確認
        /// <summary>
        /// Unlike the other thread fields it is public, so code outside the class can reach it.
        /// </summary>
        public Thread th_com_port_check;            // COMポートの接続状態をチェックするスレッド
        #endregion

        #region メイン
        // タブのインデックス
        private const Int32 TAB_DIAG = 0;        // ECU診断タブ
        /// <summary>
        /// Tab indices are positional. With TAB_DIAG at 0 they run contiguously to 13, so inserting
        /// or reordering a tab item in the TabControl shifts every later value.
        /// </summary>
        private const Int32 TAB_ECU = 1;        // ECU情報タブ
        private const Int32 TAB_ECU_MAP = 2;        // ECUマップタブ
        private const Int32 TAB_ECU_ROM = 3;        // ECUメモリタブ
        private const Int32 TAB_TCU_DIAG = 4;        // TCU診断タブ
        private const Int32 TAB_TCU = 5;        // TCU情報タブ
        private const Int32 TAB_TCU_ROM = 6;        // TCUメモリタブ
        private const Int32 TAB_AC_DIAG = 7;        // エアコン診断タブ
        private const Int32 TAB_AC_INFO = 8;        // エアコン計測値タブ
        private const Int32 TAB_CC = 9;        // CC診断/計測値タブ
        private const Int32 TAB_CC_ROM = 10;        // CCメモリタブ
        private const Int32 TAB_4WS_DIAG = 11;        // 4WS診断タブ
        private const Int32 TAB_4WS_INFO = 12;        // 4WS計測値タブ
        /// <summary>
        /// The last constant is 13. The information tab, tab_info, is declared after the 4WS memory
        /// tab but has no index constant.
        /// </summary>
        private const Int32 TAB_4WS_MEM = 13;        // 4WSメモリ

        /// <summary>
        /// WPF data binding works only on properties, so this field cannot be a binding source.
        /// Shown text has to be assigned to the status blocks directly.
        /// </summary>
        public string statusStr;                    // ステータス表示文字列

        #endregion

        #region 画面コントロール
        /// <summary>
        /// These controls belong to the UI thread. The scan, graph and memory-read threads must
        /// reach them through the control's Dispatcher, or WPF throws on access.
        /// </summary>
        internal MediaElement camerashutter;
        /// <summary>
        /// The field has the same name as its type, so the type is written out in full.
        /// </summary>
        internal System.Windows.Controls.TabControl TabControl;

        // ECU診断タブ
        internal TabItem tab_ecu_diag;
        internal ComboBox cb_com_ch;
        internal Button btn_diag;
        internal Button btn_list;
        internal Button btn_ecuromid;
        internal TextBox tb_rom_id;
        internal TextBox tb_ecu_maker;
        internal TextBox tb_ecu_label;
        internal TextBox tb_mcu_type;
        internal TextBox tb_register_year;
        internal TextBox tb_origin;
        internal TextBox tb_vehicle_name;
        internal TextBox tb_engine_type;
        internal TextBox tb_read_error;
        internal Button btn_read_error;
        internal TextBox tb_mem_error;
        internal Button btn_mem_error;
        internal Button btn_diag_wr;
        internal TextBlock tb_status;
        internal TextBlock tb_build;

        // ECU情報タブ
        internal TabItem tab_ecu_info;
        internal Button btn_ecu_update;
        internal Button btn_ecu_snap;
        internal TextBox tb_bat;
        internal TextBox tb_speed;
        internal TextBox tb_rpm;
        internal TextBox tb_water;
        internal TextBox tb_advance;
        internal TextBox tb_airflow;
        internal TextBox tb_load;
        internal TextBox tb_throttle;
        internal TextBox tb_injector;
        internal TextBox tb_isc;
        internal TextBox tb_afr1;
        internal TextBox tb_afr2;
        internal TextBox tb_knock;
        internal TextBox tb_canister;
        internal TextBox tb_o2r_curr;
        internal TextBox tb_o2r_max;
        internal TextBox tb_o2r_min;
        internal TextBox tb_o2l_curr;
        internal TextBox tb_o2l_max;
        internal TextBox tb_o2l_min;
        internal TextBox tb_atmospheric;
        /// <summary>
        /// Four graph selection combo boxes, one per graph pattern counted by NUM_ECU_ITEM.
        /// </summary>
        internal ComboBox cb_ecu_graph1;
        internal ComboBox cb_ecu_graph2;
        internal ComboBox cb_ecu_graph3;
        internal ComboBox cb_ecu_graph4;
        /// <summary>
        /// System.Drawing, which is also imported, defines its own Image type. The WPF Image must
        /// be fully qualified here and in the other tabs.
        /// </summary>
        internal System.Windows.Controls.Image img_ecu;
        internal TextBlock tb_status2;
        internal TextBlock tb_build2;

        // ECUマップタブ
        internal TabItem tab_ecu_map;
        internal ComboBox cb_map;
        internal ComboBox cb_ecufile;
        internal Button btn_map_read;
        /// <summary>
        /// tb_load0 to tb_loadF are the sixteen column headers of the map grid, one per hex digit.
        /// </summary>
        internal TextBlock tb_load0;
        internal TextBlock tb_load1;
        internal TextBlock tb_load2;
        internal TextBlock tb_load3;
        internal TextBlock tb_load4;
        internal TextBlock tb_load5;
        internal TextBlock tb_load6;
        internal TextBlock tb_load7;
        internal TextBlock tb_load8;
        internal TextBlock tb_load9;
        internal TextBlock tb_loadA;
        internal TextBlock tb_loadB;
        internal TextBlock tb_loadC;
        internal TextBlock tb_loadD;
        internal TextBlock tb_loadE;
        internal TextBlock tb_loadF;
        /// <summary>
        /// Each tb_rpmN header opens a row of sixteen map cells, giving a 16 by 16 grid.
        /// </summary>
        internal TextBlock tb_rpm0;
        /// <summary>
        /// In tb_mapRC the first hex digit is the row and the second is the column. For example,
        /// tb_map3A sits in the row headed by tb_rpm3 and the column headed by tb_loadA, and is
        /// cell 3×16+10 = 58 when the cells are counted from 0.
        /// </summary>
        internal TextBox tb_map00;
        internal TextBox tb_map01;
        internal TextBox tb_map02;
        internal TextBox tb_map03;
        internal TextBox tb_map04;
        internal TextBox tb_map05;
        internal TextBox tb_map06;
        internal TextBox tb_map07;
        internal TextBox tb_map08;
        internal TextBox tb_map09;
        internal TextBox tb_map0A;
        internal TextBox tb_map0B;
        internal TextBox tb_map0C;
        internal TextBox tb_map0D;
        internal TextBox tb_map0E;
        internal TextBox tb_map0F;
        internal TextBlock tb_rpm1;
        internal TextBox tb_map10;
        internal TextBox tb_map11;
        internal TextBox tb_map12;
        internal TextBox tb_map13;
        internal TextBox tb_map14;
        internal TextBox tb_map15;
        internal TextBox tb_map16;
        internal TextBox tb_map17;
        internal TextBox tb_map18;
        internal TextBox tb_map19;
        internal TextBox tb_map1A;
        internal TextBox tb_map1B;
        internal TextBox tb_map1C;
        internal TextBox tb_map1D;
        internal TextBox tb_map1E;
        internal TextBox tb_map1F;
        internal TextBlock tb_rpm2;
        internal TextBox tb_map20;
        internal TextBox tb_map21;
        internal TextBox tb_map22;
        internal TextBox tb_map23;
        internal TextBox tb_map24;
        internal TextBox tb_map25;
        internal TextBox tb_map26;
        internal TextBox tb_map27;
        internal TextBox tb_map28;
        internal TextBox tb_map29;
        internal TextBox tb_map2A;
        internal TextBox tb_map2B;
        internal TextBox tb_map2C;
        internal TextBox tb_map2D;
        internal TextBox tb_map2E;
        internal TextBox tb_map2F;
        internal TextBlock tb_rpm3;
        internal TextBox tb_map30;
        internal TextBox tb_map31;
        internal TextBox tb_map32;
        internal TextBox tb_map33;
        internal TextBox tb_map34;
        internal TextBox tb_map35;
        internal TextBox tb_map36;
        internal TextBox tb_map37;
        internal TextBox tb_map38;
        internal TextBox tb_map39;
        internal TextBox tb_map3A;
        internal TextBox tb_map3B;
        internal TextBox tb_map3C;
        internal TextBox tb_map3D;
        internal TextBox tb_map3E;
        internal TextBox tb_map3F;
        internal TextBlock tb_rpm4;
        internal TextBox tb_map40;
        internal TextBox tb_map41;
        internal TextBox tb_map42;
        internal TextBox tb_map43;
        internal TextBox tb_map44;
        internal TextBox tb_map45;
        internal TextBox tb_map46;
        internal TextBox tb_map47;
        internal TextBox tb_map48;
        internal TextBox tb_map49;
        internal TextBox tb_map4A;
        internal TextBox tb_map4B;
        internal TextBox tb_map4C;
        internal TextBox tb_map4D;
        internal TextBox tb_map4E;
        internal TextBox tb_map4F;
        internal TextBlock tb_rpm5;
        internal TextBox tb_map50;
        internal TextBox tb_map51;
        internal TextBox tb_map52;
        internal TextBox tb_map53;
        internal TextBox tb_map54;
        internal TextBox tb_map55;
        internal TextBox tb_map56;
        internal TextBox tb_map57;
        internal TextBox tb_map58;
        internal TextBox tb_map59;
        internal TextBox tb_map5A;
        internal TextBox tb_map5B;
        internal TextBox tb_map5C;
        internal TextBox tb_map5D;
        internal TextBox tb_map5E;
        internal TextBox tb_map5F;
        internal TextBlock tb_rpm6;
        internal TextBox tb_map60;
        internal TextBox tb_map61;
        internal TextBox tb_map62;
        internal TextBox tb_map63;
        internal TextBox tb_map64;
        internal TextBox tb_map65;
        internal TextBox tb_map66;
        internal TextBox tb_map67;
        internal TextBox tb_map68;
        internal TextBox tb_map69;
        internal TextBox tb_map6A;
        internal TextBox tb_map6B;
        internal TextBox tb_map6C;
        internal TextBox tb_map6D;
        internal TextBox tb_map6E;
        internal TextBox tb_map6F;
        internal TextBlock tb_rpm7;
        internal TextBox tb_map70;
        internal TextBox tb_map71;
        internal TextBox tb_map72;
        internal TextBox tb_map73;
        internal TextBox tb_map74;
        internal TextBox tb_map75;
        internal TextBox tb_map76;
        internal TextBox tb_map77;
        internal TextBox tb_map78;
        internal TextBox tb_map79;
        internal TextBox tb_map7A;
        internal TextBox tb_map7B;
        internal TextBox tb_map7C;
        internal TextBox tb_map7D;
        internal TextBox tb_map7E;
        internal TextBox tb_map7F;
        internal TextBlock tb_rpm8;
        internal TextBox tb_map80;
        internal TextBox tb_map81;
        internal TextBox tb_map82;
        internal TextBox tb_map83;
        internal TextBox tb_map84;
        internal TextBox tb_map85;
        internal TextBox tb_map86;
        internal TextBox tb_map87;
        internal TextBox tb_map88;
        internal TextBox tb_map89;
        internal TextBox tb_map8A;
        internal TextBox tb_map8B;
        internal TextBox tb_map8C;
        internal TextBox tb_map8D;
        internal TextBox tb_map8E;
        internal TextBox tb_map8F;
        internal TextBlock tb_rpm9;
        internal TextBox tb_map90;
        internal TextBox tb_map91;
        internal TextBox tb_map92;
        internal TextBox tb_map93;
        internal TextBox tb_map94;
        internal TextBox tb_map95;
        internal TextBox tb_map96;
        internal TextBox tb_map97;
        internal TextBox tb_map98;
        internal TextBox tb_map99;
        internal TextBox tb_map9A;
        internal TextBox tb_map9B;
        internal TextBox tb_map9C;
        internal TextBox tb_map9D;
        internal TextBox tb_map9E;
        internal TextBox tb_map9F;
        internal TextBlock tb_rpmA;
        internal TextBox tb_mapA0;
        internal TextBox tb_mapA1;
        internal TextBox tb_mapA2;
        internal TextBox tb_mapA3;
        internal TextBox tb_mapA4;
        internal TextBox tb_mapA5;
        internal TextBox tb_mapA6;
        internal TextBox tb_mapA7;
        internal TextBox tb_mapA8;
        internal TextBox tb_mapA9;
        internal TextBox tb_mapAA;
        internal TextBox tb_mapAB;
        internal TextBox tb_mapAC;
        internal TextBox tb_mapAD;
        internal TextBox tb_mapAE;
        internal TextBox tb_mapAF;
        internal TextBlock tb_rpmB;
        internal TextBox tb_mapB0;
        internal TextBox tb_mapB1;
        internal TextBox tb_mapB2;
        internal TextBox tb_mapB3;
        internal TextBox tb_mapB4;
        internal TextBox tb_mapB5;
        internal TextBox tb_mapB6;
        internal TextBox tb_mapB7;
        internal TextBox tb_mapB8;
        internal TextBox tb_mapB9;
        internal TextBox tb_mapBA;
        internal TextBox tb_mapBB;
        internal TextBox tb_mapBC;
        internal TextBox tb_mapBD;
        internal TextBox tb_mapBE;
        internal TextBox tb_mapBF;
        internal TextBlock tb_rpmC;
        internal TextBox tb_mapC0;
        internal TextBox tb_mapC1;
        internal TextBox tb_mapC2;
        internal TextBox tb_mapC3;
        internal TextBox tb_mapC4;
        internal TextBox tb_mapC5;
        internal TextBox tb_mapC6;
        internal TextBox tb_mapC7;
        internal TextBox tb_mapC8;
        internal TextBox tb_mapC9;
        internal TextBox tb_mapCA;
        internal TextBox tb_mapCB;
        internal TextBox tb_mapCC;
        internal TextBox tb_mapCD;
        internal TextBox tb_mapCE;
        internal TextBox tb_mapCF;
        internal TextBlock tb_rpmD;
        internal TextBox tb_mapD0;
        internal TextBox tb_mapD1;
        internal TextBox tb_mapD2;
        internal TextBox tb_mapD3;
        internal TextBox tb_mapD4;
        internal TextBox tb_mapD5;
        internal TextBox tb_mapD6;
        internal TextBox tb_mapD7;
        internal TextBox tb_mapD8;
        internal TextBox tb_mapD9;
        internal TextBox tb_mapDA;
        internal TextBox tb_mapDB;
        internal TextBox tb_mapDC;
        internal TextBox tb_mapDD;
        internal TextBox tb_mapDE;
        internal TextBox tb_mapDF;
        internal TextBlock tb_rpmE;
        internal TextBox tb_mapE0;
        internal TextBox tb_mapE1;
        internal TextBox tb_mapE2;
        internal TextBox tb_mapE3;
        internal TextBox tb_mapE4;
        internal TextBox tb_mapE5;
        internal TextBox tb_mapE6;
        internal TextBox tb_mapE7;
        internal TextBox tb_mapE8;
        internal TextBox tb_mapE9;
        internal TextBox tb_mapEA;
        internal TextBox tb_mapEB;
        internal TextBox tb_mapEC;
        internal TextBox tb_mapED;
        internal TextBox tb_mapEE;
        internal TextBox tb_mapEF;
        internal TextBlock tb_rpmF;
        internal TextBox tb_mapF0;
        internal TextBox tb_mapF1;
        internal TextBox tb_mapF2;
        internal TextBox tb_mapF3;
        internal TextBox tb_mapF4;
        internal TextBox tb_mapF5;
        internal TextBox tb_mapF6;
        internal TextBox tb_mapF7;
        internal TextBox tb_mapF8;
        internal TextBox tb_mapF9;
        internal TextBox tb_mapFA;
        internal TextBox tb_mapFB;
        internal TextBox tb_mapFC;
        internal TextBox tb_mapFD;
        internal TextBox tb_mapFE;
        /// <summary>
        /// tb_mapFF closes the grid as its 256th cell, row F and column F.
        /// </summary>
        internal TextBox tb_mapFF;
        internal Canvas can_map;
        internal Viewport3D viewport3D;
        internal TextBlock tb_status3;
        internal TextBlock tb_build3;

        // ECUメモリタブ
        internal TabItem tab_ecu_rom;
        internal ComboBox cb_ecu_rom;
        internal Button btn_ecu_rom_read;
        internal Button btn_ecu_rom_save;
        internal RichTextBox rtb_ecu_mem_dump;
        /// <summary>
        /// ScrollBar comes from the imported System.Windows.Controls.Primitives namespace.
        /// </summary>
        internal ScrollBar sc_ecu_rom;
        internal ProgressBar pb_ecu_rom_read;
        internal TextBlock tb_ecu_rom_read_progress;
        /// <summary>
        /// Only the ECU memory tab has a separate title block for its checksum. The TCU memory tab
        /// has a checksum box without one.
        /// </summary>
        internal TextBlock tb_ecu_checksum_title;
        internal TextBox tb_ecu_checksum;
        internal TextBlock tb_status4;
        internal TextBlock tb_build4;

        // TCU診断タブ
        internal TabItem tab_tcu_diag;
        internal Button btn_tcu_diag;
        internal Button btn_tcu_list;
        internal Button btn_tcuromid;
        internal TextBox tb_tcu_rom_id;
        internal TextBox tb_tcu_maker;
        internal TextBox tb_tcu_label;
        internal TextBox tb_tcu_mcu_type;
        internal TextBox tb_tcu_register_year;
        internal TextBox tb_tcu_origin;
        internal TextBox tb_tcu_vehicle_name;
        internal TextBox tb_tcu_type;
        internal TextBox tb_TCU_curr;
        internal Button btn_TCU_curr_clr;
        internal TextBox tb_TCU_prev;
        internal Button btn_TCU_prev_clr;
        internal Button btn_TCU_wr;
        internal TextBlock tb_status5;
        internal TextBlock tb_build5;

        // TCU情報タブ
        internal TabItem tab_tcu_info;
        internal Button btn_tcu_update;
        internal Button btn_tcu_snap;
        internal TextBox tb_tcu_bat;
        internal TextBox tb_tcu_speed1;
        internal TextBox tb_tcu_speed2;
        internal TextBox tb_tcu_rpm;
        internal TextBox tb_tcu_atf_temp;
        internal TextBox tb_tcu_throttle;
        internal TextBox tb_tcu_gear_pos;
        internal TextBox tb_tcu_line_pressure;
        internal TextBox tb_tcu_lock_up;
        internal TextBox tb_tcu_4wd;
        internal TextBox tb_tcu_atmospheric;
        internal TextBox tb_tcu_lever;
        internal TextBox tb_tcu_diff_lock;
        internal TextBox tb_tcu_power_mode;
        internal TextBox tb_tcu_cruise_ctrl;
        internal TextBox tb_tcu_abs;
        internal TextBox tb_tcu_manu;
        internal TextBox tb_tcu_brake;
        internal ComboBox cb_tcu_graph1;
        internal ComboBox cb_tcu_graph2;
        internal ComboBox cb_tcu_graph3;
        internal ComboBox cb_tcu_graph4;
        internal System.Windows.Controls.Image img_tcu;
        internal TextBlock tb_status6;
        internal TextBlock tb_build6;

        // TCUメモリタブ
        internal TabItem tab_tcu_rom;
        internal ComboBox cb_tcu_rom;
        internal Button btn_tcu_rom_read;
        internal Button btn_tcu_rom_save;
        /// <summary>
        /// The TCU memory tab has a load button in addition to read and save, which the ECU and CC
        /// memory tabs lack.
        /// </summary>
        internal Button btn_tcu_rom_load;
        internal RichTextBox rtb_tcu_mem_dump;
        internal ScrollBar sc_tcu_rom;
        internal ProgressBar pb_tcu_rom_read;
        internal TextBlock tb_tcu_rom_read_progress;
        internal TextBox tb_tcu_checksum;
        internal TextBlock tb_status7;
        internal TextBlock tb_build7;

        // エアコン診断タブ
        internal TabItem tab_ac_diag;
        internal Button btn_ac_diag;
        internal Button btn_ac_list;
        internal TextBox tb_ac_prev;
        internal Button btn_ac_prev_clr;
        /// <summary>
        /// Status and build block suffixes do not follow tab order. The AC diagnosis tab uses 15,
        /// the 4WS diagnosis tab 12 and the 4WS measurement tab 11.
        /// </summary>
        internal TextBlock tb_status15;
        internal TextBlock tb_build15;

        // エアコン計測値タブ
        internal TabItem tab_ac_info;
        internal Button btn_ac_update;
        internal Button btn_ac_snap;
        internal TextBox tb_ac01;
        internal TextBox tb_ac02;
        internal TextBox tb_ac03;
        internal TextBox tb_ac04;
        internal TextBox tb_ac05;
        internal TextBox tb_ac06;
        internal TextBox tb_ac11;
        internal TextBox tb_ac12;
        internal TextBox tb_ac13;
        internal TextBox tb_ac14;
        internal TextBox tb_ac15;
        internal TextBox tb_ac16;
        internal TextBox tb_ac21;
        internal TextBox tb_ac22;
        internal TextBox tb_ac23;
        internal TextBox tb_ac24;
        internal TextBox tb_ac25;
        internal TextBox tb_ac26;
        internal ComboBox cb_ac_graph1;
        internal ComboBox cb_ac_graph2;
        internal ComboBox cb_ac_graph3;
        internal ComboBox cb_ac_graph4;
        internal System.Windows.Controls.Image img_ac;
        internal TextBlock tb_status8;
        internal TextBlock tb_build8;

        // CC診断/計測値タブ
        internal TabItem tab_cc_info;
        internal Button btn_cc_update;
        internal Button btn_cc_snap;
        internal TextBox tb_cc01;
        internal TextBox tb_cc02;
        internal TextBox tb_cc03;
        internal TextBox tb_cc04;
        internal TextBox tb_cc05;
        internal TextBox tb_cc11;
        internal TextBox tb_cc12;
        internal TextBox tb_cc13;
        internal TextBox tb_cc14;
        internal TextBox tb_cc15;
        internal TextBox tb_cc21;
        internal ComboBox cb_cc_graph1;
        internal ComboBox cb_cc_graph2;
        internal ComboBox cb_cc_graph3;
        internal ComboBox cb_cc_graph4;
        internal System.Windows.Controls.Image img_cc;
        internal TextBlock tb_status9;
        internal TextBlock tb_build9;

        // CCメモリタブ
        internal TabItem tab_cc_mem;
        /// <summary>
        /// The CC memory tab has no scroll bar and no checksum box, unlike the ECU and TCU memory
        /// tabs.
        /// </summary>
        internal ComboBox cb_cc_rom;
        internal Button btn_cc_rom_read;
        internal Button btn_cc_rom_save;
        internal RichTextBox rtb_cc_mem_dump;
        internal ProgressBar pb_cc_rom_read;
        internal TextBlock tb_cc_rom_read_progress;
        internal TextBlock tb_status10;
        internal TextBlock tb_build10;

        // 4WS診断タブ
        internal TabItem tab_4ws_diag;
        internal Button btn_4ws_diag;
        internal Button btn_4ws_list;
        internal TextBox tb_4ws_curr;
        internal TextBox tb_4ws_prev;
        internal Button btn_4ws_prev_clr;
        internal TextBlock tb_status12;
        internal TextBlock tb_build12;

        // 4WS計測値タブ
        internal TabItem tab_4ws_info;
        internal Button btn_4ws_update;
        internal Button btn_4ws_snap;
        internal TextBox tb_4ws01;
        internal TextBox tb_4ws02;
        internal TextBox tb_4ws03;
        internal TextBox tb_4ws04;
        internal TextBox tb_4ws05;
        internal TextBox tb_4ws11;
        internal TextBox tb_4ws12;
        internal TextBox tb_4ws13;
        internal TextBox tb_4ws14;
        internal TextBox tb_4ws15;
        internal TextBox tb_4ws21;
        internal TextBox tb_4ws22;
        internal TextBox tb_4ws23;
        internal ComboBox cb_4ws_graph1;
        internal ComboBox cb_4ws_graph2;
        internal ComboBox cb_4ws_graph3;
        internal ComboBox cb_4ws_graph4;
        internal System.Windows.Controls.Image img_4ws;
        internal TextBlock tb_status11;
        internal TextBlock tb_build11;

        // 4WSメモリタブ
        internal TabItem tab_4ws_mem;
        internal Button btn_4ws_mem_read;
        internal Button btn_4ws_mem_save;
        internal Button btn_4ws_mem_load;
        internal RichTextBox rtb_4ws_mem_dump;
        /// <summary>
        /// The 4WS memory tab has no region combo box, which fits its single region index
        /// CB_4WS_RAM.
        /// </summary>
        internal ScrollBar sc_4ws_mem;
        internal ProgressBar pb_4ws_mem_read;
        internal TextBlock tb_4ws_mem_read_progress;
        internal TextBlock tb_status13;
        internal TextBlock tb_build13;

        // 情報タブ
        internal TabItem tab_info;
        /// <summary>
        /// The information tab has a build block but no tb_status14. That leaves fourteen status
        /// blocks and fifteen build blocks in total.
        /// </summary>
        internal TextBlock tb_build14;
        /// <summary>
        /// Hyperlink comes from System.Windows.Documents and is a content element, not a control.
        /// Outside a navigation host, setting NavigateUri alone opens nothing, so its
        /// RequestNavigate or Click event has to be handled.
        /// </summary>
        internal Hyperlink hyp_url;
        #endregion
    }
}
