/*
 * Polls two controller memories over an FTDI port from background threads, graphs and shows the
 * selected values, identifies the CC unit's variant from its I/O bytes, and reads a chosen CC
 * memory range into a hex view that can be saved as a .bin file. Every CC read goes through
 * readCCMem, which takes lockObject and switches the port into synchronous bit-bang mode to clock
 * out a five-byte request and clock in a matching reply, then puts the serial settings back. Scan
 * threads fill the acData/ccData sample tables while holding a lock on the array, copy the latest
 * raw value into ac_mem/cc_mem, and queue text updates to the dispatcher. Graph threads queue a
 * redraw every 500 ms. The UI thread and these workers share flags such as isClosing, isComOpened,
 * tabIndex, bCCUpdating, bCCDetected and isCcRomReadRun, and these flags decide when each loop
 * reads, waits or stops.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using FTD2XX_NET;
using System.Threading;
using System.Windows.Threading;
using System.IO;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Worker loop for the AC tab. Each pass adds one column of samples to acData, one per
        /// graph slot, at acDataPos. It only reads while the port is open, the AC tab is shown and
        /// no manual update is running. Otherwise it idles for a second at a time until isClosing
        /// is set.
        /// </summary>
        private void thread_ac_scan()
        {
            while (!isClosing)
            {
                if(isComOpened == true && tabIndex == TAB_AC_INFO && bACUpdating == false)
                {
                    bool bInvalid = false;

                    // The lock on acData keeps the shift, the writes and the acDataPos change
                    // atomic with respect to any other code that locks acData.
                    lock (acData)
                    {
                        // Shift Data
                        if (acDataPos >= AC_DATA_WIDTH)
                        {
                            // When the table is full, every column moves one step toward index 0
                            // and the newest slot is freed, so the graph scrolls instead of
                            // stopping.
                            for (int d = 0; d < AC_GRAPH_WIDTH - 1; d++)
                            {
                                for (int i = 0; i < NUM_AC_ITEM; i++)
                                {
                                    acData[d, i] = acData[d + 1, i];
                                }
                            }
                            acDataPos--;
                        }

                        // bInvalid is not reset per item. At acDataPos 0, one bad item keeps the
                        // whole column from being committed, even if later items read fine.
                        bInvalid = false;
                        for (int i = 0; i < NUM_AC_ITEM; i++)
                        {
                            int acIndex = acItemIndex[i];
                            if (acIndex >= 0)
                            {
                                byte ival = 0;
                                if (readACMem(acParamAddr[acIndex], out ival, true))
                                {
                                    // A zero reading is treated as a missed sample for items 1 up
                                    // to TEMP_ITEMS-1. Item 0 and items from TEMP_ITEMS on accept
                                    // zero as a real value.
                                    if(ival==0 && acIndex != 0 && acIndex < TEMP_ITEMS)
                                    {
                                        bInvalid = true;
                                    }
                                    else
                                    {
                                        acData[acDataPos, i] = ival;
                                        ac_mem[acParamAddr[acIndex]] = ival;
                                        // The UI text must be set on the dispatcher thread.
                                        // acIndex and ival are declared inside the loop, so each
                                        // queued action captures its own pair of values.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            acItemTextUpdate(acIndex, ival);
                                                        }));
                                    }
                                }
                                else
                                {
                                    bInvalid = true;
                                }

                                if(bInvalid == true)
                                {
                                    // A missed sample repeats the previous column's value, so the
                                    // column can still be committed. With no previous column, the
                                    // flag stays set and acDataPos does not advance.
                                    if (acDataPos > 0)
                                    {
                                        acData[acDataPos, i] = acData[acDataPos - 1, i];
                                        bInvalid = false;
                                    }
                                }
                            }
                        }
                        if (bInvalid == false)
                        {
                            acDataPos++;
                        }
                    }

                    // A 1 ms pause between passes yields the CPU. The serial reads themselves set
                    // the real sampling rate.
                    Thread.Sleep(1);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Queues drawACGraph on the UI thread about twice a second while the AC tab is shown and
        /// the port is open. It never touches the data itself.
        /// </summary>
        private void thread_ac_graph()
        {
            while (!isClosing)
            {
                if (isComOpened==true && tabIndex == TAB_AC_INFO)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    new Action(() =>
                                                    {
                                                        drawACGraph();
                                                    }));

                    Thread.Sleep(500);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Reads one byte at a CC memory address by bit-banging pins of the FTDI device. D0 carries
        /// data out, D2 is the clock, and D1 is sampled as data in. Returns true only when a reply
        /// window echoes the address and passes the checksum. It changes the port's mode, baud rate
        /// and timeouts, so callers go through readCCMem to keep other port users out.
        /// </summary>
        private bool readCCMemCore(int addr, out byte val, bool bQuick)
        {
            bool ret = false;
            byte[] txBuffer = new byte[1];
            val = 0;

            if (isComOpened == false) return false;

            // In bit-bang mode the baud setting paces how fast the written pin states are clocked
            // out. The short 1 ms read timeout lets the receive loop below detect silence quickly.
            m_Ftdi.SetBaudRate(250);
            m_Ftdi.SetTimeouts(1, 10);
            // Mode 0 resets the chip first. Mode 0x04 is synchronous bit-bang with mask 0x05,
            // which makes D0 and D2 outputs and leaves D1 as an input. In synchronous mode every
            // byte written returns one byte of sampled pin states.
            m_Ftdi.SetBitMode(0x00, 0x00);
            m_Ftdi.SetBitMode(0x05, 0x04);

            // The request frame is 0xAB, address high, address low, 0x00, and then a checksum
            // byte. The checksum makes the low byte of the five bytes' sum equal 0xFF. Example:
            // address 0x0040 gives AB 00 40 00 14, because 0xAB+0x40+0x14 = 0xFF.
            byte[] cmd = new byte[5];
            cmd[0] = 0xab;
            cmd[1] = (byte)((addr >> 8) & 0xff);
            cmd[2] = (byte)(addr & 0xff);
            cmd[3] = 0x00;
            cmd[4] = (byte)(0xff - cmd[0] - cmd[1] - cmd[2] - cmd[3]);

            // Quick callers allow 10 full request/reply attempts, and others allow 20.
            int retryMax;
            if (bQuick == true) retryMax = 10;
            else retryMax = 20;
            for (int r=0; r<retryMax; r++)
            {
                int tx = 0;
                int rx = 0;
                // rxBits starts as all ones, so the window can only match the address after 32
                // real bits have shifted in.
                uint rxBits = 0xffffffff;

                // Each bit takes two writes. An even tx sets the data with the clock (bit 2) low,
                // and an odd tx raises the clock with the same data. That is 16 writes per byte,
                // bits LSB first. The 5 request bytes take 80 writes. Then 8 more byte-times (128
                // writes) clock with data held high so the device can answer, for 208 writes in
                // all.
                while (tx < (cmd.Length + 8)*16)
                {
                    if (tx >= cmd.Length * 16)
                    {
                        if ((tx & 1) == 0) txBuffer[0] = 0x01;
                        else txBuffer[0] = 0x05;
                    }
                    else
                    {
                        // tx/16 picks the byte and (tx/2)&7 picks the bit, LSB first. For example,
                        // tx 18 and 19 both send bit 1 of cmd[1].
                        if ((cmd[tx / 16] & (1 << ((tx / 2) & 7))) == 0)
                        {
                            if ((tx & 1) == 0) txBuffer[0] = 0x00;
                            else txBuffer[0] = 0x04;
                        }
                        else
                        {
                            if ((tx & 1) == 0) txBuffer[0] = 0x01;
                            else txBuffer[0] = 0x05;
                        }
                    }
                    // tx only advances when the write succeeds, so a failed write repeats the same
                    // half-bit instead of skipping it.
                    if (ftdiWrite(txBuffer, 1) == true) ++tx;
                }

                // Leaves the lines idle with clock and data both high.
                txBuffer[0] = 0x05;
                ftdiWrite(txBuffer, txBuffer.Length);

                byte[] rx1 = new byte[1];
                uint rx1Size = 0;

                // The read loop ends after 100 consecutive empty reads. Each one waits up to the 1
                // ms read timeout, and every byte received restarts the count.
                int readRetry = 100;

                while(readRetry > 0)
                {
                    m_Ftdi.Read(rx1, 1, ref rx1Size);
                    if (rx1Size == 1)
                    {
                        // Only odd samples are used, which are those taken in the clock-high half
                        // of each bit. Each sampled D1 level enters rxBits at bit 31 and shifts
                        // right, so after 32 bits the lowest byte holds the oldest of the last
                        // four bytes, each assembled LSB first.
                        if ((rx & 1) == 1)
                        {
                            if ((rx1[0] & (1 << 1)) != 0) rxBits = (rxBits >> 1) | 0x80000000;
                            else rxBits = (rxBits >> 1);

                            // The window is tested after every bit. It counts as a reply when byte
                            // 0 and byte 1 echo the address, byte 2 is the value and byte 3 the
                            // checksum.
                            if(((rxBits & 0xff) == (addr >> 8))
                                && ((rxBits >> 8 & 0xff) == (addr & 0xff)))
                            {
                                val = (byte)((rxBits >> 16) & 0xff);
                                byte chksum = (byte)((rxBits >> 24) & 0xff);
                                // The reply checksum covers the request header as well as the
                                // value. For address 0x0040 and value 0x12, the device must send
                                // 0x02 so that 0xAB+0x40+0x12+0x02 = 0xFF.
                                if ((((cmd[0] + cmd[1] + cmd[2] + cmd[3] + val + chksum) & 0xff) == 0xff))
                                {
                                    ret = true;
                                }
                            }
                        }

                        rx++;
                        readRetry = 100;
                    }
                    else
                    {
                        readRetry--;
                    }
                }

                // A good reply stops the retries. Otherwise the whole request is sent again.
                if (ret == true) break;
            }

            // After any attempt, the buffers are purged and the chip leaves bit-bang mode. It goes
            // back to 1923 baud with 50 ms timeouts for the port's normal use.
            m_Ftdi.Purge((uint)(FTDI.FT_PURGE.FT_PURGE_RX | FTDI.FT_PURGE.FT_PURGE_TX));
            m_Ftdi.SetBitMode(0x00, 0x00);
            m_Ftdi.SetBaudRate(1923);
            m_Ftdi.SetTimeouts(50, 50);


            return ret;
        }

        /// <summary>
        /// Serialises CC reads on lockObject. The UI thread, the scan thread and the ROM reader can
        /// all call this, and each call temporarily reconfigures the shared port.
        /// </summary>
        private bool readCCMem(int addr, out byte val, bool bQuick)
        {
            bool ret = false;
            val = 0;

            lock(lockObject)
            {
                ret = readCCMemCore(addr, out val, bQuick);
            }
            return ret;
        }

        /// <summary>
        /// Builds the CC tab's four graph selectors and starts its scan and graph threads. Each
        /// combo lists "-" first, so SelectedIndex minus one gives the item number. "-" gives -1,
        /// and no selection gives -2, and both mean an empty slot.
        /// </summary>
        private void init_cc_info_tab()
        {
            ccParamStr[0] = Properties.Resources.tb_speed;
            ccParamStr[1] = Properties.Resources.tb_rpm;

            cb_cc_graph1.Items.Clear();
            cb_cc_graph2.Items.Clear();
            cb_cc_graph3.Items.Clear();
            cb_cc_graph4.Items.Clear();

            cb_cc_graph1.Items.Add("-");
            cb_cc_graph2.Items.Add("-");
            cb_cc_graph3.Items.Add("-");
            cb_cc_graph4.Items.Add("-");

            for (int i=0; i<ccParamStr.Length; i++)
            {
                cb_cc_graph1.Items.Add(ccParamStr[i]);
                cb_cc_graph2.Items.Add(ccParamStr[i]);
                cb_cc_graph3.Items.Add(ccParamStr[i]);
                cb_cc_graph4.Items.Add(ccParamStr[i]);
            }

            img_cc.Source = bmp_cc_graph;
            clearCCGraph();

            // Takes the current combo positions as the initial slot mapping the scan thread reads.
            ccItemIndex[0] = cb_cc_graph1.SelectedIndex - 1;
            ccItemIndex[1] = cb_cc_graph2.SelectedIndex - 1;
            ccItemIndex[2] = cb_cc_graph3.SelectedIndex - 1;
            ccItemIndex[3] = cb_cc_graph4.SelectedIndex - 1;

            // Clears any manual-update state before the scan thread starts, so the scan can sample
            // at once.
            bCCUpdating = false;
            th_cc_scan = new Thread(thread_cc_scan);
            th_cc_scan.Priority = ThreadPriority.BelowNormal;
            th_cc_scan.Start();
            // Spins until the thread reports alive, so init returns only after the thread has
            // started.
            while(!th_cc_scan.IsAlive)
            {
            }

            th_cc_graph = new Thread(thread_cc_graph);
            th_cc_graph.Priority = ThreadPriority.BelowNormal;
            th_cc_graph.Start();
            while(!th_cc_graph.IsAlive)
            {
            }
        }

        private void enable_cc_info_items()
        {
            btn_cc_update.IsEnabled = true;
            tb_cc01.IsEnabled = true;
            tb_cc02.IsEnabled = true;
            tb_cc03.IsEnabled = true;
            tb_cc04.IsEnabled = true;
            tb_cc05.IsEnabled = true;
            tb_cc11.IsEnabled = true;
            tb_cc12.IsEnabled = true;
            tb_cc13.IsEnabled = true;
            tb_cc14.IsEnabled = true;
            tb_cc15.IsEnabled = true;
            tb_cc21.IsEnabled = true;
        }

        /// <summary>
        /// Empties and disables the CC fields. Clearing bCCDetected makes the next scan pass or
        /// update click identify the unit again.
        /// </summary>
        private void disable_cc_info_items()
        {
            btn_cc_update.IsEnabled = false;
            tb_cc01.IsEnabled = false; tb_cc01.Text = "";
            tb_cc02.IsEnabled = false; tb_cc02.Text = "";
            tb_cc03.IsEnabled = false; tb_cc03.Text = "";
            tb_cc04.IsEnabled = false; tb_cc04.Text = "";
            tb_cc05.IsEnabled = false; tb_cc05.Text = "";
            tb_cc11.IsEnabled = false; tb_cc11.Text = "";
            tb_cc12.IsEnabled = false; tb_cc12.Text = "";
            tb_cc13.IsEnabled = false; tb_cc13.Text = "";
            tb_cc14.IsEnabled = false; tb_cc14.Text = "";
            tb_cc15.IsEnabled = false; tb_cc15.Text = "";
            tb_cc21.IsEnabled = false; tb_cc21.Text = "";
            bCCDetected = false;
        }

        private void cc_info_tab_selected()
        {
        }

        /// <summary>
        /// Formats a converted value for CC display field index. Items 0 and 1 are decimal, and
        /// items 2 and 3 are two-digit lowercase hex. The value is truncated toward zero first, so
        /// 12.7 gives "12" and 0xA5 gives "a5". Any other index gives an empty string.
        /// </summary>
        public string ccItemStr(int index, double val)
        {
            string s = "";
            int ival = (int)val;

            switch (index)
            {
                case 0:
                    s = string.Format("{0:d}", ival);
                    break;
                case 1:
                    s = string.Format("{0:d}", ival);
                    break;
                case 2:
                    s = string.Format("{0:x2}", ival);
                    break;
                case 3:
                    s = string.Format("{0:x2}", ival);
                    break;
            }
            return s;
        }

        public void ccItemTextUpdate(int index, byte ival)
        {
            // Converts the raw byte with the item's ratio and offset. The status byte's flag
            // fields below use the raw byte, not this converted value.
            double val = ival * ccParamRatio[index] + ccParamOffset[index];
            switch (index)
            {
                case 0:
                    tb_cc01.Text = ccItemStr(index, val);
                    break;
                case 1:
                    tb_cc02.Text = ccItemStr(index, val);
                    break;
                case 2:
                    tb_cc03.Text = ccItemStr(index, val);
                    break;
                case 3:
                    tb_cc04.Text = ccItemStr(index, val);
                    break;
            }

            // Item 2 is also decoded as flags. Bit 1, bit 3 and bit 6 each drive one field. Bits
            // 4–5 form a two-bit field: 10 turns on tb_cc13, 01 tb_cc14 and 11 tb_cc15, while 00
            // leaves all three OFF. Example: 0x22 shows tb_cc05 ON and tb_cc13 ON.
            if (index == 2)
            {
                tb_cc05.Text = (ival & 2) == 2 ? "ON" : "OFF";
                tb_cc11.Text = (ival & 8) == 8 ? "ON" : "OFF";
                tb_cc12.Text = (ival & 64) == 64 ? "ON" : "OFF";
                tb_cc13.Text = (ival & 48) == 32 ? "ON" : "OFF";
                tb_cc14.Text = (ival & 48) == 16 ? "ON" : "OFF";
                tb_cc15.Text = (ival & 48) == 48 ? "ON" : "OFF";
            }

            DoEvents();
        }

        /// <summary>
        /// Manual refresh of every CC field on the UI thread. It only runs for an SVX unit, and it
        /// identifies the unit first if that has not been done.
        /// </summary>
        private void btn_cc_update_Click(object sender, RoutedEventArgs e)
        {
            if(isSVX==false)
            {
                showStatus(Properties.Resources.str_is_not_svx);
                return;
            }

            detectCCType();

            // bCCUpdating stops the scan thread from starting new graph samples during the manual
            // read. Reads already in progress still finish, because readCCMem serialises on
            // lockObject.
            bCCUpdating = true;

            btn_cc_update.IsEnabled = false;
            DoEvents();

            // Reads with the full 20 attempts, in ccParamAddr order. The first failure stops the
            // loop, so later fields keep their old text.
            for (int i=0; i < ccParamAddr.Length; i++)
            {
                byte val = 0;
                if(readCCMem(ccParamAddr[i], out val, false))
                {
                    cc_mem[ccParamAddr[i]] = val;
                    ccItemTextUpdate(i, cc_mem[ccParamAddr[i]]);
                }
                else
                {
                    break;
                }
            }

            btn_cc_update.IsEnabled = true;

            bCCUpdating = false;
        }
        /// <summary>
        /// Paints the graph bitmap white and empties the CC sample table, so the next sample is
        /// written at column 0.
        /// </summary>
        private void clearCCGraph()
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            Brush brush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            dc.DrawRectangle(brush, null, new System.Windows.Rect(0, 0, CC_GRAPH_WIDTH, CC_GRAPH_HEIGHT));
            dc.Close();
            bmp_cc_graph.Render(dv);

            for (int d = 0; d < CC_GRAPH_WIDTH; d++)
            {
                for (int i = 0; i < NUM_CC_ITEM; i++)
                {
                    ccData[d, i] = 0;
                }
            }
            ccDataPos = 0;
        }

        /// <summary>
        /// Redraws the CC graph from ccData. Each slot gets its own vertical range, and only slots
        /// showing item 0 or 1 are plotted. Slots with other items still go through the range code,
        /// but they use ccData[0, i] for both ends.
        /// </summary>
        private void drawCCGraph()
        {
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();

            Brush brush = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            dc.DrawRectangle(brush, null, new System.Windows.Rect(0, 0, CC_GRAPH_WIDTH, CC_GRAPH_HEIGHT));

            DrawSub_cc ds = new DrawSub_cc(dc, ccItemIndex);
            
            for (int i = 0; i < NUM_CC_ITEM; i++)
            {
                ds.min_ival[i] = ccData[0, i];
                ds.max_ival[i] = ccData[0, i];

                // Finds the minimum and maximum over the samples collected so far, columns 0 to
                // ccDataPos-1.
                if (ccItemIndex[i] >= 0 && ccItemIndex[i] < 2)
                {
                    for (int d = 1; d < ccDataPos; d++)
                    {
                        if (ds.min_ival[i] > ccData[d, i]) ds.min_ival[i] = ccData[d, i];
                        if (ds.max_ival[i] < ccData[d, i]) ds.max_ival[i] = ccData[d, i];
                    }
                }

                // Forces a span of at least 32 raw counts around the midpoint, clamped to 0..255.
                // Examples: 100..110 has midpoint 105 and becomes 89..121. 5..10 hits the lower
                // edge and becomes 0..32. 250..252 hits the upper edge and becomes 223..255.
                int wideVal = ds.max_ival[i] - ds.min_ival[i];
                int pivot = (ds.max_ival[i] + ds.min_ival[i])/2;
                if(wideVal < 32)
                {
                    wideVal = 32;
                    if((pivot - wideVal/2) < 0)
                    {
                        ds.min_ival[i] = 0;
                        ds.max_ival[i] = wideVal;
                    }
                    else if((pivot + wideVal/2) > 255)
                    {
                        ds.min_ival[i] = 255-wideVal;
                        ds.max_ival[i] = 255;
                    }
                    else
                    {
                        ds.min_ival[i] = pivot - wideVal/2;
                        ds.max_ival[i] = pivot + wideVal/2;
                    }
                }
            }

            // Turns the raw range into display units with the same ratio and offset as the text
            // fields. Other slots keep their raw range.
            for (int i = 0; i < NUM_CC_ITEM; i++)
            {
                if (ccItemIndex[i] >= 0 && ccItemIndex[i] < 2)
                {
                    ds.max_val[i] = ds.max_ival[i] * ccParamRatio[ccItemIndex[i]] + ccParamOffset[ccItemIndex[i]];
                    ds.min_val[i] = ds.min_ival[i] * ccParamRatio[ccItemIndex[i]] + ccParamOffset[ccItemIndex[i]];
                }
                else
                {
                    ds.max_val[i] = ds.max_ival[i];
                    ds.min_val[i] = ds.min_ival[i];
                }
            }

            ds.draw_guide_line();

            // With no samples there is nothing to plot, so only the background and guide lines are
            // drawn. Otherwise each plotted series starts at column 0 and continues to
            // ccDataPos-1.
            if (ccDataPos > 0)
            {
                for (int i = 0; i < NUM_CC_ITEM; i++)
                {
                    if (ccItemIndex[i] >= 0 && ccItemIndex[i] < 2)
                    {
                        ds.first(i, ccData[0, i]);

                        for (int d = 1; d < ccDataPos; d++)
                        {
                            ds.draw(i, d, ccData[d, i]);
                        }
                    }
                }
            }

            dc.Close();
            bmp_cc_graph.Render(dv);
        }

        /// <summary>
        /// Changing what a slot shows also resets ccDataPos, under the same lock the scan thread
        /// uses. This way samples of the old item are never drawn with the new item's scale.
        /// </summary>
        private void cb_cc_graph1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (ccData)
            {
                ccItemIndex[0] = cb_cc_graph1.SelectedIndex - 1;
                ccDataPos = 0;
            }
            drawCCGraph();
        }

        private void cb_cc_graph2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (ccData)
            {
                ccItemIndex[1] = cb_cc_graph2.SelectedIndex - 1;
                ccDataPos = 0;
            }
            drawCCGraph();
        }

        private void cb_cc_graph3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (ccData)
            {
                ccItemIndex[2] = cb_cc_graph3.SelectedIndex - 1;
                ccDataPos = 0;
            }
            drawCCGraph();
        }

        private void cb_cc_graph4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (ccData)
            {
                ccItemIndex[3] = cb_cc_graph4.SelectedIndex - 1;
                ccDataPos = 0;
            }
            drawCCGraph();
        }

        /// <summary>
        /// Identifies the CC unit once, from its I/O bytes at addresses 1 to ccIo.Length-1. Address
        /// 0 is not read. The scan thread and the update button both call this, so the text box is
        /// set through its dispatcher.
        /// </summary>
        private void detectCCType()
        {
            string ccCode = "";
            // Skips all reads once a unit is identified. disable_cc_info_items clears the flag.
            if (bCCDetected == true) return;

            byte val = 0;
            for (int i = 1; i < ccIo.Length; i++)
            {
                if(readCCMem(i, out val, true)==true)
                {
                    ccIo[i] = val;
                }
                else
                {
                    // Any failed read blanks the type field, reports the error and returns with
                    // bCCDetected still false, so the next scan pass tries again.
                    tb_cc21.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            tb_cc21.Text = "";
                        }));
                    showStatus(Properties.Resources.str_cc_err);
                    return;
                }
            }

            // Seven flags come from the I/O bytes. One is the high nibble of ccIo[1]. Five are
            // bits 1, 2, 3, 5 and 6 of ccIo[2]. The last is set when either bit 1 or bit 2 of
            // ccIo[3] is set.
            bool b_io_high = ((ccIo[1] & 0xf0) != 0x00);

            bool b_habit_mem = ((ccIo[2] & 0x02) != 0x00);
            bool b_dw = ((ccIo[2] & 0x04) != 0x00);
            bool b_sta = ((ccIo[2] & 0x08) != 0x00);
            bool b_dev_det = ((ccIo[2] & 0x20) != 0x00);
            bool b_4x4 = ((ccIo[2] & 0x40) != 0x00);

            bool b_direct_eco = ((ccIo[3] & 0x06) != 0x00);

            // Three exact flag combinations map to fixed codes. Any other combination shows the
            // unknown text followed by seven digits in the order io_high, 4x4, dev_det, sta, dw,
            // habit_mem, direct_eco. For example, 4x4 and dev_det alone give "0110000".
            if (b_io_high == true && b_4x4 == true && b_dev_det == false && b_sta == false
                && b_dw == false && b_habit_mem == false && b_direct_eco == false) { ccCode = "87022PA000"; }
            else if (b_io_high == false && b_4x4 == true && b_dev_det == true && b_sta == false
                && b_dw == false && b_habit_mem == false && b_direct_eco == false) { ccCode = "87022PA000M"; }
            else if (b_io_high == false && b_4x4 == true && b_dev_det == true && b_sta == false
                && b_dw == false && b_habit_mem == false && b_direct_eco == true) { ccCode = "87022PA020"; }
            else { ccCode = Properties.Resources.tb_unknown + " "
                    + (b_io_high ? "1" : "0")
                    + (b_4x4 ? "1" : "0")
                    + (b_dev_det ? "1" : "0")
                    + (b_sta ? "1" : "0")
                    + (b_dw ? "1" : "0")
                    + (b_habit_mem ? "1" : "0")
                    + (b_direct_eco ? "1" : "0"); }

            tb_cc21.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                      new Action(() =>
                      {
                          tb_cc21.Text = ccCode;
                      }));

            // Only set after a full set of reads, so a partly read unit is never marked as
            // identified.
            bCCDetected = true;
        }

        /// <summary>
        /// Worker loop for the CC tab. It mirrors the AC scan, but first identifies the unit, reads
        /// with full retries, and accepts zero as a value. It only samples when bCCUpdating is
        /// false.
        /// </summary>
        private void thread_cc_scan()
        {
            while (!isClosing)
            {
                if (isComOpened == true && tabIndex == TAB_CC)
                {
                    if (bCCDetected == false)
                    {
                        detectCCType();
                    }

                    if (bCCUpdating == false)
                    {
                        bool bInvalid = false;

                        lock (ccData)
                        {
                            // Shift Data
                            if (ccDataPos >= CC_DATA_WIDTH)
                            {
                                for (int d = 0; d < CC_GRAPH_WIDTH - 1; d++)
                                {
                                    for (int i = 0; i < NUM_CC_ITEM; i++)
                                    {
                                        ccData[d, i] = ccData[d + 1, i];
                                    }
                                }
                                ccDataPos--;
                            }

                            bInvalid = false;
                            // Each slot with an item reads that item's address. The raw value goes
                            // into the graph table and into cc_mem, and the text update goes to
                            // the UI thread. ccIndex and ival are per iteration, so each queued
                            // action keeps its own pair.
                            for (int i = 0; i < NUM_CC_ITEM; i++)
                            {
                                int ccIndex = ccItemIndex[i];
                                if (ccIndex >= 0)
                                {
                                    byte ival = 0;
                                    if (readCCMem(ccParamAddr[ccIndex], out ival, false) == true)
                                    {
                                        ccData[ccDataPos, i] = ival;
                                        cc_mem[ccParamAddr[ccIndex]] = ival;

                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                        new Action(() =>
                                                        {
                                                            ccItemTextUpdate(ccIndex, ival);
                                                        }));
                                    }
                                    else
                                    {
                                        // A failed read repeats the previous column's value. Only
                                        // at column 0, where nothing can be repeated, is the
                                        // column held back. Once the flag is set it stays set for
                                        // the rest of the column.
                                        if (ccDataPos > 0)
                                        {
                                            ccData[ccDataPos, i] = ccData[ccDataPos - 1, i];
                                        }
                                        else
                                        {
                                            bInvalid = true;
                                        }
                                    }
                                }
                            }

                            // Advances only when every slot produced a value. A rejected column is
                            // overwritten on the next pass.
                            if (bInvalid == false)
                            {
                                ccDataPos++;
                            }
                        }

                        Thread.Sleep(1);
                    }
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Queues drawCCGraph on the UI thread about twice a second while the CC tab is shown and
        /// the port is open.
        /// </summary>
        private void thread_cc_graph()
        {
            while (!isClosing)
            {
                if (isComOpened == true && tabIndex == TAB_CC)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                    new Action(() =>
                                                    {
                                                        drawCCGraph();
                                                    }));

                    Thread.Sleep(500);
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Sets up the memory dump tab. The range combo gets two entries and starts on the last
        /// one, the read and failure marks are cleared, and the background reader is started.
        /// </summary>
        private void init_cc_rom_tab()
        {
            ccRomReadStr[0] = Properties.Resources.str_io_area;
            ccRomReadStr[1] = Properties.Resources.str_ram_area;
            cb_cc_rom.Items.Clear();
            for (int i=0; i<ccRomReadStr.Length; i++)
            {
                cb_cc_rom.Items.Add(ccRomReadStr[i]);
            }
            // readCcMemKind is set directly as well, because the thread reads it and must not
            // depend on the SelectionChanged event firing.
            cb_cc_rom.SelectedIndex = cb_cc_rom.Items.Count - 1;
            readCcMemKind = cb_cc_rom.Items.Count - 1;

            Array.Clear(read_cc_mem, 0, read_cc_mem.Length);
            Array.Clear(read_cc_mem_valid, 0, read_cc_mem_valid.Length);
            Array.Clear(read_cc_mem_failed, 0, read_cc_mem_failed.Length);

            updateCCMemDump();
            update_cc_dump_pos(0);

            th_cc_rom_read = new Thread(thread_cc_rom_read);
            th_cc_rom_read.Priority = ThreadPriority.BelowNormal;
            th_cc_rom_read.Start();
            while(!th_cc_rom_read.IsAlive)
            {
            }
        }

        private void enable_cc_rom_items()
        {
            btn_cc_rom_read.IsEnabled = true;
        }

        private void disable_cc_rom_items()
        {
            btn_cc_rom_read.IsEnabled = false;
        }

        /// <summary>
        /// Builds the hex view of read_cc_mem. It shows ccDispLines rows of 16 bytes, starting at
        /// ccDumpPos rounded down to 16. For example, ccDumpPos 0x45 starts the view at 0x40. Green
        /// marks bytes read successfully, gray marks bytes that failed, and unread bytes have no
        /// background.
        /// </summary>
        private void updateCCMemDumpSub()
        {
            FlowDocument document = new FlowDocument();

            Paragraph para = new Paragraph();

            int pos = (ccDumpPos / 16) * 16;
            int pos_max = pos + ccDispLines*16;

            for (int j = pos; j < pos_max; j += 16)
            {
                // Rows starting past the end of the buffer are left out, so the view just ends
                // early near the top of memory.
                if (j < read_cc_mem.Length)
                {
                    // Set Address
                    para.Inlines.Add(new Run(string.Format("{0:X4} :", j)));

                    for (int i = 0; i < 16; i++)
                    {
                        Run run_val = new Run(string.Format(" {0:X2}", read_cc_mem[j + i]));
                        if (read_cc_mem_valid[j + i] == true) run_val.Background = b_green;
                        else if (read_cc_mem_failed[j + i] == true) run_val.Background = b_gray;
                        para.Inlines.Add(run_val);
                    }

                    // \n を作成
                    para.Inlines.Add(new Run("\n"));
                }
            }

            document.Blocks.Add(para);
            // WPF controls can only be changed on their own thread. When the caller is already on
            // that thread, the document is assigned at once, and otherwise the assignment is
            // queued.
            if (rtb_cc_mem_dump.Dispatcher.CheckAccess() == true)
                rtb_cc_mem_dump.Document = document;
            else
            {
                rtb_cc_mem_dump.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        rtb_cc_mem_dump.Document = document;
                    }));
            }

        }
        /// <summary>
        /// Always builds the dump on the UI thread. Invoke is synchronous, so a worker that calls
        /// this waits until the view is rebuilt.
        /// </summary>
        private void updateCCMemDump()
        {
            if (rtb_cc_mem_dump.Dispatcher.CheckAccess() == true)
                updateCCMemDumpSub();
            else
            {
                rtb_cc_mem_dump.Dispatcher.Invoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        updateCCMemDumpSub();
                    }));
            }
        }

        private void pb_cc_rom_read_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            tb_cc_rom_read_progress.Text = pb_cc_rom_read.Value.ToString() + "%";
        }

        /// <summary>
        /// Scrolls the dump just enough to show addr, and rebuilds only when the window moves. If
        /// addr is above the window, its row becomes the top. If it is below, its row becomes the
        /// last one. Example with 8 lines: ccDumpPos 0 and addr 0x84 give a new top of 0x10,
        /// showing 0x10..0x8F.
        /// </summary>
        private void update_cc_dump_pos(int addr)
        {
            if (addr < ccDumpPos)
            {
                ccDumpPos = (addr/16) * 16;
                updateCCMemDump();
            }
            else if (addr >= (ccDumpPos + (ccDispLines*16)))
            {
                ccDumpPos = ((addr/16) - ccDispLines + 1) * 16;
                updateCCMemDump();
            }
        }

        private void cb_cc_rom_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            readCcMemKind = cb_cc_rom.SelectedIndex;
        }

        /// <summary>
        /// Background reader for the memory dump. It idles until isCcRomReadRun is set, then reads
        /// the chosen range byte by byte. Bytes already marked valid or failed are skipped, so a
        /// second run only fills gaps and never retries failed bytes. It clears the flag and
        /// restores the button when it finishes, aborts or loses the port.
        /// </summary>
        private void thread_cc_rom_read()
        {
            while (!isClosing)
            {
                if (isComOpened == true)
                {
                    if (isCcRomReadRun == true)
                    {
                        // Kind 0 reads 0x00–0x3F, kind 1 reads 0x40–0xFF and kind 2 reads
                        // 0x1000–0x1FFF. Any other value reads 0x0000–0x1FFF.
                        int startAddr = 0;
                        int lastAddr = 0x1fff;
                        switch (readCcMemKind)
                        {
                            case 0: startAddr = 0; lastAddr = 0x3f; break;
                            case 1: startAddr = 0x40; lastAddr = 0xff; break;
                            case 2: startAddr = 0x1000; lastAddr = 0x1fff; break;
                        }

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                  new Action(() =>
                                                  {
                                                      pb_cc_rom_read.Value = 0;
                                                      tb_cc_rom_read_progress.Text = pb_cc_rom_read.Value.ToString() + "%";
                                                  }));
                        DoEvents();

                        int addr = startAddr;
                        int failCount = 0;
                        do
                        {
                            byte val = 0;

                            // A failed address is not advanced past here. On the next pass its
                            // failed mark sends it to the plain addr++ branch.
                            if (read_cc_mem_valid[addr] == false && read_cc_mem_failed[addr] == false)
                            {
                                if (readCCMem(addr, out val, false) == true)
                                {
                                    read_cc_mem[addr] = val;
                                    read_cc_mem_valid[addr] = true;

                                    addr++;

                                    // Every fourth byte refreshes the dump, scroll position and
                                    // progress. Example: range 0x40–0xFF with addr reaching 0x80
                                    // gives 0x40*100/0xC0 = 33%. All three fixed ranges end one
                                    // byte before a multiple of 4, so their last byte lands here
                                    // at 100%. The following branch covers only ranges that end
                                    // elsewhere.
                                    if ((addr & 3) == 0)
                                    {
                                        updateCCMemDump();
                                        update_cc_dump_pos(addr);
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                      new Action(() =>
                                                                      {
                                                                          pb_cc_rom_read.Value = (addr - startAddr) * 100 / (lastAddr + 1 - startAddr);
                                                                      }));

                                    }
                                    else if (addr > lastAddr)
                                    {
                                        updateCCMemDump();
                                        update_cc_dump_pos(addr);
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                                       new Action(() =>
                                                                       {
                                                                           pb_cc_rom_read.Value = 100;
                                                                           tb_cc_rom_read_progress.Text = pb_cc_rom_read.Value.ToString() + "%";
                                                                       }));
                                    }
                                    DoEvents();
                                }
                                else
                                {
                                    // failCount is never reset during a run, so the tenth failed
                                    // byte in total ends the run, even if the failures are spread
                                    // out. The status shows the address where the run stopped.
                                    read_cc_mem_failed[addr] = true;
                                    if (10 <= ++failCount)
                                    {
                                        showStatus(Properties.Resources.str_read_fail + String.Format("Addr:{0:X4}", addr));
                                        addr++;
                                        break;
                                    }
                                }
                            }
                            else addr++;

                        } while (addr <= lastAddr && isCcRomReadRun == true);


                        // Reached on completion, abort or the failure limit. The button's label is
                        // restored and it is enabled again here, because an abort click leaves it
                        // disabled until this loop has really stopped.
                        isCcRomReadRun = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                      new Action(() =>
                                                      {
                                                          btn_cc_rom_read.Content = Properties.Resources.btn_cc_read;
                                                          btn_cc_rom_read.IsEnabled = true;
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
                    // If the port closes mid-run, the request is dropped and the button is reset,
                    // so the run does not resume when the port reopens.
                    if (isCcRomReadRun == true)
                    {
                        isCcRomReadRun = false;
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                                      new Action(() =>
                                                      {
                                                          btn_cc_rom_read.Content = Properties.Resources.btn_cc_read;
                                                          btn_cc_rom_read.IsEnabled = true;
                                                      }));
                    }
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Toggles the background read. Starting sets the flag and relabels the button as abort.
        /// Aborting disables the button and clears the flag, and the reader thread re-enables the
        /// button once it has stopped.
        /// </summary>
        private void btn_cc_rom_read_Click(object sender, RoutedEventArgs e)
        {
            if (isCcRomReadRun == false)
            {
                btn_cc_rom_read.Content = Properties.Resources.btn_abort;
                isCcRomReadRun = true;
            }
            else
            {
                btn_cc_rom_read.IsEnabled = false;
                isCcRomReadRun = false;
            }
        }

        /// <summary>
        /// Saves the whole read_cc_mem buffer, unread zero bytes included. A file-open dialog is
        /// used as a save picker: CheckFileExists is false, so a new name is accepted.
        /// </summary>
        private void btn_cc_rom_save_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.FileName = "";
            ofd.Title = Properties.Resources.str_save_filename;
            ofd.Filter = "bin files |*.bin";
            ofd.RestoreDirectory = true;
            ofd.CheckFileExists = false;
            ofd.CheckPathExists = true;

            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // OK ボタンがクリックされたとき
                string dir = System.IO.Path.GetDirectoryName(ofd.FileName);
                string fname = System.IO.Path.GetFileName(ofd.FileName);

                System.IO.FileStream f = null;

                try
                {
                    // FileMode.Create overwrites an existing file. Any open or write error only
                    // shows a status message, and finally disposes the stream in both cases.
                    f = new System.IO.FileStream(dir + "\\" + fname, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    f.Write(read_cc_mem, 0, read_cc_mem.Length);
                }
                catch (Exception)
                {
                    if (tb_status != null)
                        showStatus(string.Format(Properties.Resources.fmt_cannot_open, fname));
                    return;
                }
                finally
                {
                    if (f != null) f.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends two 0x12 bytes and then drains whatever the device sends back, discarding it. It
        /// returns after 8 consecutive polls with no data (about 1 ms each) or as soon as the
        /// driver reports a status error.
        /// </summary>
        private void sendStop()
        {
            if (isComOpened == false) return;

            byte[] txBuffer = new byte[2];

            txBuffer[0] = 0x12;
            txBuffer[1] = 0x12;
            ftdiWrite(txBuffer, txBuffer.Length);

            // Responceが無くなるまで読み捨てる
            uint readSize = 0;
            uint rxSize = 0;
            uint readRetry = 8;
            FTDI.FT_STATUS ftStatus = FTDI.FT_STATUS.FT_INVALID_PARAMETER;

            while (readRetry > 0)
            {
                // Check status
                ftStatus = m_Ftdi.GetRxBytesAvailable(ref rxSize);

                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    break;
                }

                if (rxSize > 0)
                {
                    byte[] readBuffer = new byte[rxSize];
                    // Each time data is found, the two bytes are sent again before reading, and
                    // the idle count restarts. Draining therefore lasts until the device has been
                    // silent for the whole count.
                    ftdiWrite(txBuffer, txBuffer.Length);
                    m_Ftdi.Read(readBuffer, rxSize, ref readSize);
                    readRetry = 8;
                }
                else
                {
                    readRetry--;
                    Thread.Sleep(1);
                }
            }
        }
    }




}
