/*
 * Reads a block of device memory over an FTDI serial link on a polling background thread, saves
 * and loads that buffer as a .bin file, and drives an AC diagnosis tab. The tab reads and clears
 * trouble-code bytes 18 to 20, reads parameter bytes for display, and plots sampled values. Device
 * access runs through readACMem and writeACMem, which hold lockObject around each exchange. The UI
 * and the worker share the flags is4wsMemReadRun, isComOpened and isClosing. The init methods must
 * fill errACStr, acParamStr and acGraphIndex before the handlers that index them run.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using FTD2XX_NET;
using System.Windows.Forms;
using System.Windows.Threading;  // for Dispatcher 
using Microsoft.Win32;
using Color = System.Windows.Media.Color;

namespace SelectMonitor_for_Windows
{
   /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Worker loop for the memory read. When a run is requested and the port is open, it reads
        /// from fwsMemTop[read4wsMemKind] through top plus fwsMemSize minus one. It skips addresses
        /// already marked valid or failed, so a repeated run only fills the gaps. A run ends at the
        /// last address, at the first failed read, when the button clears the flag, or when the
        /// port closes.
        /// </summary>
        private void thread_4ws_mem_read()
        {
            // Idle passes sleep 100 ms while the port is open and 1000 ms while it is closed, so
            // the flag checks stay cheap.
            while (!isClosing)
            {
                if (isComOpened)
                {
                    if (is4wsMemReadRun)
                    {
                        // Example: a top of 0x1000 and a size of 0x100 give addresses 0x1000
                        // through 0x10FF inclusive.
                        int startAddr = fwsMemTop[read4wsMemKind];
                        int lastAddr = startAddr + fwsMemSize[read4wsMemKind] - 1;

                        // This runs off the UI thread, so controls are only touched through the
                        // Dispatcher.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { pb_4ws_mem_read.Value = 0.0; tb_4ws_mem_read_progress.Text = pb_4ws_mem_read.Value.ToString() + "%"; }));
                        DoEvents();

                        int addr = startAddr;

                        do
                        {
                            byte val = 0;
                            // A failed address is never retried within one run, nor in later runs,
                            // while its failed flag stays set.
                            if ((read_4ws_mem_valid[addr] != true) && (read_4ws_mem_failed[addr] != true))
                            {
                                if (read4WSMem(addr, out val))
                                {
                                    read_4ws_mem[addr] = val;
                                    read_4ws_mem_valid[addr] = true;
                                    // The pre-increment moves to the next address and refreshes
                                    // the dump once per 16 addresses. Example with start 0x1000
                                    // and end 0x10FF: after 0x40 bytes, progress is 64*100/256 =
                                    // 25. The lambda captures addr itself, so it uses the value
                                    // current when the dispatcher runs it.
                                    if ((++addr & 0x0F) == 0)
                                    {
                                        update4wsMemDump();
                                        update_4ws_dump_pos(addr);
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { pb_4ws_mem_read.Value = (addr - startAddr) * 100 / (lastAddr + 1 - startAddr); }));
                                    }
                                    else if (addr > lastAddr)
                                    {
                                        // This branch covers a range whose end is not 16-aligned,
                                        // so the last partial line still gets drawn. An aligned
                                        // end is handled above, where the formula reaches exactly
                                        // 100.
                                        update4wsMemDump();
                                        update_4ws_dump_pos(addr);
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { pb_4ws_mem_read.Value = 100; tb_4ws_mem_read_progress.Text = pb_4ws_mem_read.Value.ToString() + "%"; }));
                                    }
                                    DoEvents();
                                }
                                else
                                {
                                    // Marking the address failed before breaking means the next
                                    // run steps over it and continues past it.
                                    read_4ws_mem_failed[addr] = true;
                                    showStatus(Properties.Resources.str_read_fail);
                                    break;
                                }
                            }
                            else
                            {
                                // Skipped addresses advance without any device traffic or dump
                                // refresh.
                                ++addr;
                            }
                        } while ((addr <= lastAddr) && is4wsMemReadRun && isComOpened);
                        // Clearing the flag returns the loop to idle and restores the button,
                        // which the abort path disabled.
                        is4wsMemReadRun = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { btn_4ws_mem_read.Content = Properties.Resources.btn_4ws_mem_read; btn_4ws_mem_read.IsEnabled = true; }));
                        DoEvents();
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    if (is4wsMemReadRun)
                    {
                        // The port went away while a run was pending, so the run is cancelled and
                        // the button restored.
                        is4wsMemReadRun = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { btn_4ws_mem_read.Content = Properties.Resources.btn_4ws_mem_read; btn_4ws_mem_read.IsEnabled = true;}));
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Toggles the run flag that the worker thread polls. On abort the button stays disabled
        /// until the worker notices the cleared flag and re-enables it, so a new run cannot start
        /// while the old loop is still inside a read.
        /// </summary>
        private void btn_4ws_mem_read_Click(object sender, RoutedEventArgs e)
        {
            if (!is4wsMemReadRun)
            {
                btn_4ws_mem_read.Content = Properties.Resources.btn_abort;
                is4wsMemReadRun = true;
            }
            else
            {
                btn_4ws_mem_read.IsEnabled = false;
                is4wsMemReadRun = false;
            }
        }

        private void btn_4ws_mem_save_Click(object sender, RoutedEventArgs e)
        {
            // The dialog runs with CheckFileExists off, so a new file name can be typed. The
            // chosen name is then opened with FileMode.Create, which truncates an existing file.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.FileName = "";
            dlg.Title = Properties.Resources.str_save_filename;
            dlg.Filter = "bin files |*.bin";
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String path = Path.GetDirectoryName(dlg.FileName);
                String shortname = Path.GetFileName(dlg.FileName);
                FileStream fs = null;
                try
                {
                    fs = new FileStream(path + "\\" + shortname, FileMode.Create, FileAccess.Write); 
                    // The whole buffer is written regardless of the valid and failed flags. Unread
                    // addresses hold whatever the buffer last contained.
                    fs.Write(read_4ws_mem, 0, read_4ws_mem.Length);
                }
                catch (Exception)
                {
                    // Any open or write error is reported by file name only. The finally block
                    // still disposes a stream that did open.
                    if (tb_status != null)
                    {
                        showStatus(string.Format(Properties.Resources.fmt_cannot_open, shortname));
                    }
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the memory buffer with a file's contents and redraws the dump. The valid and
        /// failed flags are left as they are.
        /// </summary>
        private void btn_4ws_mem_load_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.FileName = "";
            dlg.Title = Properties.Resources.str_load_filename;
            dlg.Filter = "bin files |*.bin";
            dlg.RestoreDirectory = true;
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String path = Path.GetDirectoryName(dlg.FileName);
                String shortname = Path.GetFileName(dlg.FileName);
                FileStream fs = null;
                try
                {
                    // If opening throws, the clear below never runs, so the buffer keeps its old
                    // contents.
                    fs = new FileStream(path + "\\" + shortname, FileMode.Open, FileAccess.Read);
                    // Clearing first means bytes past the data that Read fills stay zero, for
                    // example when the file is shorter than the buffer.
                    Array.Clear(read_4ws_mem, 0, read_4ws_mem.Length);
                    fs.Read(read_4ws_mem, 0, read_4ws_mem.Length);
                    update4wsMemDump();
                }
                catch (Exception)
                {
                    if (tb_status != null)
                    {
                        showStatus(string.Format(Properties.Resources.fmt_cannot_open, shortname));
                    }
                }
                finally
                {
                    if (fs != null) fs.Dispose();
                }
            }
        }
        /// <summary>
        /// Fills errACStr in the index order that readACTroubleCode pairs with errACPrevAddr and
        /// errACBit. Entries 12 and 13 share one text, as do 14 and 15, so those two bit pairs
        /// report the same message.
        /// </summary>
        private void init_ac_diag_tab()
        {
            errACStr[0] = Properties.Resources.tb_ac_trouble_11;
            errACStr[1] = Properties.Resources.tb_ac_trouble_12;
            errACStr[2] = Properties.Resources.tb_ac_trouble_13;
            errACStr[3] = Properties.Resources.tb_ac_trouble_14;
            errACStr[4] = Properties.Resources.tb_ac_trouble_15;
            errACStr[5] = Properties.Resources.tb_ac_trouble_16;
            errACStr[6] = Properties.Resources.tb_ac_trouble_21;
            errACStr[7] = Properties.Resources.tb_ac_trouble_22;
            errACStr[8] = Properties.Resources.tb_ac_trouble_23;
            errACStr[9] = Properties.Resources.tb_ac_trouble_24;
            errACStr[10] = Properties.Resources.tb_ac_trouble_25;
            errACStr[11] = Properties.Resources.tb_ac_trouble_26;
            errACStr[12] = Properties.Resources.tb_ac_trouble_31;
            errACStr[13] = Properties.Resources.tb_ac_trouble_31;
            errACStr[14] = Properties.Resources.tb_ac_trouble_32;
            errACStr[15] = Properties.Resources.tb_ac_trouble_32;
            errACStr[16] = Properties.Resources.tb_ac_trouble_33;
            errACStr[17] = Properties.Resources.tb_ac_trouble_34;
            errACStr[18] = Properties.Resources.tb_ac_trouble_35;
        }

        /// <summary>
        /// Enables the diagnosis and clear buttons together; disable_ac_diag_items below is its
        /// mirror.
        /// </summary>
        private void enable_ac_diag_items()
        {
            btn_ac_diag.IsEnabled = true;
            btn_ac_prev_clr.IsEnabled = true; 
        }

        private void disable_ac_diag_items()
        {
            btn_ac_diag.IsEnabled = false;
            btn_ac_prev_clr.IsEnabled = false; 
        }

        /// <summary>
        /// Reads trouble bytes 18, 19 and 20 with double-checked reads and lists the message for
        /// every set bit. Each read is attempted only if the previous one succeeded. After a
        /// failure, the later bytes keep their old ac_mem values and are still decoded.
        /// </summary>
        private void readACTroubleCode()
        {
            if (!isSVX) return;
            byte val = 0;
            if (readACMem(18, out val, true))
            {
                ac_mem[18] = val;
                if (readACMem(19, out val, true))
                {
                    ac_mem[19] = val;
                    if (readACMem(20, out val, true))
                    {
                        ac_mem[20] = val;
                    }
                }
            }
            // Prints byte 20 first, then 19, then 18. Example: ac_mem[18]=0x01, [19]=0x00,
            // [20]=0x80 gives "800001".
            tb_ac_prev.Text = string.Format("{2:X2}{1:X2}{0:X2}\n", ac_mem[18], ac_mem[19], ac_mem[20]);
            bool isTrouble = false;
            // Entry k tests bit errACBit[k] of byte ac_mem[errACPrevAddr[k]] and appends
            // errACStr[k] when that bit is set.
            for (int k = 0; k < errACPrevAddr.Length; k++)
            {
                if ((ac_mem[errACPrevAddr[k]] & (1 << errACBit[k])) != 0)
                {
                    tb_ac_prev.Text = tb_ac_prev.Text + errACStr[k] + "\n";
                    isTrouble = true;
                }
            }
            if (!isTrouble)
            {
                // With no bit set, the text is replaced outright, so the hex line above is not
                // shown.
                tb_ac_prev.Text = Properties.Resources.str_no_trouble_code + "\n";
            }
        }

        private void btn_ac_diag_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled and DoEvents lets it repaint before the blocking serial reads
            // start.
            btn_ac_diag.IsEnabled = false;
            DoEvents();
            if (isSVX)
            {
                readACTroubleCode();
            }
            btn_ac_diag.IsEnabled = true;
        }

        private void btn_ac_list_Click(object sender, RoutedEventArgs e)
        {
            TroubleCodeDialog_ac dlg = new TroubleCodeDialog_ac();
            dlg.ShowDialog();
        }

        /// <summary>
        /// Writes zero to each of bytes 18 to 20 that is currently nonzero in ac_mem. Once a write
        /// fails, ret stays false and the remaining bytes are not written.
        /// </summary>
        private void btn_ac_prev_clr_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX) return;
            btn_ac_diag.IsEnabled = false;
            bool ret = true;
            for (int k = 0; k < 3; k++)
            {
                if (ret && ac_mem[18 + k] != 0)
                {
                    // ac_mem is zeroed only for a byte whose write succeeded, so the cache keeps
                    // matching what the device accepted.
                    ret = writeACMem(18 + k, 0);
                    if (ret)
                    {
                        ac_mem[18 + k] = 0;
                    }
                }
            }
            // The display is cleared only when every needed write succeeded; after a failure the
            // old text stays.
            if (ret) tb_ac_prev.Text = "";
            btn_ac_diag.IsEnabled = true;
        }

        /// <summary>
        /// Sends the 8-byte frame 0x89, address high, address low, 0x00, twice. It then scans the
        /// reply with a sliding window. With bDoubleCheck it needs six bytes forming two identical
        /// triples of address high, address low and value. Without it, one triple suffices. Example
        /// for address 0x0123: it sends 89 01 23 00 89 01 23 00, and the reply 01 23 5A 01 23 5A
        /// yields 0x5A. Returns false when the port is closed or retries run out.
        /// </summary>
        private bool readACMemCore(int addr, out byte val, bool bDoubleCheck)
        {
            bool bSucc = false;
            val = 0;

            if (!isComOpened) return false;

            // sendStop and flush_com_read run before the frame goes out. The window below then
            // tolerates stray leading bytes by shifting until the address echo lines up.
            sendStop();
            flush_com_read();

            byte[] cmd = { 0x89, (byte)((addr >> 8) & 0xff), (byte)(addr & 0xff), 0x00,
                                0x89, (byte)((addr >> 8) & 0xff), (byte)(addr & 0xff), 0x00 };

            ftdiWrite(cmd, cmd.Length);

            byte[] code = new byte[6];
            // tick counts 1 ms idle sleeps. The first wait allows CMD_TIMEOUT per sent byte plus
            // 10; after each received byte only CMD_TIMEOUT is allowed.
            int tick = CMD_TIMEOUT * cmd.Length + 10;
            int retry = CMD_RETRY;
            int cnt_try = 0;

            int kCode = 0;
            while (kCode < 6)
            {
                int c = ftdiGetChar();
                if (c >= 0)
                {
                    code[kCode++] = (byte)c;
                    tick = CMD_TIMEOUT;
                    if (bDoubleCheck)
                    {
                        if (kCode == 6)
                        {
                            // Both address echoes must match the request and both value bytes must
                            // agree; otherwise the window slides by one byte.
                            if (code[0] == cmd[1] && code[1] == cmd[2] && code[3] == cmd[1] && code[4] == cmd[2] && code[2] == code[5])
                            {
                                val = code[2];
                                bSucc = true;
                                break;
                            }
                            // Shifting left drops the oldest byte and keeps five, so the next
                            // received byte completes a new six-byte candidate.
                            code[0] = code[1];
                            code[1] = code[2];
                            code[2] = code[3];
                            code[3] = code[4];
                            code[4] = code[5];
                            code[5] = 0;
                            kCode--;
                            // After 31 mismatched windows the frame is resent. Mismatch retries
                            // and timeout retries draw on the same CMD_RETRY budget.
                            if (++cnt_try > 30)
                            {
                                if (--retry <= 0)
                                {
                                    // This early return, like the other failure returns, leaves
                                    // before the closing sendStop.
                                    return false;
                                }
                                cnt_try = 0;
                                ftdiWrite(cmd, cmd.Length);  // retransmit
                            }
                        }
                    }
                    else
                    {
                        // Single-check mode accepts the first triple whose first two bytes echo
                        // the address.
                        if (kCode == 3)
                        {
                            if (code[0] == cmd[1] && code[1] == cmd[2])
                            {
                                val = code[2];
                                bSucc = true;
                                break;
                            }
                            code[0] = code[1];
                            code[1] = code[2];
                            code[2] = 0;
                            kCode--;
                            if (++cnt_try > 30)
                            {
                                if (--retry <= 0)
                                {
                                    return false;
                                }
                                cnt_try = 0;
                                ftdiWrite(cmd, cmd.Length);  // retransmit
                            }
                        }
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    Thread.Sleep(1);
                    // No byte arrived for the whole tick budget, so the frame is resent with a
                    // budget of CMD_TIMEOUT per byte and no extra 10.
                    if (--tick <= 0)
                    {
                        if (--retry <= 0)
                        {
                            return false;
                        }
                        else
                        {
                            tick = CMD_TIMEOUT * cmd.Length;
                            ftdiWrite(cmd, cmd.Length);  // retransmit
                        }
                    }
                }
            }
            sendStop();
            return bSucc;
        }


        /// <summary>
        /// Wraps readACMemCore in lockObject so that two callers cannot interleave frames and
        /// replies on the shared link.
        /// </summary>
        private bool readACMem(int addr, out byte val, bool bDoubleCheck)
        {
            bool bSucc = false;
            val = 0;
            
            lock (lockObject)
            {
                bSucc = readACMemCore(addr, out val, bDoubleCheck);
            }
            return bSucc;
        }

        /// <summary>
        /// Sends a 16-byte frame: two read frames (0x89, address, 0x00) followed by two write
        /// frames (0xAA, address, value). Example for address 0x0012 and value 0: 89 00 12 00 89 00
        /// 12 00 AA 00 12 00 AA 00 12 00. It succeeds after two reply triples whose first two bytes
        /// echo the address; the third byte of each triple is not compared.
        /// </summary>
        private bool writeACMemCore(int addr, byte val)
        {
            if (!isComOpened) return false;

            sendStop();
            flush_com_read();

            byte[] cmd = new byte[16] ;
            for (int k = 0; k < 2; k++)
            {
                cmd[k * 4] = 0x89;
                cmd[k * 4 + 1] = (byte)((addr >> 8) & 0xff);
                cmd[k * 4 + 2] = (byte)(addr & 0xff);
                cmd[k * 4 + 3] = 0x00;
            }
            for (int k = 2; k < 4; k++)
            {
                cmd[k * 4] = 0xAA;
                cmd[k * 4 + 1] = (byte)((addr >> 8) & 0xff);
                cmd[k * 4 + 2] = (byte)(addr & 0xff);
                cmd[k * 4 + 3] = val;
            }
            // Only this first send has its result checked; the retransmissions below ignore it.
            if (!ftdiWrite(cmd, cmd.Length))
            {
                return false;
            }

            byte[] code = new byte[3];
            int kCode = 0;
            // Here the first wait allows CMD_TIMEOUT per sent byte without the extra 10, and each
            // received byte resets the wait to that plus 10.
            int tick = CMD_TIMEOUT * cmd.Length;
            int retry = CMD_RETRY;
            int cnt_try = 0;
            bool wrote = false;

            while (kCode < code.Length)
            {
                int c = ftdiGetChar();
                if (c >= 0)
                {
                    code[kCode++] = (byte)c;
                    tick = CMD_TIMEOUT * cmd.Length + 10;
                    if (kCode == code.Length)
                    {
                        if (code[0] == cmd[1] && code[1] == cmd[2])
                        {
                            // The first matching triple sets wrote and restarts the window; the
                            // second ends the loop. wrote survives a retransmit, so after one only
                            // a single further match is needed.
                            if (wrote) break;
                            wrote = true;
                            kCode = 0;
                        }
                        else
                        {
                            // On a mismatch the window slides by one byte, as in the read routine.
                            // 31 mismatches trigger a resend of all 16 bytes.
                            code[0] = code[1];
                            code[1] = code[2];
                            code[2] = 0;
                            kCode--;
                            if (++cnt_try > 30)
                            {
                                if (--retry <= 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    cnt_try = 0;
                                    ftdiWrite(cmd, cmd.Length);  // retransmit
                                }
                            }
                        }
                    }
                    Thread.Sleep(1);
                }
                else
                {
                    Thread.Sleep(1);
                    if (--tick <= 0)
                    {
                        if (--retry <= 0)
                        {
                            return false;
                        }
                        ftdiWrite(cmd, cmd.Length);  // retransmit
                        tick = CMD_TIMEOUT * cmd.Length;
                    }
                }
            }
            sendStop();
            return true;
        }

        /// <summary>
        /// Holds lockObject for the whole write exchange, the same lock readACMem takes.
        /// </summary>
        private bool writeACMem(int addr, byte val)
        {
            bool bSucc = false;

            lock (lockObject)
            {
                bSucc = writeACMemCore(addr, val);
            }

            return bSucc;
        }

        /// <summary>
        /// Fills the parameter labels and builds the four graph selectors. Each selector gets "-"
        /// first, then every parameter whose acParamUnitStr is non-empty. acGraphIndex maps
        /// selector position to parameter index, with position 0 mapped to -1. Example: if only
        /// parameter 2 had an empty unit, position 3 would map to parameter 3. Then it clears the
        /// graph and starts the scan and graph threads.
        /// </summary>
        private void init_ac_info_tab()
        {
            acParamStr[0] = Properties.Resources.tb_preset_temp;
            acParamStr[1] = Properties.Resources.tb_outside_temp;
            acParamStr[2] = Properties.Resources.tb_room_temp;
            acParamStr[3] = Properties.Resources.tb_amb_temp;
            acParamStr[4] = Properties.Resources.tb_refrigerant_temp;
            acParamStr[5] = Properties.Resources.tb_solar_temp;
            acParamStr[6] = Properties.Resources.tb_wind_temp;
            acParamStr[7] = Properties.Resources.tb_coolant_temp;
            acParamStr[8] = Properties.Resources.tb_amr_target;
            acParamStr[9] = Properties.Resources.tb_amr_actual;
            acParamStr[10] = Properties.Resources.tb_outlet_target;
            acParamStr[11] = Properties.Resources.tb_outlet_actual;
            acParamStr[12] = Properties.Resources.tb_blower_voltage;
            acParamStr[13] = Properties.Resources.tb_inlet;
            acParamStr[14] = Properties.Resources.tb_solenoid_curr;
            acParamStr[15] = Properties.Resources.tb_egi_to_ac;
            acParamStr[16] = Properties.Resources.tb_ac_switches;
            acParamStr[17] = Properties.Resources.tb_diagnosis;

            // Clearing rebuilds the lists from scratch, so repeated calls do not duplicate
            // entries.
            cb_ac_graph1.Items.Clear();
            cb_ac_graph2.Items.Clear();
            cb_ac_graph3.Items.Clear();
            cb_ac_graph4.Items.Clear();

            cb_ac_graph1.Items.Add("-");
            cb_ac_graph2.Items.Add("-");
            cb_ac_graph3.Items.Add("-");
            cb_ac_graph4.Items.Add("-");

            acGraphIndex[0] = -1;
            int kAC = 1;
            for (int k = 0; k < acParamStr.Length; k++)
            {
                if (acParamUnitStr[k].Length > 0)
                {
                    cb_ac_graph1.Items.Add(acParamStr[k]);
                    cb_ac_graph2.Items.Add(acParamStr[k]);
                    cb_ac_graph3.Items.Add(acParamStr[k]);
                    cb_ac_graph4.Items.Add(acParamStr[k]);
                    acGraphIndex[kAC++] = k;
                }
            }

            img_ac.Source = bmp_ac_graph;
            clearACGraph();

            // With nothing selected after the rebuild, SelectedIndex is -1, so each slot gets -2.
            // The ">= 0" tests in drawACGraph treat that the same as no item.
            acItemIndex[0] = cb_ac_graph1.SelectedIndex - 1;
            acItemIndex[1] = cb_ac_graph2.SelectedIndex - 1;
            acItemIndex[2] = cb_ac_graph3.SelectedIndex - 1;
            acItemIndex[3] = cb_ac_graph4.SelectedIndex - 1;

            // The flag is cleared before the scan thread starts; btn_ac_update_Click sets it only
            // while its manual read loop runs.
            bACUpdating = false;
            // Both threads run below normal priority. Each spin loop waits until its thread
            // reports IsAlive, so this method returns only after both have started.
            th_ac_scan = new System.Threading.Thread(thread_ac_scan);
            th_ac_scan.Priority = ThreadPriority.BelowNormal;
            th_ac_scan.Start();
            while (!th_ac_scan.IsAlive) ;

            th_ac_graph = new System.Threading.Thread(thread_ac_graph);
            th_ac_graph.Priority = ThreadPriority.BelowNormal;
            th_ac_graph.Start();
            while (!th_ac_graph.IsAlive) ;
        }

        /// <summary>
        /// Enables the update button and all 18 value boxes; the disable counterpart also blanks
        /// their text.
        /// </summary>
        private void enable_ac_info_items()
        {
            btn_ac_update.IsEnabled = true;
            tb_ac01.IsEnabled = true;
            tb_ac02.IsEnabled = true;
            tb_ac03.IsEnabled = true;
            tb_ac04.IsEnabled = true;
            tb_ac05.IsEnabled = true;
            tb_ac06.IsEnabled = true;
            tb_ac11.IsEnabled = true;
            tb_ac12.IsEnabled = true;
            tb_ac13.IsEnabled = true;
            tb_ac14.IsEnabled = true;
            tb_ac15.IsEnabled = true;
            tb_ac16.IsEnabled = true;
            tb_ac21.IsEnabled = true;
            tb_ac22.IsEnabled = true;
            tb_ac23.IsEnabled = true;
            tb_ac24.IsEnabled = true;
            tb_ac25.IsEnabled = true;
            tb_ac26.IsEnabled = true;
        }

        private void disable_ac_info_items()
        {
            btn_ac_update.IsEnabled = false;
            tb_ac01.IsEnabled = false; tb_ac01.Text = "";
            tb_ac02.IsEnabled = false; tb_ac02.Text = "";
            tb_ac03.IsEnabled = false; tb_ac03.Text = "";
            tb_ac04.IsEnabled = false; tb_ac04.Text = "";
            tb_ac05.IsEnabled = false; tb_ac05.Text = "";
            tb_ac06.IsEnabled = false; tb_ac06.Text = "";
            tb_ac11.IsEnabled = false; tb_ac11.Text = "";
            tb_ac12.IsEnabled = false; tb_ac12.Text = "";
            tb_ac13.IsEnabled = false; tb_ac13.Text = "";
            tb_ac14.IsEnabled = false; tb_ac14.Text = "";
            tb_ac15.IsEnabled = false; tb_ac15.Text = "";
            tb_ac16.IsEnabled = false; tb_ac16.Text = "";
            tb_ac21.IsEnabled = false; tb_ac21.Text = "";
            tb_ac22.IsEnabled = false; tb_ac22.Text = "";
            tb_ac23.IsEnabled = false; tb_ac23.Text = "";
            tb_ac24.IsEnabled = false; tb_ac24.Text = "";
            tb_ac25.IsEnabled = false; tb_ac25.Text = "";
            tb_ac26.IsEnabled = false; tb_ac26.Text = "";
        }

        /// <summary>
        /// Formats a scaled value for display by parameter index. Indices 0–4, 6 and 7 get one
        /// decimal, 5 gets a leading "+" and two decimals, and 12 and 14 get two decimals. Indices
        /// 8–11, 15 and 17 are shown as integers. 13 and 16 map to names. Any index outside 0–17
        /// returns an empty string.
        /// </summary>
        public string acItemStr(int index, double val)
        {
            String[] airDistrStr = { "循環", "20%外気", "外気" }; // { "Recirc", "20% Fresh", "Fresh" };
            String[] switchStr = { "0", "CIR", "DEF", "FAN", "4", "5", "A/C", "+", "-", "AUTO", "OFF", "OUT TEMP", "MODE" };
            String s = "";
            // The cast truncates toward zero, so 2.7 becomes 2 for the name lookups and integer
            // formats.
            int ival = (int)val;

            // The literal defaults are overwritten with resource strings on every call, so the
            // displayed names come from Properties.Resources.
            airDistrStr[0] = Properties.Resources.str_circulation;
            airDistrStr[1] = "20%" + Properties.Resources.str_fresh;
            airDistrStr[2] = Properties.Resources.str_fresh;

            switch (index)
            {
                case 0: s = String.Format("{0:f1}", val); break;
                case 1: s = String.Format("{0:f1}", val); break;
                case 2: s = String.Format("{0:f1}", val); break;
                case 3: s = String.Format("{0:f1}", val); break;
                case 4: s = String.Format("{0:f1}", val); break;
                case 5: s = String.Format("+{0:f2}", val); break;
                case 6: s = String.Format("{0:f1}", val); break;
                case 7: s = String.Format("{0:f1}", val); break;
                case 8: s = String.Format("{0:d}", ival); break;
                case 9: s = String.Format("{0:d}", ival); break;
                case 10: s = String.Format("{0:d}", ival); break;
                case 11: s = String.Format("{0:d}", ival); break;
                case 12: s = String.Format("{0:f2}", val); break;
                case 13: if (ival >= 0 && ival <= 2) s = airDistrStr[ival]; else s = String.Format("{0:d}", ival); break;
                case 14: s = String.Format("{0:f2}", val); break;
                case 15: s = String.Format("{0:d}", ival); break;
                // Example: a value of 6 shows "A/C"; 20 is past the 13 names and shows "20".
                case 16: if (ival >= 0 && ival < switchStr.Length) s = switchStr[ival]; else s = String.Format("{0:d}", ival); break;
                case 17: s = String.Format("{0:d}", ival); break;
            }
            return s;
        }

        /// <summary>
        /// Converts a raw byte with acParamRatio and acParamOffset, then routes the text to a box.
        /// Indices 0–5 go to tb_ac01–06, 6–11 to tb_ac11–16, and 12–17 to tb_ac21–26. Example: a
        /// ratio of 0.5, an offset of -40 and a raw 100 give 10.0, shown as "10.0" for index 0.
        /// </summary>
        public void acItemTextUpdate(int index, byte ival)
        {
            double val = ival * acParamRatio[index] + acParamOffset[index];
            switch(index)
            {
            case 0: tb_ac01.Text = acItemStr(index, val); break;
            case 1: tb_ac02.Text = acItemStr(index, val); break;
            case 2: tb_ac03.Text = acItemStr(index, val); break;
            case 3: tb_ac04.Text = acItemStr(index, val); break;
            case 4: tb_ac05.Text = acItemStr(index, val); break;
            case 5: tb_ac06.Text = acItemStr(index, val); break;
            case 6: tb_ac11.Text = acItemStr(index, val); break;
            case 7: tb_ac12.Text = acItemStr(index, val); break;
            case 8: tb_ac13.Text = acItemStr(index, val); break;
            case 9: tb_ac14.Text = acItemStr(index, val); break;
            case 10: tb_ac15.Text = acItemStr(index, val); break;
            case 11: tb_ac16.Text = acItemStr(index, val); break;
            case 12: tb_ac21.Text = acItemStr(index, val); break;
            case 13: tb_ac22.Text = acItemStr(index, val); break;
            case 14: tb_ac23.Text = acItemStr(index, val); break;
            case 15: tb_ac24.Text = acItemStr(index, val); break;
            case 16: tb_ac25.Text = acItemStr(index, val); break;
            case 17: tb_ac26.Text = acItemStr(index, val); break;
            }
            // DoEvents lets each box repaint during the blocking read loop in btn_ac_update_Click.
            DoEvents();
        }

        private void btn_ac_update_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX)
            {
                showStatus(Properties.Resources.str_is_not_svx);
                return;
            }
            // bACUpdating stays set while this loop runs and is cleared at the end. The update
            // button is disabled for the same span.
            bACUpdating = true;
            btn_ac_update.IsEnabled = false;
            DoEvents();
            // Reads each address in acParamAddr with double-checking and stops at the first failed
            // read. Items after it keep their previous text.
            for (int k = 0; k < acParamAddr.Length; k++)
            {
                byte val = 0;
                if (readACMem(acParamAddr[k], out val, true))
                {
                    // A zero reading is skipped for indices 1 through TEMP_ITEMS-1, keeping the
                    // previous cache and text; index 0 is shown even when it reads zero.
                    if ( (val == 0) && (k != 0) && (k < TEMP_ITEMS))
                        continue;
                    ac_mem[acParamAddr[k]] = val;
                    acItemTextUpdate(k, val);
                }
                else break;
            }
            btn_ac_update.IsEnabled = true;
            bACUpdating = false;
        }
        
        /// <summary>
        /// Paints the whole AC_GRAPH_WIDTH by AC_GRAPH_HEIGHT area white. It then zeroes every
        /// column of acData for all NUM_AC_ITEM slots and restarts sampling at column 0.
        /// </summary>
        private void clearACGraph()
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext drawingContext = dv.RenderOpen();
            Brush brush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            drawingContext.DrawRectangle(brush, null, new Rect(0, 0, AC_GRAPH_WIDTH, AC_GRAPH_HEIGHT));
            drawingContext.Close();

            bmp_ac_graph.Render(dv);

            for (int kT = 0; kT < AC_GRAPH_WIDTH; kT++)
            {
                for (int kA = 0; kA < NUM_AC_ITEM; kA++)
                {
                    acData[kT, kA] = 0;
                }
            }
            acDataPos = 0;
        }

        /// <summary>
        /// Redraws the graph from the first acDataPos columns. Each slot's raw minimum and maximum
        /// are widened to a span of at least 32. Both ends are converted to scaled values for the
        /// guide lines, then every selected slot is traced with DrawSub_ac.
        /// </summary>
        private void drawACGraph()
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext drawingContext = dv.RenderOpen();
            Brush brush = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            drawingContext.DrawRectangle(brush, null, new Rect(0, 0, AC_GRAPH_WIDTH, AC_GRAPH_HEIGHT));

            DrawSub_ac drawSub = new DrawSub_ac(drawingContext, acItemIndex);

            for (int iAC = 0; iAC < NUM_AC_ITEM; iAC++)               // item
            {
                // Both bounds start at column 0. With acDataPos at 0 or 1, or for an unselected
                // slot, they stay equal to that single sample.
                drawSub.min_ival[iAC] = acData[0, iAC];
                drawSub.max_ival[iAC] = acData[0, iAC];
                if (acItemIndex[iAC] >= 0)
                {
                    for (int iT = 1; iT < acDataPos; iT++)      // index
                    {
                        if (drawSub.min_ival[iAC] > acData[iT, iAC])
                        {
                           drawSub.min_ival[iAC] = acData[iT, iAC];
                        }
                        if (drawSub.max_ival[iAC] < acData[iT, iAC])
                        {
                            drawSub.max_ival[iAC] = acData[iT, iAC];
                        }
                    }
                }
                int delt = drawSub.max_ival[iAC] - drawSub.min_ival[iAC];
                int aver = (drawSub.max_ival[iAC] + drawSub.min_ival[iAC]) / 2;
                // Narrow ranges become a 32-unit window centred on the average and kept within
                // 0–255. Example: min 100 and max 110 give an average of 105 and a window of
                // 89–121. Min 0 and max 10 have an average of 5, so 5-16 is negative and the
                // window becomes 0–32.
                if (delt < 32)
                {
                    delt = 32;
                    if (aver - delt/2 < 0)
                    {
                        drawSub.min_ival[iAC] = 0;
                        drawSub.max_ival[iAC] = delt;
                    }
                    else if (aver + delt / 2 > 255)
                    {
                        drawSub.min_ival[iAC] = 255 - delt;
                        drawSub.max_ival[iAC] = 255;
                    }
                    else
                    {
                        drawSub.min_ival[iAC] = aver - delt / 2;
                        drawSub.max_ival[iAC] = aver + delt / 2;
                    }
                }
            }

            for (int iAC = 0; iAC < NUM_AC_ITEM; iAC++)               // item
            {
                if (acItemIndex[iAC] >= 0)
                {
                    // Selected slots get their bounds in engineering units via the item's ratio
                    // and offset; unselected slots keep the raw numbers.
                    drawSub.max_val[iAC] = drawSub.max_ival[iAC] * acParamRatio[acItemIndex[iAC]] + acParamOffset[acItemIndex[iAC]];
                    drawSub.min_val[iAC] = drawSub.min_ival[iAC] * acParamRatio[acItemIndex[iAC]] + acParamOffset[acItemIndex[iAC]];
                }
                else
                {
                    drawSub.max_val[iAC] = drawSub.max_ival[iAC];
                    drawSub.min_val[iAC] = drawSub.min_ival[iAC];
                }
            }
            drawSub.draw_guide_line();

            // With no samples, only the background and guide lines are drawn.
            if (acDataPos > 0)
            {
                for (int iAC = 0; iAC < NUM_AC_ITEM; iAC++)               // item
                {
                    if (acItemIndex[iAC] >= 0)
                    {
                        // first sets the starting point from column 0, and draw extends the trace
                        // one column at a time.
                        drawSub.first(iAC, acData[0, iAC]);
                        for (int iT = 1; iT < acDataPos; iT++)      // index
                        {
                            drawSub.draw(iAC, iT, acData[iT, iAC]);
                        }
                    }
                }
            }
            drawingContext.Close();

            bmp_ac_graph.Render(dv);
        }

        /// <summary>
        /// Under the acData lock, the selection is mapped through acGraphIndex and acDataPos is
        /// reset together, so every slot's trace restarts from column 0. The redraw then shows
        /// guide lines with no trace.
        /// </summary>
        private void cb_ac_graph1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (acData)
            {
                acItemIndex[0] = acGraphIndex[cb_ac_graph1.SelectedIndex];
                acDataPos = 0;  // reset value
            }
            drawACGraph();
        }

        /// <summary>
        /// Same as the first selector, for graph slot 1.
        /// </summary>
        private void cb_ac_graph2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (acData)
            {
                acItemIndex[1] = acGraphIndex[cb_ac_graph2.SelectedIndex];
                acDataPos = 0;  // reset value
            }
            drawACGraph();
        }

        /// <summary>
        /// Same as the first selector, for graph slot 2.
        /// </summary>
        private void cb_ac_graph3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (acData)
            {
                acItemIndex[2] = acGraphIndex[cb_ac_graph3.SelectedIndex];
                acDataPos = 0;  // reset value
            }
            drawACGraph();
        }

        /// <summary>
        /// Same as the first selector, for graph slot 3.
        /// </summary>
        private void cb_ac_graph4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (acData)
            {
                acItemIndex[3] = acGraphIndex[cb_ac_graph4.SelectedIndex];
                acDataPos = 0;  // reset value
            }
            drawACGraph();
        }
    }
}
