/*
 * Drives three tabs of the main window over the FTDI link: map tables, the ECU memory dump and TCU
 * diagnostics. The map tab fills temp_ecu_mem from a chosen file, or reads 16-byte axes and 16x16
 * tables from the ECU into ecu_mem, and then redraws through updateMapData. The memory tab runs a
 * below-normal-priority worker thread that polls isEcuRomReadRun. That thread reads the selected
 * region byte by byte into read_ecu_mem, sets a valid or failed flag per byte, and sends redraws
 * and progress to the UI dispatcher. The TCU tab exchanges 4-byte frames, checks the address
 * echoed in each reply, and decodes or clears trouble-code bits kept in tcu_mem.
 */
using FTD2XX_NET;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Threading;
using System.IO;
using System.Media;
using System.IO.Ports;
using System.Windows.Threading;
using System.Web;
using System.Net.NetworkInformation;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    /// 
    public partial class MainWindow : Window
    {
        ////////////////////////////////////////////////////////////////////////////////////////////
        // MAPファイル変更
        private void cb_ecufile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 loads no file, so temp_ecu_mem keeps its contents and only the redraw below
            // runs.
            if (cb_ecufile.SelectedIndex != 0)
            {
                // The path is relative to the process's current directory, not to the executable.
                string file_path = @".\" + cb_ecufile.SelectedValue.ToString();
                FileStream fin = null;
                try
                {
                    fin = new FileStream(file_path, FileMode.Open, FileAccess.Read);
                    // Reads at most the buffer size, so a longer file is cut off. With a 64 KiB
                    // buffer and a 32 KiB file, only the lower half is filled.
                    int read_length = (int)Math.Min(temp_ecu_mem.Length, fin.Length);
                    // Clearing first makes any part a short file does not reach read as zero
                    // rather than as data from the previous file.
                    Array.Clear(temp_ecu_mem, 0, temp_ecu_mem.Length);
                    fin.Read(temp_ecu_mem, 0, read_length);
                }
                catch (Exception)
                {
                    // On failure, temp_ecu_mem may be left cleared or only partly filled, and the
                    // redraw below still runs on it.
                    if (tb_status != null)
                        tb_status3.Text = String.Format("{0}をオープンできません", file_path);
                }
                finally
                {
                    // Disposing in finally releases the file handle on both the success and the
                    // exception paths.
                    if (fin != null) fin.Dispose();
                }
            }

            // Runs whether or not a file was loaded, so switching back to index 0 also redraws.
            updateMapData(cb_map.SelectedIndex, cb_ecufile.SelectedIndex);
        }

        /// <summary>
        /// Changing the map kind only redraws with the current file selection. Nothing is read from
        /// the ECU.
        /// </summary>
        private void cb_map_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            updateMapData(cb_map.SelectedIndex, cb_ecufile.SelectedIndex);
        }

        /// <summary>
        /// Reads three groups for each map kind, in this order: the 16-byte RPM axis, the 16-byte
        /// LOAD axis and the 16x16 table. Each byte goes to the same address in ecu_mem, and the
        /// view is redrawn after every group so progress shows during the slow serial reads.
        /// </summary>
        private void btn_map_read_Click(object sender, RoutedEventArgs e)
        {
            // Only isSVX targets use these fixed addresses, so for any other target the button
            // does nothing.
            if (!isSVX) return;
            byte val = 0;

            // Disabled for the whole run, because DoEvents lets UI input through while reading and
            // a second click would start a nested read.
            btn_map_read.IsEnabled = false;

            int addr = 0;
            // Walks every integer from MAP_KIND_FUEL to MAP_KIND_TIMING_ADVANCE. Any value not
            // named in a switch falls to default and uses the fuel addresses.
            for (int map = MAP_KIND_FUEL; map <= MAP_KIND_TIMING_ADVANCE; ++map)
            {
                switch (map)
                {
                    default:
                    case MAP_KIND_FUEL:
                        addr = 0x8100;
                        break;

                    case MAP_KIND_TIMING_BASE:
                        addr = 0x84D0;
                        break;

                    case MAP_KIND_TIMING_ADVANCE:
                        addr = 0x84D0;
                        break;
                }

                tb_status3.Text = mapKindStr[map] + "のRPMテーブルを読み込んでいます";
                DoEvents();

                // A failed byte ends only this 16-byte axis. Bytes read before it stay in ecu_mem,
                // and the next group still runs.
                for (int i = 0; i < 16; ++i)
                {
                    if (readECUMem(addr + i, out val, false))
                    {
                        ecu_mem[addr + i] = val;
                    }
                    else
                    {
                        tb_status3.Text = "RPMテーブルが読み込めません";
                        break;
                    }
                }

                // Passes file index 0, the same value the first entry of cb_ecufile gives, so the
                // redraw shows ecu_mem as just read.
                updateMapData(map, 0);

                DoEvents();

                switch (map)
                {
                    default:
                    case MAP_KIND_FUEL:
                        addr = 0x8110;
                        break;

                    case MAP_KIND_TIMING_BASE:
                        addr = 0x84E0;
                        break;

                    case MAP_KIND_TIMING_ADVANCE:
                        addr = 0x84E0;
                        break;
                }

                tb_status3.Text = mapKindStr[map] + "のLOADテーブルを読み込んでいます";
                DoEvents();

                for (int i = 0; i < 16; ++i)
                {
                    if (readECUMem(addr + i, out val, false))
                    {
                        ecu_mem[addr + i] = val;
                    }
                    else
                    {
                        tb_status3.Text = "LOADテーブルが読み込めません";
                        break;
                    }
                }

                updateMapData(map, 0);

                DoEvents();

                switch (map)
                {
                    default:
                    case MAP_KIND_FUEL:
                        addr = 0x8120;
                        break;

                    case MAP_KIND_TIMING_BASE:
                        addr = 0x8500;
                        break;

                    case MAP_KIND_TIMING_ADVANCE:
                        addr = 0x8E20;
                        break;
                }

                tb_status3.Text = mapKindStr[map] + "のMAPデータを読み込んでいます";
                DoEvents();

                // Row j, column i is at addr + j*16 + i. For example, fuel row 2, column 5 is
                // 0x8120 + 0x25 = 0x8145.
                for (int j = 0; j < 16; ++j)
                {
                    for (int i = 0; i < 16; ++i)
                    {
                        if (readECUMem(addr + j * 16 + i, out val, false))
                        {
                            ecu_mem[addr + j * 16 + i] = val;
                        }
                        else
                        {
                            // Setting both counters to 16 ends the inner loop. The redraw below
                            // still runs once, and then ++j makes 17 and the outer loop ends.
                            j = 16; i = 16;
                        }
                    }
                    updateMapData(map, 0);
                    DoEvents();
                }
            }
            btn_map_read.IsEnabled = true;
            // Resets the file choice to the first entry so the map view matches the ECU data just
            // read.
            cb_ecufile.SelectedIndex = 0;
            updateMapData(cb_map.SelectedIndex, cb_ecufile.SelectedIndex);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////
        // 制御ROMタブ

        private void init_ecu_rom_tab()
        {
            // The order here sets the combo index, and that index is then used directly as
            // readEcuMemKind into ecuMemTop, ecuMemSize and ecuMemKind. The five entries must stay
            // in the same order as those arrays.
            ecuRomReadStr[0] = Properties.Resources.str_io_area;
            ecuRomReadStr[1] = Properties.Resources.str_ram_area;
            ecuRomReadStr[2] = Properties.Resources.str_atmospheric;
            ecuRomReadStr[3] = Properties.Resources.str_unknown;
            ecuRomReadStr[4] = Properties.Resources.str_rom_area;

            cb_ecu_rom.Items.Clear();
            for (int i = 0; i < ecuRomReadStr.Length; ++i)
            {
                cb_ecu_rom.Items.Add(ecuRomReadStr[i]);
            }
            // Selects the last entry, the ROM area, and sets readEcuMemKind to the same index so
            // the worker starts on the same region the combo shows.
            cb_ecu_rom.SelectedIndex = cb_ecu_rom.Items.Count - 1;
            readEcuMemKind = cb_ecu_rom.Items.Count - 1;
            // Clearing the data and both flag arrays makes every byte unread, so the worker's skip
            // test re-reads all of them.
            Array.Clear(read_ecu_mem, 0, read_ecu_mem.Length);
            Array.Clear(read_ecu_mem_valid, 0, read_ecu_mem_valid.Length);
            Array.Clear(read_ecu_mem_failed, 0, read_ecu_mem_failed.Length);
            // Visible rows are estimated as control height divided by font size. This is skipped
            // while the control has no height yet, and ecuDispLines then keeps its prior value.
            if (rtb_ecu_mem_dump.ActualHeight > 0)
                ecuDispLines = (int)((float)rtb_ecu_mem_dump.ActualHeight / rtb_ecu_mem_dump.FontSize);
            // Setting the maximum to Length - 16 makes the last reachable scroll position put the
            // final 16-byte row at the top.
            sc_ecu_rom.Maximum = read_ecu_mem.Length - 16;  // 64KiBを16バイト単位でスクロール
            sc_ecu_rom.SmallChange = 16;
            // One page step is the number of visible rows times 16 bytes, the same span
            // updateECUMemDumpSub draws.
            sc_ecu_rom.LargeChange = ecuDispLines * 16;
            updateECUMemDump();
            update_ecu_dump_pos(0);
            // The worker loops until isClosing is set. BelowNormal priority keeps the byte-by-byte
            // polling from starving the UI thread.
            th_ecu_rom_read = new Thread(thread_ecu_rom_read);
            th_ecu_rom_read.Priority = ThreadPriority.BelowNormal;
            th_ecu_rom_read.Start();
            // Spins until the thread reports alive, so this method returns only after the worker
            // is running.
            while (!th_ecu_rom_read.IsAlive) //スレッドが動くまで待つ。
            {
            }
        }



        private void enable_ecu_rom_items()
        {
            btn_ecu_rom_read.IsEnabled = true;
        }

        private void disable_ecu_rom_items()
        {
            btn_ecu_rom_read.IsEnabled = false;
        }

        private void updateECUMemDumpSub()
        {
            FlowDocument fd = new FlowDocument();

            Paragraph para = new Paragraph();
            // Rounds the start down to a 16-byte row. With ecuDumpPos 0x123 and 20 lines, st is
            // 0x120 and ed is 0x260, giving 20 rows.
            int st = (ecuDumpPos / 16) * 16;
            int ed = st + ecuDispLines * 16;
            for (int i = st; i < ed; i += 16)
            {
                // Rows that start past the end of the buffer are skipped, so the last page may
                // show fewer lines than ecuDispLines.
                if (i < read_ecu_mem.Length)
                {
                    para.Inlines.Add(new Run(String.Format("{0:X4} :", i)));
                    for (int j = 0; j < 16; ++j)
                    {
                        Run r = new Run(String.Format(" {0:X2}", read_ecu_mem[i + j]));
                        // Green marks a byte read successfully and gray a byte whose read failed.
                        // Unread bytes keep the default background and show their stored value,
                        // zero after init.
                        if (read_ecu_mem_valid[i + j])
                        {
                            r.Background = b_green;
                        }
                        else if (read_ecu_mem_failed[i + j])
                        {
                            r.Background = b_gray;
                        }
                        para.Inlines.Add(r);
                    }
                    para.Inlines.Add(new Run("\n"));
                }
            }
            fd.Blocks.Add(para);

            // The FlowDocument is built first and then attached in one assignment, so the view
            // switches to a complete dump.
            if (Dispatcher.CheckAccess())
            {
                rtb_ecu_mem_dump.Document = fd;
            }
            else
            {
                //スレッド内からUIスレッド内のViewに直接アクセスしないようにBeginInvokeする。
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { rtb_ecu_mem_dump.Document = fd; }));
            }
        }
        /// <summary>
        /// Uses a synchronous Invoke when called from the worker, so the FlowDocument and its Runs
        /// are created on the UI thread. WPF objects may only be attached by the thread that
        /// created them.
        /// </summary>
        private void updateECUMemDump()
        {
            if (Dispatcher.CheckAccess())
            {
                updateECUMemDumpSub();
            }
            else
            {
                // Invoke blocks the worker until the redraw finishes, so the dump keeps pace with
                // the read position instead of queuing many rebuilds.
                Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { updateECUMemDumpSub(); }));
            }
        }
        private void pb_ecu_rom_read_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Fires on every Value change, so code that only sets pb_ecu_rom_read.Value also
            // refreshes the percentage text.
            tb_ecu_rom_read_progress.Text = pb_ecu_rom_read.Value.ToString() + "%";
        }

        /// <summary>
        /// Scrolls only when addr falls outside the visible window, and redraws only then. For
        /// example, with ecuDumpPos 0, 20 lines and addr 0x150 (row 21), the new position is (21 -
        /// 20 + 1) * 16 = 32. That puts addr's row at the bottom.
        /// </summary>
        private void update_ecu_dump_pos(int addr)
        {
            if (addr < ecuDumpPos)
            {
                // Moving backwards puts addr's row at the top of the view.
                ecuDumpPos = (addr / 16) * 16;
                updateECUMemDump();
            }
            else if (addr >= ecuDumpPos + ecuDispLines * 16)
            {
                ecuDumpPos = (addr / 16 - ecuDispLines + 1) * 16;
                updateECUMemDump();
            }
        }

        private void sc_ecu_rom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Here the line count uses font size plus two as the row height, so the page size
            // follows the control's current size on every scroll.
            if (rtb_ecu_mem_dump.ActualHeight > 0)
                ecuDispLines = (int)((float)rtb_ecu_mem_dump.ActualHeight / (rtb_ecu_mem_dump.FontSize + 2.0f));
            // Aligns the scroll value down to a row boundary, so a value of 0x37 shows from 0x30.
            ecuDumpPos = ((int)sc_ecu_rom.Value / 16) * 16;
            updateECUMemDump();
        }


        private void cb_ecu_rom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes only which region the next run reads. A run already in progress keeps the
            // start and end it captured when it began.
            readEcuMemKind = cb_ecu_rom.SelectedIndex;
            updateECUMemDump();
        }

        /// <summary>
        /// Worker loop driven by shared flags. isClosing ends the thread, isComOpened gates all
        /// I/O, and isEcuRomReadRun is set by the button and cleared here when a run stops. With no
        /// port open it sleeps one second per pass, and when idle it sleeps 100 ms.
        /// </summary>
        private void thread_ecu_rom_read()
        {
            while (!isClosing)
            {
                if (isComOpened)
                {
                    if (isEcuRomReadRun)
                    {
                        // The region is captured once per run, and lastAddr is inclusive. A region
                        // of size 0x100 at 0x0000 gives lastAddr 0x00FF.
                        int startAddr = ecuMemTop[readEcuMemKind];
                        int lastAddr = startAddr + ecuMemSize[readEcuMemKind] - 1;

                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            pb_ecu_rom_read.Value = 0;
                            tb_ecu_rom_read_progress.Text = pb_ecu_rom_read.Value.ToString() + "%";
                        }));
                        DoEvents();
                        int addr = startAddr;
                        do
                        {
                            byte val = 0;
                            // Bytes already marked valid or failed are skipped. A second run
                            // therefore only retries bytes never attempted, until init_ecu_rom_tab
                            // clears the flags.
                            if ((!read_ecu_mem_valid[addr]) && (!read_ecu_mem_failed[addr]))
                            {
                                if (readECUMem(addr, out val, true))
                                {
                                    read_ecu_mem[addr] = val;
                                    read_ecu_mem_valid[addr] = true;
                                    // addr advances only after a success. The dump and progress
                                    // are refreshed at each 16-byte boundary, and the else branch
                                    // covers a run whose last byte is not on a boundary.
                                    if ((++addr & 0x0F) == 0)
                                    {
                                        updateECUMemDump();
                                        update_ecu_dump_pos(addr);
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            // Integer percent of the region done. After 0x40 of
                                            // 0x100 bytes this gives 0x40 * 100 / 0x100 = 25. The
                                            // lambda captures addr itself, so it uses addr's value
                                            // when the dispatcher runs it.
                                            pb_ecu_rom_read.Value = ((addr - startAddr) * 100) / (lastAddr + 1 - startAddr);
                                        }));
                                    }
                                    else if (addr > lastAddr)
                                    {
                                        updateECUMemDump();
                                        update_ecu_dump_pos(addr);
                                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                                        {
                                            pb_ecu_rom_read.Value = 100;
                                            tb_ecu_rom_read_progress.Text = pb_ecu_rom_read.Value.ToString() + "%";
                                        }));
                                    }
                                    DoEvents();
                                }
                                else
                                {
                                    // Marking the byte failed stops it from being retried on this
                                    // or later runs, and it is shown gray.
                                    read_ecu_mem_failed[addr] = true;

                                    showStatus(Properties.Resources.str_read_fail);
                                    // In any region other than EROM, the first failure ends the
                                    // run. In EROM the loop keeps going: the next pass sees the
                                    // failed flag, takes the skip branch and moves on.
                                    if (ecuMemKind[readEcuMemKind] != (int)EcuMemKind.EROM)
                                        break;
                                }
                            }
                            else
                            {
                                ++addr;
                            }
                        } while ((addr <= lastAddr) && isEcuRomReadRun);
                        // Cleared here whether the loop ended by reaching lastAddr, by abort or by
                        // a failure, so the next button click starts a new run.
                        isEcuRomReadRun = false;
                        // The checksum is shown only when the whole ROM region was covered. An
                        // aborted or partial run leaves the earlier value. Failed bytes still add
                        // their stored value.
                        if ((addr > lastAddr) && (startAddr == ecuMemTop[CB_ECU_ROM]))
                        {
                            // ROM領域のチェックサム(全バイトの16ビット和)
                            int sum = 0;
                            for (int i = startAddr; i <= lastAddr; ++i)
                                sum += read_ecu_mem[i];
                            // The int holds the full sum, at most 65536 * 255, and only the
                            // display is masked. For the bytes 0xFF and 0x01 the sum is 0x0100.
                            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { tb_ecu_checksum.Text = String.Format("{0:X4}", sum & 0xFFFF); }));
                        }
                        // Puts the button back to its read label and re-enables it. An abort click
                        // disables the button and waits for this step.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            btn_ecu_rom_read.Content = Properties.Resources.btn_ecu_read2;
                            btn_ecu_rom_read.IsEnabled = true;
                        }));
                        DoEvents();
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    // If the port closes during a run, the flag is cleared and the button
                    // restored, so the UI does not stay in abort mode.
                    if (isEcuRomReadRun)
                    {
                        isEcuRomReadRun = false;
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            btn_ecu_rom_read.Content = Properties.Resources.btn_ecu_read2;
                            btn_ecu_rom_read.IsEnabled = true;
                        }));
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Toggles the worker through isEcuRomReadRun only. An abort disables the button until the
        /// worker sees the flag and re-enables it.
        /// </summary>
        private void btn_ecu_rom_read_Click(object sender, RoutedEventArgs e)
        {
            if (!isEcuRomReadRun)
            {
                btn_ecu_rom_read.Content = Properties.Resources.btn_abort;
                isEcuRomReadRun = true;
            }
            else
            {
                btn_ecu_rom_read.IsEnabled = false;
                isEcuRomReadRun = false;
            }
        }

        /// <summary>
        /// Writes the whole read_ecu_mem buffer, whether or not each byte was read. Unread bytes
        /// are saved as zero, and failed bytes as whatever value they hold.
        /// </summary>
        private void btn_ecu_rom_save_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.FileName = "";
            dlg.Title = Properties.Resources.str_save_filename;
            dlg.Filter = "bin files |*.bin";
            dlg.RestoreDirectory = true;
            // CheckFileExists is false so a new file name can be typed into this open-style
            // dialog.
            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string dirName = System.IO.Path.GetDirectoryName(dlg.FileName);
                string newFileName = System.IO.Path.GetFileName(dlg.FileName);
                FileStream fout = null;
                try
                {
                    // FileMode.Create replaces an existing file of the same name.
                    fout = new FileStream(dirName + "\\" + newFileName, FileMode.Create, FileAccess.Write);
                    fout.Write(read_ecu_mem, 0, read_ecu_mem.Length);
                }
                catch (Exception)
                {
                    if (tb_status != null)
                        showStatus(String.Format(Properties.Resources.fmt_cannot_open, newFileName));
                    return;
                }
                finally
                {
                    if (fout != null) fout.Dispose();
                }
            }
        }

        // ★★★★ TCU_DIAG ★★★★★

        private void updateTcuRomIDStr()
        {
            // Builds the 24-bit ROM ID high byte first from 0xC000 to 0xC002. Reading 0x12, 0x34
            // and 0x56 gives 0x123456. A byte whose read fails keeps its previous value in
            // tcuRomID.
            byte val = 0;
            if (readTCUMem(0xC000, out val, true))
                tcuRomID = (tcuRomID & 0x00FFFF) | (val << 16);
            if (readTCUMem(0xC001, out val, true))
                tcuRomID = (tcuRomID & 0xFF00FF) | (val << 8);
            if (readTCUMem(0xC002, out val, true))
                tcuRomID = (tcuRomID & 0xFFFF00) | val;

            // A linear search over tcuRomIDs. The first match sets the index into the parallel
            // description arrays, and -1 means unknown.
            tcuRomIDIndex = -1;
            for (int i = 0; i < tcuRomIDs.Length; ++i)
            {
                if (tcuRomID == tcuRomIDs[i])
                {
                    tcuRomIDIndex = i;
                    break;
                }
            }
            tb_tcu_rom_id.Text = String.Format("{0:X6}", tcuRomID);
            // For an unknown ID only the ID box is updated, and the other description boxes keep
            // whatever they showed before.
            if (tcuRomIDIndex >= 0)
            {
                tb_tcu_maker.Text = tcuMakerStr[tcuRomIDIndex];
                tb_tcu_label.Text = tcuLabelStr[tcuRomIDIndex];
                tb_tcu_mcu_type.Text = tcuMcuStr[tcuRomIDIndex];
                tb_tcu_register_year.Text = tcuYearStr[tcuRomIDIndex];
                tb_tcu_origin.Text = tcuOriginStr[tcuRomIDIndex];
                tb_tcu_vehicle_name.Text = tcuVehicleStr[tcuRomIDIndex];
                tb_tcu_type.Text = tcuTypeStr[tcuRomIDIndex];
                // isTCU_SVX gates the trouble-code read and clear handlers. It is set here only on
                // a match with this vehicle name, and is not cleared here.
                if (tcuVehicleStr[tcuRomIDIndex].Equals("Alcyone SVX"))
                    isTCU_SVX = true;
            }
        }

        private void init_tcu_diag_tab()
        {
            // Position i here must match entry i in errTCUCurrAddr, errTCUPrevAddr and errTCUBit,
            // because readTCUTroubleCode uses one index for all four arrays.
            errTCUStr[0] = Properties.Resources.tb_tcu_trouble_11;
            errTCUStr[1] = Properties.Resources.tb_tcu_trouble_12;
            errTCUStr[2] = Properties.Resources.tb_tcu_trouble_13;
            errTCUStr[3] = Properties.Resources.tb_tcu_trouble_14;
            errTCUStr[4] = Properties.Resources.tb_tcu_trouble_15;
            errTCUStr[5] = Properties.Resources.tb_tcu_trouble_21;
            errTCUStr[6] = Properties.Resources.tb_tcu_trouble_23;
            errTCUStr[7] = Properties.Resources.tb_tcu_trouble_24;
            errTCUStr[8] = Properties.Resources.tb_tcu_trouble_25;
            errTCUStr[9] = Properties.Resources.str_tcu_trouble_26;
            errTCUStr[10] = Properties.Resources.tb_tcu_trouble_31;
            errTCUStr[11] = Properties.Resources.tb_tcu_trouble_32;
            errTCUStr[12] = Properties.Resources.tb_tcu_trouble_33;
            errTCUStr[13] = Properties.Resources.str_tcu_trouble_34;
            errTCUStr[14] = Properties.Resources.str_tcu_trouble_35;
            errTCUStr[15] = Properties.Resources.str_tcu_trouble_41;
            errTCUStr[16] = Properties.Resources.str_tcu_trouble_42;
            errTCUStr[17] = Properties.Resources.str_tcu_trouble_43;
            errTCUStr[18] = Properties.Resources.str_tcu_trouble_44;
            errTCUStr[19] = Properties.Resources.str_tcu_trouble_45;
            errTCUStr[20] = Properties.Resources.str_tcu_trouble_51;
            errTCUStr[21] = Properties.Resources.str_tcu_trouble_52;
            errTCUStr[22] = Properties.Resources.str_tcu_trouble_53;
            errTCUStr[23] = Properties.Resources.str_tcu_trouble_54;
            errTCUStr[24] = Properties.Resources.str_tcu_trouble_55;
            // The write button starts hidden when the tab is initialised.
            btn_TCU_wr.Visibility = Visibility.Hidden;
        }

        private void enable_tcu_diag_items()
        {
            btn_tcu_diag.IsEnabled = true;
            btn_TCU_curr_clr.IsEnabled = true;
            btn_TCU_prev_clr.IsEnabled = true;
            tb_tcu_rom_id.IsEnabled = true;
            tb_tcu_maker.IsEnabled = true;
            tb_tcu_label.IsEnabled = true;
            tb_tcu_mcu_type.IsEnabled = true;
            tb_tcu_register_year.IsEnabled = true;
            tb_tcu_origin.IsEnabled = true;
            tb_tcu_vehicle_name.IsEnabled = true;
            tb_tcu_type.IsEnabled = true;
        }

        /// <summary>
        /// Besides disabling the controls, this blanks the ID and description boxes so no data from
        /// an earlier TCU stays on screen.
        /// </summary>
        private void disable_tcu_diag_items()
        {
            btn_tcu_diag.IsEnabled = false;
            btn_TCU_curr_clr.IsEnabled = false;
            btn_TCU_prev_clr.IsEnabled = false;
            tb_tcu_rom_id.IsEnabled = false;
            tb_tcu_rom_id.Text = "";
            tb_tcu_maker.IsEnabled = false;
            tb_tcu_maker.Text = "";
            tb_tcu_label.IsEnabled = false;
            tb_tcu_label.Text = "";
            tb_tcu_mcu_type.IsEnabled = false;
            tb_tcu_mcu_type.Text = "";
            tb_tcu_register_year.IsEnabled = false;
            tb_tcu_register_year.Text = "";
            tb_tcu_origin.IsEnabled = false;
            tb_tcu_origin.Text = "";
            tb_tcu_vehicle_name.IsEnabled = false;
            tb_tcu_vehicle_name.Text = "";
            tb_tcu_type.IsEnabled = false;
            tb_tcu_type.Text = "";
        }

        /// <summary>
        /// Sends one read frame twice, then parses the reply with a sliding window until the echoed
        /// address matches. It retries after silence or after too many mismatches and returns false
        /// once retry runs out. The caller must hold lockObject; readTCUMem does this.
        /// </summary>
        private bool readTCUMemCore(int addr, out byte val, bool bDoubleCheck)
        {
            val = 0;
            if (!isComOpened)
                return false;
            sendStop();

            flush_com_read();
            // マイコンに読み出しコマンドを二回送る
            // 場合によってはレスポンスが先頭でコマンドエコーをしないことがある
            // 前の診断結果の影響かもしれないので、先頭に空振りを行う（無視する）
            byte[] cmd = new byte[8];
            // Each 4-byte frame is a command byte, the address high byte, the address low byte and
            // a zero data byte. The same frame appears twice.
            cmd[0] = 0x45; cmd[1] = (byte)((addr >> 8) & 0xFF); cmd[2] = (byte)(addr & 0xFF); cmd[3] = 0x00;
            cmd[4] = 0x45; cmd[5] = (byte)((addr >> 8) & 0xFF); cmd[6] = (byte)(addr & 0xFF); cmd[7] = 0x00;
            ftdiWrite(cmd, cmd.Length);

            byte[] ack = new byte[6];
            int ackLen = 0;
            // Timeout counts 1 ms idle polls and scales with the command length. It is reset on
            // every received byte, so only silence uses it up.
            int timeout = (CMD_TIMEOUT * cmd.Length);
            // A single budget of 23 is shared by both retry paths, silence timeouts and runs of
            // mismatched bytes.
            int retry = 23;
            int cnt = 0;
            while (ackLen < 6)
            {
                int ch = ftdiGetChar();
                if (ch >= 0)
                {
                    ack[ackLen++] = (byte)ch;
                    timeout = (CMD_TIMEOUT * cmd.Length);   // タイムアウト時間の更新
                    if (bDoubleCheck)
                    {
                        if (ackLen == 6)                        // コマンドエコー巡回一致判定（2回コマンドを送っている前提）
                        {
                            // A valid double reply is hi, lo, value, hi, lo, value. If a stray
                            // byte 0x12 comes first, the window 0x12, hi, lo, value, hi, lo fails,
                            // the first byte is dropped, and the next byte completes a matching
                            // window.
                            if ((ack[0] == cmd[1]) 
                                 && (ack[1] == cmd[2])
                                 && (ack[3] == cmd[1])
                                 && (ack[4] == cmd[2])
                                 && (ack[2] == ack[5]))    // 数値部分が一致(一回目、2回目）かつ 二回の返答が一致
                                break;                              // 得られるべきデータがデータまで得られた
                            else                                    // そうすると突然得られた一つは捨てる。
                            {
                                ack[0] = ack[1];
                                ack[1] = ack[2];
                                ack[2] = ack[3];
                                ack[3] = ack[4];
                                ack[4] = ack[5];
                                ack[5] = 0;
                                --ackLen;
                                // After more than 30 discarded bytes the command is sent again,
                                // and that uses up one retry.
                                if (++cnt > 30)                // まだ足りない時
                                {
                                    sendStop();                     // 送っているコマンドを処理したらマイコンからI/Oを奪い取る(停止命令)
                                    if ((--retry) <= 0)      // リトライが上限だったらエラー
                                    {
                                        return false;
                                    }
                                    cnt = 0;
                                    ftdiWrite(cmd, cmd.Length); // リトライのための書き込み
                                }
                            }
                        }
                    }
                    else
                    {
                        // With single checking, only three bytes are needed: the echoed address
                        // and the value. The value itself is never checked.
                        if (ackLen == 3)                        // コマンドエコー単一一致判定（2回コマンドを送っていない前提）
                        {
                            if ((ack[0] == cmd[1])
                                && (ack[1] == cmd[2]))    // 数値部分が一致(一回だけ)
                                break;                          // 得られるべきデータが得られた
                            else                                    // 期待した戻りアドレスでない（怪しいデータ）場合は突然得られた一つは捨てる。
                            {                                       
                                ack[0] = ack[1];
                                ack[1] = ack[2];
                                ack[2] = 0;
                                --ackLen;
                                if (++cnt > 30)                // まだ足りない時
                                {
                                    sendStop();                     // 送っているコマンドを処理したらマイコンからI/Oを奪い取る(停止命令)
                                    if ((--retry) <= 0)      // リトライが上限だったらエラー
                                    {
                                        return false;
                                    }
                                    cnt = 0;
                                    ftdiWrite(cmd, cmd.Length); // リトライのための書き込み
                                }
                            }
                        }
                    }

                    Thread.Sleep(1);
                }
                else
                {
                    Thread.Sleep(1);
                    if (--timeout <= 0)
                    {
                        if ((--retry) <= 0)
                        {
                            return false;
                        }
                        timeout = (CMD_TIMEOUT * cmd.Length);
                        ftdiWrite(cmd, cmd.Length);
                    }
                }
            }
            sendStop();
            // The value is taken from the first reply. In double-check mode the match above has
            // already confirmed it equals the second.
            val = ack[2];
            return true;
        }
        /// <summary>
        /// Holding lockObject for the whole exchange keeps another thread's frames from mixing into
        /// this request and its reply.
        /// </summary>
        public bool readTCUMem(int addr, out byte val, bool bDoubleCheck)
        {
            bool result = false;
            val = 0;
            // マイコンに読み出しコマンドを二回送る
            // マルチスレッド対応
            lock (lockObject)
            {
                result = readTCUMemCore(addr, out val, bDoubleCheck);
            }
            return result;
        }

        /// <summary>
        /// Sends two frames with the first command byte and then two with the second, all carrying
        /// addr and val. It succeeds after two 3-byte replies that echo the address. The third byte
        /// of each reply is not compared with val.
        /// </summary>
        private bool writeTCUMemCore(int addr, byte val)
        {
            if (!isComOpened)
                return false;
            sendStop();

            flush_com_read();
            // マイコンに読み出しコマンドを二回送る
            // 場合によってはレスポンスが先頭でコマンドエコーをしないことがある
            // 前の診断結果の影響かもしれないので、先頭に空振りを行う（無視する）
            byte[] cmd = new byte[16];

            for (int i = 0; i < 2; ++i)
            {
                cmd[i * 4 + 0] = 0x45; cmd[i * 4 + 1] = (byte)((addr >> 8) & 0xFF); cmd[i * 4 + 2] = (byte)(addr & 0xFF); cmd[i * 4 + 3] = val;
            }
            for (int i = 2; i < 4; ++i)
            {
                cmd[i * 4 + 0] = 0xAA; cmd[i * 4 + 1] = (byte)((addr >> 8) & 0xFF); cmd[i * 4 + 2] = (byte)(addr & 0xFF); cmd[i * 4 + 3] = val;
            }

            ftdiWrite(cmd, cmd.Length);

            const int ACK_LENGTH = 3;
            byte[] ack = new byte[ACK_LENGTH];
            int ackLen = 0;
            int timeout = (CMD_TIMEOUT * cmd.Length);
            // Unlike reads, this uses the CMD_RETRY budget, and only silence timeouts use it up.
            // Mismatched bytes just slide the window.
            int retry = CMD_RETRY;
            bool second_one = false;
            while (ackLen < ACK_LENGTH)
            {
                int ch = ftdiGetChar();
                if (ch >= 0)
                {
                    ack[ackLen++] = (byte)ch;
                    timeout = (CMD_TIMEOUT * cmd.Length);   // タイムアウト時間の更新
                    if (ackLen == ACK_LENGTH)
                    {
                        if ((ack[0] == cmd[1]) && (ack[1] == cmd[2]))
                        {
                            if (second_one)
                            {
                                break;
                            }
                            else
                            {
                                // The first matching reply is counted and the window emptied, and
                                // the loop waits for a second matching reply before finishing.
                                second_one = true;
                                ackLen = 0;
                            }
                        }
                        else
                        {
                            ack[0] = ack[1];
                            ack[1] = ack[2];
                            ack[2] = 0;
                            --ackLen;
                        }
                    }
                }
                else
                {
                    Thread.Sleep(1);
                    if (--timeout <= 0)
                    {
                        if ((--retry) <= 0)
                        {
                            return false;
                        }
                        timeout = (CMD_TIMEOUT * cmd.Length);
                        ftdiWrite(cmd, cmd.Length);
                    }
                }
            }
            sendStop();
            return true;
        }
        /// <summary>
        /// Takes lockObject for the whole write, just as readTCUMem does for reads.
        /// </summary>
        private bool writeTCUMem(int addr, byte data)
        {
            bool res = false;
            // マイコンに読み出しコマンドを二回送る
            // マルチスレッド対応
            lock (lockObject)
            {
                res = writeTCUMemCore(addr, data);
            }
            return res;
        }

        /// <summary>
        /// Reads the current trouble bytes first and then the previous ones, and lists every
        /// errTCUStr entry whose bit is set. A read that fails leaves the older value in tcu_mem,
        /// so that value is what gets decoded.
        /// </summary>
        private void readTCUTroubleCode()
        {
            if (!isTCU_SVX)
                return;
            byte val = 0;
            if (readTCUMem(1, out val, true))
            {
                tcu_mem[1] = val;
                // Byte 5 is read only if byte 1 succeeded.
                if (readTCUMem(5, out val, true))
                {
                    tcu_mem[5] = val;
                }
            }
            // The addresses 0x95 to 0x98 are 149 to 152, the same bytes btn_TCU_curr_clr_Click
            // clears.
            for (int addr = 0x95; addr <= 0x98; ++addr)
            {
                if (readTCUMem(addr, out val, true))
                    tcu_mem[addr] = val;
            }
            bool hit = false;
            tb_TCU_curr.Text = "";
            for (int i = 0; i < errTCUCurrAddr.Length; ++i)
            {
                // Entry i is listed when bit errTCUBit[i] is set in its byte. With bit 2 and a
                // byte of 0x04, the code's text is appended.
                if ((tcu_mem[errTCUCurrAddr[i]] & (1 << errTCUBit[i])) != 0)
                {
                    tb_TCU_curr.Text += errTCUStr[i] + "\n";
                    hit = true;
                }
            }
            if (!hit)
                tb_TCU_curr.Text = Properties.Resources.str_no_trouble_code + "\n";
            // DoEvents lets the current list appear before the slower reads of the previous codes.
            DoEvents();
            if (readTCUMem(3, out val, true))
            {
                tcu_mem[3] = val;
                if (readTCUMem(4, out val, true))
                {
                    tcu_mem[4] = val;
                }
            }
            tb_TCU_prev.Text = "";
            hit = false;
            for (int i = 0; i < errTCUPrevAddr.Length; ++i)
            {
                if ((tcu_mem[errTCUPrevAddr[i]] & (1 << errTCUBit[i])) != 0)
                {
                    tb_TCU_prev.Text += errTCUStr[i] + "\n";
                    hit = true;
                }
            }
            if (!hit)
                tb_TCU_prev.Text = Properties.Resources.str_no_trouble_code + "\n";
        }

        private void btn_tcu_diag_Click(object sender, RoutedEventArgs e)
        {
            btn_tcu_diag.IsEnabled = false;
            DoEvents();
            // The ROM ID is read first because it decides isTCU_SVX, which the trouble-code read
            // below depends on.
            updateTcuRomIDStr();
            DoEvents();
            if (isTCU_SVX)
            {
                readTCUTroubleCode();
            }
            // Re-enabled only at the end; DoEvents above would otherwise let a second click start
            // overlapping serial exchanges.
            btn_tcu_diag.IsEnabled = true;
        }

        private void btn_tcu_list_Click(object sender, RoutedEventArgs e)
        {
            TroubleCodeDialog_tcu diag = new TroubleCodeDialog_tcu();

            diag.ShowDialog();
 
        }

        private void btn_tcuromid_Click(object sender, RoutedEventArgs e)
        {
            // Passes the parallel description arrays as they are, so the dialog sees them in the
            // same index order as tcuRomIDs.
            ecu_romid_dialog diag = new ecu_romid_dialog(
                tcuRomIDs,
tcuMakerStr,
tcuLabelStr,
tcuMcuStr,
tcuYearStr,
tcuOriginStr,
tcuVehicleStr,
tcuTypeStr);

            diag.ShowDialog();

        }

        /// <summary>
        /// Writes zero only to the current-code bytes that are nonzero in tcu_mem, in a fixed
        /// order, and stops at the first failed write. The text box is cleared only if every needed
        /// write succeeded.
        /// </summary>
        private void btn_TCU_curr_clr_Click(object sender, RoutedEventArgs e)
        {
            if (!isTCU_SVX)
                return;
            btn_tcu_diag.IsEnabled = false;
            bool ret = true;
            // Writes are skipped for bytes already zero in tcu_mem. The test uses the values from
            // the last read, not from the TCU itself.
            if (tcu_mem[1] != 0)
            {
                ret = writeTCUMem(1, 0);
                if (ret)
                {
                    tcu_mem[1] = 0;
                }
            }
            if (ret && tcu_mem[5] != 0)
            {
                ret = writeTCUMem(5, 0);
                if (ret)
                {
                    tcu_mem[5] = 0;
                }
            }
            if (ret && tcu_mem[149] != 0)
            {
                ret = writeTCUMem(149, 0);
                if (ret)
                {
                    tcu_mem[149] = 0;
                }
            }
            if (ret && tcu_mem[150] != 0)
            {
                ret = writeTCUMem(150, 0);
                if (ret)
                {
                    tcu_mem[150] = 0;
                }
            }
            if (ret && tcu_mem[151] != 0)
            {
                ret = writeTCUMem(151, 0);
                if (ret)
                {
                    tcu_mem[151] = 0;
                }
            }
            if (ret && tcu_mem[152] != 0)
            {
                ret = writeTCUMem(152, 0);
                if (ret)
                {
                    tcu_mem[152] = 0;
                }
            }
            // After a failure, bytes cleared so far stay zero in tcu_mem while the text still
            // lists their codes.
            if (ret) tb_TCU_curr.Text = "";
            btn_tcu_diag.IsEnabled = true;
        }

        /// <summary>
        /// Same pattern as the current-code clear, but only for the previous-code bytes 3 and 4.
        /// </summary>
        private void btn_TCU_prev_clr_Click(object sender, RoutedEventArgs e)
        {
            if (!isTCU_SVX)
                return;
            btn_tcu_diag.IsEnabled = false;
            bool ret = true;
            if (tcu_mem[3] != 0)
            {
                ret = writeTCUMem(3, 0);
                if (ret)
                {
                    tcu_mem[3] = 0;
                }
            }
            if (ret && tcu_mem[4] != 0)
            {
                ret = writeTCUMem(4, 0);
                if (ret)
                {
                    tcu_mem[4] = 0;
                }
            }
            if (ret) tb_TCU_prev.Text = "";
            btn_tcu_diag.IsEnabled = true;
        }



        /// <summary>
        /// Sets every bit of byte 3, the first previous-code byte, and mirrors it in tcu_mem only
        /// when the write succeeds. The isSVX guard is used here rather than isTCU_SVX.
        /// </summary>
        private void btn_tcu_diag_wr_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX)
                return;
            if (writeTCUMem(3, 0xFF))
            {
                tcu_mem[3] = 0xFF;
            }
        }
    }
}
