using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using FTD2XX_NET;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private FTDI m_Ftdi = new FTDI();                  // USBケーブル(FTDI)
        private object lockObject = new object();          // ケーブルアクセスの排他
        private bool isComOpened = false;                  // ケーブル接続中
        private bool isClosing = false;                    // 終了中(全スレッドを止める)
        private bool isSVX = false;                        // ECU診断でSVXと確認した
        private int tabIndex = TAB_DIAG;                   // 選択中のタブ
        private string comPortName = "";                   // 接続中のCOMポート名
        private List<uint> comIndexes = new List<uint>();  // cb_com_chの項目ごとのデバイス番号
        private SolidColorBrush b_green = new SolidColorBrush(Color.FromRgb(0x90, 0xEE, 0x90));   // 読めたバイト
        private SolidColorBrush b_gray = new SolidColorBrush(Color.FromRgb(0xC0, 0xC0, 0xC0));    // 読めなかったバイト

        public MainWindow()
        {
            InitializeComponent();

            init_ecu_diag_tab();
            init_ecu_info_tab();
            init_ecu_map_tab();
            init_ecu_rom_tab();
            init_tcu_diag_tab();
            init_tcu_info_tab();
            init_tcu_rom_tab();
            init_ac_diag_tab();
            init_ac_info_tab();
            init_cc_info_tab();
            init_cc_rom_tab();
            init_4ws_diag_tab();
            init_4ws_info_tab();
            init_4ws_mem_tab();

            string build = "Build " + Assembly.GetExecutingAssembly().GetName().Version;
            foreach (TextBlock tb in new TextBlock[] { tb_build, tb_build2, tb_build3, tb_build4, tb_build5, tb_build6, tb_build7, tb_build8,
                                                       tb_build9, tb_build10, tb_build11, tb_build12, tb_build13, tb_build14, tb_build15 })
            {
                tb.Text = build;
            }

            disable_all_items();

            th_com_port_check = new Thread(thread_com_port_check);
            th_com_port_check.Priority = ThreadPriority.BelowNormal;
            th_com_port_check.Start();
        }

        private void enable_all_items()
        {
            enable_ecu_diag_items();
            enable_ecu_info_items();
            enable_ecu_rom_items();
            enable_tcu_diag_items();
            enable_tcu_info_items();
            enable_tcu_rom_items();
            enable_ac_diag_items();
            enable_ac_info_items();
            enable_cc_info_items();
            enable_cc_rom_items();
            enable_4ws_diag_items();
            enable_4ws_info_items();
            enable_4ws_mem_items();
        }

        private void disable_all_items()
        {
            disable_ecu_diag_items();
            disable_ecu_info_items();
            disable_ecu_rom_items();
            disable_tcu_diag_items();
            disable_tcu_info_items();
            disable_tcu_rom_items();
            disable_ac_diag_items();
            disable_ac_info_items();
            disable_cc_info_items();
            disable_cc_rom_items();
            disable_4ws_diag_items();
            disable_4ws_info_items();
            disable_4ws_mem_items();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            isClosing = true;
            close_com_port();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // コンボボックスのSelectionChangedもここへ来るので、タブの切り替えだけを扱う
            if (e.OriginalSource != TabControl) return;
            tabIndex = TabControl.SelectedIndex;
            if (tabIndex == TAB_CC)
            {
                cc_info_tab_selected();
            }
        }

        public void DoEvents()
        {
            if (!Dispatcher.CheckAccess()) return;
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { frame.Continue = false; }));
            Dispatcher.PushFrame(frame);
        }

        public void showStatus(string str)
        {
            statusStr = str;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { showStatus(str); }));
                return;
            }
            foreach (TextBlock tb in new TextBlock[] { tb_status, tb_status2, tb_status3, tb_status4, tb_status5, tb_status6, tb_status7, tb_status8,
                                                       tb_status9, tb_status10, tb_status11, tb_status12, tb_status13, tb_status15 })
            {
                tb.Text = statusStr;
            }
        }

        private void inhibit_KeyDown(object sender, KeyEventArgs e)
        {
            ((TextBox)sender).IsReadOnly = true;
            e.Handled = true;
        }

        private void RequestNavigate_url(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // ケーブル接続

        private void cb_com_ch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cb_com_ch.SelectedIndex < 0) return;
            string name = cb_com_ch.SelectedItem.ToString();
            if (isComOpened && name == comPortName) return;

            close_com_port();
            lock (lockObject)
            {
                if (m_Ftdi.OpenByIndex(comIndexes[cb_com_ch.SelectedIndex]) == FTDI.FT_STATUS.FT_OK)
                {
                    m_Ftdi.SetBaudRate(1923);
                    m_Ftdi.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_EVEN);
                    m_Ftdi.SetTimeouts(50, 50);
                    comPortName = name;
                    isComOpened = true;
                }
            }
            if (isComOpened)
            {
                enable_all_items();
                showStatus(string.Format(Properties.Resources.fmt_com_opened, name));
            }
            else
            {
                showStatus(string.Format(Properties.Resources.fmt_cannot_open, name));
            }
        }

        private void close_com_port()
        {
            if (!isComOpened) return;
            lock (lockObject)
            {
                isComOpened = false;
                m_Ftdi.Close();
            }
            comPortName = "";
            disable_all_items();
        }

        private void thread_com_port_check()
        {
            FTDI probe = new FTDI();
            uint count = uint.MaxValue;
            try
            {
                while (!isClosing)
                {
                    // 接続中のケーブルが抜かれたら切断する
                    if (isComOpened)
                    {
                        uint rxSize = 0;
                        FTDI.FT_STATUS status = FTDI.FT_STATUS.FT_OK;
                        lock (lockObject)
                        {
                            if (isComOpened) status = m_Ftdi.GetRxBytesAvailable(ref rxSize);
                        }
                        if (status != FTDI.FT_STATUS.FT_OK)
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                close_com_port();
                                showStatus(Properties.Resources.str_com_lost);
                            }));
                        }
                    }

                    // ケーブルの数が変わったら一覧を作り直す
                    uint n = 0;
                    if (probe.GetNumberOfDevices(ref n) == FTDI.FT_STATUS.FT_OK && n != count)
                    {
                        count = n;
                        List<string> names = new List<string>();
                        List<uint> indexes = new List<uint>();
                        for (uint i = 0; i < n; i++)
                        {
                            string name = "";
                            if (probe.OpenByIndex(i) == FTDI.FT_STATUS.FT_OK)
                            {
                                probe.GetCOMPort(out name);
                                probe.Close();
                            }
                            else if (isComOpened && !names.Contains(comPortName))
                            {
                                name = comPortName;     // 接続中のケーブルは開けない
                            }
                            if (name.Length > 0)
                            {
                                names.Add(name);
                                indexes.Add(i);
                            }
                        }
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            comIndexes = indexes;
                            cb_com_ch.Items.Clear();
                            foreach (string name in names)
                            {
                                cb_com_ch.Items.Add(name);
                            }
                            if (isComOpened)
                            {
                                cb_com_ch.SelectedItem = comPortName;
                            }
                        }));
                    }
                    Thread.Sleep(1000);
                }
            }
            catch (DllNotFoundException)
            {
                showStatus(Properties.Resources.str_no_driver);
            }
        }

        private bool ftdiWrite(byte[] data, int length)
        {
            uint written = 0;
            return m_Ftdi.Write(data, length, ref written) == FTDI.FT_STATUS.FT_OK && written == length;
        }

        private int ftdiGetChar()
        {
            uint rxSize = 0;
            if (m_Ftdi.GetRxBytesAvailable(ref rxSize) != FTDI.FT_STATUS.FT_OK || rxSize == 0) return -1;
            byte[] rx = new byte[1];
            uint readSize = 0;
            if (m_Ftdi.Read(rx, 1, ref readSize) != FTDI.FT_STATUS.FT_OK || readSize != 1) return -1;
            return rx[0];
        }

        private void flush_com_read()
        {
            m_Ftdi.Purge(FTDI.FT_PURGE.FT_PURGE_RX);
        }
    }
}
