/*
 * Implements the window's 4WS tabs: a trouble-code view, a live parameter view with a scrolling
 * graph, and a memory dump. All device access goes through read4WSMem and write4WSMem, which
 * serialize on lockObject and exchange 0x92/0xAA command frames over the FTDI link, accepting a
 * reply only once its address bytes echo the request. Bytes that are read are cached in fws_mem by
 * address. The info tab starts a sampling thread that appends one column per pass to fwsData under
 * lock(fwsData), and a second thread that asks the dispatcher for a redraw about every 500 ms; the
 * combo-box handlers reset that buffer under the same lock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.IO.Ports;
using System.Windows.Threading;
using System.Windows.Resources;
using FTD2XX_NET;

namespace SelectMonitor_for_Windows
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Initialize Tabs
		#region 4WS Diag Tab
		/// <summary>
		/// Entries here line up by index with err4WSCurrAddr, err4WSPrevAddr and err4WSBit: message
		/// i is shown when bit err4WSBit[i] of the byte at the matching address is set.
		/// </summary>
		void init_4ws_diag_tab() {
			err4WSStr[ 0] = Properties.Resources.tb_4ws_trouble_11;
			err4WSStr[ 1] = Properties.Resources.tb_4ws_trouble_13;
			err4WSStr[ 2] = Properties.Resources.tb_4ws_trouble_14;
			err4WSStr[ 3] = Properties.Resources.tb_4ws_trouble_21;
			err4WSStr[ 4] = Properties.Resources.tb_4ws_trouble_22;
			err4WSStr[ 5] = Properties.Resources.tb_4ws_trouble_31;
			err4WSStr[ 6] = Properties.Resources.tb_4ws_trouble_32;
			err4WSStr[ 7] = Properties.Resources.tb_4ws_trouble_33;
			err4WSStr[ 8] = Properties.Resources.tb_4ws_trouble_34;
			err4WSStr[ 9] = Properties.Resources.tb_4ws_trouble_35;
			err4WSStr[10] = Properties.Resources.tb_4ws_trouble_36;
			err4WSStr[11] = Properties.Resources.tb_4ws_trouble_37;
			err4WSStr[12] = Properties.Resources.tb_4ws_trouble_41;
			err4WSStr[13] = Properties.Resources.tb_4ws_trouble_42;
			err4WSStr[14] = Properties.Resources.tb_4ws_trouble_43;
			err4WSStr[15] = Properties.Resources.tb_4ws_trouble_44;
			err4WSStr[16] = Properties.Resources.tb_4ws_trouble_45;
		}
		void enable_4ws_diag_items() {
			btn_4ws_diag.IsEnabled   =true;
			btn_4ws_prev_clr.IsEnabled=true;
		}
		void disable_4ws_diag_items() {
			btn_4ws_diag.IsEnabled   =false;
			btn_4ws_prev_clr.IsEnabled=false;
		}
		/// <summary>
		/// Reads the current-code bytes FF0A–FF0E, then the stored-code bytes FF02–FF06, into
		/// fws_mem. The nested ifs stop at the first failed read, so any later bytes keep whatever
		/// value was cached before.
		/// </summary>
		void read4WSTroubleCode() {
			// SVXのみ対応
			if(!isSVX)return;
			byte val=0;
			if(read4WSMem(0xFF0A, out val)) {
				fws_mem[0xFF0A]=val;
				if(read4WSMem(0xFF0B, out val)) {
					fws_mem[0xFF0B]=val;
					if(read4WSMem(0xFF0C, out val)) {
						fws_mem[0xFF0C]=val;
						if(read4WSMem(0xFF0D, out val)) {
							fws_mem[0xFF0D]=val;
							if(read4WSMem(0xFF0E, out val)) {
								fws_mem[0xFF0E]=val;
							}
						}
					}
				}
			}

			bool err=false;
			// The header prints four bytes with the highest address first, e.g. FF0A=01, FF0B=00,
			// FF0C=20, FF0D=00 gives "00200001"; FF0E is read but not printed.
			tb_4ws_curr.Text=string.Format("{3:X2}{2:X2}{1:X2}{0:X2}\n", fws_mem[0xFF0A], fws_mem[0xFF0B], fws_mem[0xFF0C], fws_mem[0xFF0D]);
			for(int i=0;i<err4WSCurrAddr.Length;i++) {
				if((fws_mem[err4WSCurrAddr[i]]&(1<<err4WSBit[i]))!=0) {
					tb_4ws_curr.Text+=err4WSStr[i]+"\n";
					err=true;
				}
			}
			// With no bit set, the hex header is replaced as well, so only the no-trouble message
			// remains.
			if(!err) {
				tb_4ws_curr.Text=Properties.Resources.str_no_trouble_code+"\n";
			}
			DoEvents();

			if(read4WSMem(0xFF02, out val)) {
				fws_mem[0xFF02]=val;
				if(read4WSMem(0xFF03, out val)) {
					fws_mem[0xFF03]=val;
					if(read4WSMem(0xFF04, out val)) {
						fws_mem[0xFF04]=val;
						if(read4WSMem(0xFF05, out val)) {
							fws_mem[0xFF05]=val;
							if(read4WSMem(0xFF06, out val)) {
								fws_mem[0xFF06]=val;
							}
						}
					}
				}
			}
			tb_4ws_prev.Text=string.Format("{3:X2}{2:X2}{1:X2}{0:X2}\n", fws_mem[0xFF02], fws_mem[0xFF03], fws_mem[0xFF04], fws_mem[0xFF05]);
			err=false;
			for(int i=0;i<err4WSCurrAddr.Length;i++) {
				if((fws_mem[err4WSPrevAddr[i]]&(1<<err4WSBit[i]))!=0) {
					tb_4ws_prev.Text+=err4WSStr[i]+"\n";
					err=true;
				}
			}
			if(!err) {
				tb_4ws_prev.Text=Properties.Resources.str_no_trouble_code+"\n";
			}
		}
		/// <summary>
		/// The button stays disabled during the serial reads and is re-enabled afterwards, whether
		/// or not the reads succeed.
		/// </summary>
		private void btn_4ws_diag_Click(object sender, RoutedEventArgs e) {
			btn_4ws_diag.IsEnabled=false;
			DoEvents();
			if(isSVX) {
				read4WSTroubleCode();
			}
			btn_4ws_diag.IsEnabled=true;
		}
		private void btn_4ws_list_Click(object sender, RoutedEventArgs e) {
			new TroubleCodeDialog_4ws().ShowDialog();
		}
		/// <summary>
		/// Writes 0 only to those bytes of FF02–FF06 whose cached value is nonzero, so it depends
		/// on fws_mem from an earlier diag read. After the first failed write, ret stays false and
		/// no more writes are tried. The text is cleared only if every write succeeded.
		/// </summary>
		private void btn_4ws_prev_clr_Click(object sender, RoutedEventArgs e) {
			if(!isSVX)return;
			btn_4ws_diag.IsEnabled=false;
			bool ret=true;
			for(int i=0;i<5;i++) {
				if(ret && fws_mem[0xFF02+i]!=0) {
					ret=write4WSMem(0xFF02+i, 0);
					if(ret) {
						fws_mem[0xFF02+i]=0;
					}
				}
			}
			if(ret)tb_4ws_prev.Text="";
			btn_4ws_diag.IsEnabled=true;
		}
		#endregion

		/// <summary>
		/// Sends a dummy read of 0xFFFF, then the real read, each as two 4-byte 0x92 frames. It
		/// expects a 3-byte reply of address high, address low and value. Bytes are fed through a
		/// 3-byte sliding window until the first two match the requested address.
		/// </summary>
		bool read4WSMemCore(int addr, out byte val) {
			val=0;
			if(!isComOpened)return false;

			sendStop();
			flush_com_read();

			// The address bytes here are replaced below; the echo of this first frame carries
			// FFFF, so the window discards it unless addr is FFFF.
			byte[] txData=new byte[8] { 0x92, 0xff, 0xff, 0x00, 0x92, 0xff, 0xff, 0x00 };
			if(!ftdiWrite(txData, txData.Length))return false;

			// Big-endian address in bytes 1–2 and 5–6; for example, addr 0xFF0A gives 0xFF, 0x0A.
			txData[1]=(byte)(addr>>8);
			txData[2]=(byte)(addr);
			txData[5]=(byte)(addr>>8);
			txData[6]=(byte)(addr);
			if(!ftdiWrite(txData, txData.Length))return false;
			byte[] rxData=new byte[3];
			int rx_cnt=0;
			// The timeout counts 1 ms sleeps with no input. It is reset on every byte received, so
			// it measures silence, not total time.
			int cmd_th=CMD_TIMEOUT*txData.Length+10;
			int cmd_retry=CMD_RETRY;
			int retry=0;
			while(rx_cnt<3) {
				int c=ftdiGetChar();
				if(c>=0) {
					rxData[rx_cnt++]=(byte)c;
					cmd_th=CMD_TIMEOUT*txData.Length+10;
					if(rx_cnt==3) {
						if(rxData[0]==txData[1] && rxData[1]==txData[2]) {
							break;
						}
						else {
							// On a mismatch the oldest byte is dropped and the window shifts by
							// one, so a reply that starts mid-stream can still be aligned.
							rxData[0]=rxData[1];
							rxData[1]=rxData[2];
							rxData[2]=0;
							rx_cnt--;
							retry++;
							// retry counts mismatched bytes since the last send. After 31 of them,
							// or after a silence timeout, the frame is sent again and cmd_retry is
							// used up by one; the read fails once it reaches zero.
							if(retry>30) {
								if(--cmd_retry<=0)return false;
								retry=0;
								ftdiWrite(txData, txData.Length);
							}
						}
					}
				}
				else {
					Thread.Sleep(1);
					if(--cmd_th<=0) {
						if(--cmd_retry<=0)return false;
						ftdiWrite(txData, txData.Length);
						cmd_th=CMD_TIMEOUT*txData.Length+10;
					}
				}
			}
			val=rxData[2];
			return true;
		}

		/// <summary>
		/// The lock keeps the scan thread, the memory-read thread and UI handlers from interleaving
		/// frames on the shared port; val is 0 when the read fails.
		/// </summary>
		bool read4WSMem(int addr, out byte val) {
			bool ret=false;
			val=0;
			lock(lockObject) {
				ret=read4WSMemCore(addr, out val);
			}
			return ret;
		}

		/// <summary>
		/// Builds 16 bytes: two 0x92 frames for addr, then two 0xAA frames carrying val. It
		/// succeeds only after the address echo has matched twice, then sends a stop. The third
		/// byte of each reply is not compared with val.
		/// </summary>
		bool write4WSMemCore(int addr, byte val) {
			if(!isComOpened)return false;

			sendStop();
			flush_com_read();

			byte[] txData=new byte[16];
			for(int i=0;i<2;i++) {
				// 先頭の0x92コマンド x2
				txData[i*4+ 0]=0x92;
				txData[i*4+ 1]=(byte)(addr>>8);
				txData[i*4+ 2]=(byte)(addr);
				txData[i*4+ 3]=0x00;
			}
			for(int i=2;i<4;i++) {
				// 0xAAコマンド x2
				txData[i*4+ 0]=0xAA;
				txData[i*4+ 1]=(byte)(addr>>8);
				txData[i*4+ 2]=(byte)(addr);
				txData[i*4+ 3]=val;
			}

			// 送信バッファへ格納し送信要求
			if(!ftdiWrite(txData, txData.Length))return false;

			// 送られてきたデータが送信データと一致するか チェック
			byte[] rxData=new byte[3];
			int rx_cnt=0;
			// The first timeout lacks the +10 used after each received byte and after each resend.
			int cmd_th=CMD_TIMEOUT*txData.Length;
			int cmd_retry=CMD_RETRY;
			int retry=0;
			bool r_back=false;
			while(rx_cnt<3) {
				int c=ftdiGetChar();
				if(c>=0) {
					rxData[rx_cnt++]=(byte)c;
					cmd_th=CMD_TIMEOUT*txData.Length+10;
					if(rx_cnt==3) {
						// ラップした送信データと一致したら終了
						if(rxData[0]==txData[1] && rxData[1]==txData[2]) {
							if(r_back)break;
							else r_back=true;
							rx_cnt=0;
						}
						else {
							rxData[0]=rxData[1];
							rxData[1]=rxData[2];
							rxData[2]=0;
							rx_cnt--;
							retry++;
							if(retry>30) {
								if(--cmd_retry<=0)return false;
								retry=0;
								ftdiWrite(txData, txData.Length);
							}
						}
					}
					Thread.Sleep(1);
				}
				else {
					Thread.Sleep(1);
					if(--cmd_th<=0) {
						if(--cmd_retry<=0)return false;
						ftdiWrite(txData, txData.Length);
						cmd_th=CMD_TIMEOUT*txData.Length;
					}
				}
			}

			sendStop();
			return true;

		}
		bool write4WSMem(int addr, byte data) {
			bool ret=false;
			lock(lockObject) {
				ret=write4WSMemCore(addr, data);
			}
			return ret;
		}

		#region 4WS Info Tab
		/// <summary>
		/// Each combo list gets "-" at index 0 and then the parameter names, so SelectedIndex-1 is
		/// the parameter index. "-" gives -1 and no selection gives -2, and both count as an unused
		/// channel.
		/// </summary>
		void init_4ws_info_tab() {
			fwsParamStr[0]=Properties.Resources.tb_speed_rear;
			fwsParamStr[1]=Properties.Resources.tb_speed_front;
			cb_4ws_graph1.Items.Clear();
			cb_4ws_graph2.Items.Clear();
			cb_4ws_graph3.Items.Clear();
			cb_4ws_graph4.Items.Clear();
			cb_4ws_graph1.Items.Add("-");
			cb_4ws_graph2.Items.Add("-");
			cb_4ws_graph3.Items.Add("-");
			cb_4ws_graph4.Items.Add("-");
			for(int i=0;i<fwsParamStr.Length;i++) {
				cb_4ws_graph1.Items.Add(fwsParamStr[i]);
				cb_4ws_graph2.Items.Add(fwsParamStr[i]);
				cb_4ws_graph3.Items.Add(fwsParamStr[i]);
				cb_4ws_graph4.Items.Add(fwsParamStr[i]);
			}
			img_4ws.Source=bmp_4ws_graph;
			clear4WSGraph();
			fwsItemIndex[0]=cb_4ws_graph1.SelectedIndex-1;
			fwsItemIndex[1]=cb_4ws_graph2.SelectedIndex-1;
			fwsItemIndex[2]=cb_4ws_graph3.SelectedIndex-1;
			fwsItemIndex[3]=cb_4ws_graph4.SelectedIndex-1;
			// Cleared before the threads start, because the sampling thread idles while it is
			// true.
			b4WSUpdating=false;

			// Each start is followed by a busy-wait until the thread reports alive.
			th_4ws_scan=new Thread(new ThreadStart(thread_4ws_scan));
			th_4ws_scan.Priority=ThreadPriority.BelowNormal;
			th_4ws_scan.Start();
			while(!th_4ws_scan.IsAlive);

			th_4ws_graph=new Thread(new ThreadStart(thread_4ws_graph));
			th_4ws_graph.Priority=ThreadPriority.BelowNormal;
			th_4ws_graph.Start();
			while(!th_4ws_graph.IsAlive);
		}

		void enable_4ws_info_items() {
			btn_4ws_update.IsEnabled=true;
			tb_4ws01.IsEnabled=true;
			tb_4ws02.IsEnabled=true;
			tb_4ws03.IsEnabled=true;
			tb_4ws04.IsEnabled=true;
			tb_4ws05.IsEnabled=true;
			tb_4ws11.IsEnabled=true;
			tb_4ws12.IsEnabled=true;
			tb_4ws13.IsEnabled=true;
			tb_4ws14.IsEnabled=true;
			tb_4ws15.IsEnabled=true;
			tb_4ws21.IsEnabled=true;
			tb_4ws22.IsEnabled=true;
			tb_4ws23.IsEnabled=true;
		}
		/// <summary>
		/// Besides disabling the fields, their text is cleared so stale values are not left on
		/// screen.
		/// </summary>
		void disable_4ws_info_items() {
			btn_4ws_update.IsEnabled=false;
			tb_4ws01.IsEnabled=false;
			tb_4ws01.Text="";
			tb_4ws02.IsEnabled=false;
			tb_4ws02.Text="";
			tb_4ws03.IsEnabled=false;
			tb_4ws03.Text="";
			tb_4ws04.IsEnabled=false;
			tb_4ws04.Text="";
			tb_4ws05.IsEnabled=false;
			tb_4ws05.Text="";
			tb_4ws11.IsEnabled=false;
			tb_4ws11.Text="";
			tb_4ws12.IsEnabled=false;
			tb_4ws12.Text="";
			tb_4ws13.IsEnabled=false;
			tb_4ws13.Text="";
			tb_4ws14.IsEnabled=false;
			tb_4ws14.Text="";
			tb_4ws15.IsEnabled=false;
			tb_4ws15.Text="";
			tb_4ws21.IsEnabled=false;
			tb_4ws21.Text="";
			tb_4ws22.IsEnabled=false;
			tb_4ws22.Text="";
			tb_4ws23.IsEnabled=false;
			tb_4ws23.Text="";
		}
		/// <summary>
		/// Chooses a format by parameter index; for example, index 4 with 1.23456 gives "1.235",
		/// and index 5 with 26 gives "1a". Indexes outside 0–12 give an empty string.
		/// </summary>
		public string fwsItemStr(int index, double val) {
			string str="";
			int ival=(int)val;
			switch(index) {
			case 0: str=string.Format("{0:d}", ival); break;
			case 1: str=string.Format("{0:d}", ival); break;
			case 2: str=string.Format("{0:d}", ival); break;
			case 3: str=string.Format("{0:d}", ival); break;
			case 4: str=string.Format("{0:f3}", val); break;
			case 5: str=string.Format("{0:x2}", ival); break;
			case 6: str=string.Format("{0:f3}", val); break;
			case 7: str=string.Format("{0:x2}", ival); break;
			case 8: str=string.Format("{0:f3}", val); break;
			case 9: str=string.Format("{0:f2}", val); break;
			case 10: str=string.Format("{0:f3}", val); break;
			case 11: str=string.Format("{0:f3}", val); break;
			case 12: str=string.Format("{0:f3}", val); break;
			}
			return str;
		}
		public void fwsItemTextUpdate(int index, ushort ival) {
			// Scales the raw value as raw*ratio+offset; with ratio 0.5 and offset -10, a raw value
			// of 40 shows as 10.
			double val=ival*fwsParamRatio[index]+fwsParamOffset[index];
			switch(index) {
			case 0:  tb_4ws01.Text=fwsItemStr(index, val); break;
			case 1:  tb_4ws02.Text=fwsItemStr(index, val); break;
			case 2:  tb_4ws03.Text=fwsItemStr(index, val); break;
			case 3:  tb_4ws04.Text=fwsItemStr(index, val); break;
			case 4:  tb_4ws05.Text=fwsItemStr(index, val); break;
			case 5:  tb_4ws11.Text=fwsItemStr(index, val); break;
			case 6:  tb_4ws12.Text=fwsItemStr(index, val); break;
			case 7:  tb_4ws13.Text=fwsItemStr(index, val); break;
			case 8:  tb_4ws14.Text=fwsItemStr(index, val); break;
			case 9:  tb_4ws15.Text=fwsItemStr(index, val); break;
			case 10: tb_4ws21.Text=fwsItemStr(index, val); break;
			case 11: tb_4ws22.Text=fwsItemStr(index, val); break;
			case 12: tb_4ws23.Text=fwsItemStr(index, val); break;
			}
			DoEvents();
		}
		/// <summary>
		/// Setting b4WSUpdating makes the sampling thread idle when it next checks. A pass already
		/// under way still runs, but each read is serialized through lockObject.
		/// </summary>
		private void btn_4ws_update_Click(object sender, RoutedEventArgs e) {
			if(!isSVX) {
				tb_status11.Text="この機能はSVXでのみ使用できます。先にECU診断を行い。SVXであることを確認してください";
				return;
			}

			b4WSUpdating=true;
			btn_4ws_update.IsEnabled=false;
			DoEvents();
			for(int i=0;i<fwsParamAddr.Length;i++) {
				if(fwsIs16bit[i]) {
					byte u8=0;
					byte l8=0;
					bool b;
					b=read4WSMem(fwsParamAddr[i], out u8);
					if(b) {
						fws_mem[fwsParamAddr[i]]=u8;
						b=read4WSMem(fwsParamAddr[i]+1, out l8);
						if(b) {
							fws_mem[fwsParamAddr[i]+1]=l8;
							// For 16-bit values, the high byte is at addr and the low byte at
							// addr+1; for example, 0x12 and 0x34 with mask 0x0FFF give 0x0234.
							ushort val=(ushort)(((u8<<8)|l8)&fwsMask[i]);
							fwsItemTextUpdate(i, val);
						}
					}
				}
				else {
					byte val=0;
					bool b=read4WSMem(fwsParamAddr[i], out val);
					if(b) {
						fws_mem[fwsParamAddr[i]]=val;
						fwsItemTextUpdate(i, fws_mem[fwsParamAddr[i]]);
					}
				}
			}
			btn_4ws_update.IsEnabled=true;
			b4WSUpdating=false;
		}
		/// <summary>
		/// Paints the bitmap white, zeroes every sample column and restarts the write position at
		/// 0.
		/// </summary>
		void clear4WSGraph() {
			DrawingVisual dv=new DrawingVisual();
			DrawingContext dc=dv.RenderOpen();
			Brush brush=new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
			dc.DrawRectangle(brush, null, new Rect(0, 0, FWS_GRAPH_WIDTH, FWS_GRAPH_HEIGHT));
			dc.Close();
			bmp_4ws_graph.Render(dv);
			// バッファクリア
			for(int i=0;i<FWS_GRAPH_WIDTH;i++) {
				for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
					fwsData[i, ch]=0;
				}
			}
			fwsDataPos=0;
		}
		/// <summary>
		/// For each channel, finds the minimum and maximum over samples 0..fwsDataPos-1 (sample 0
		/// only if the channel is unused). A span under 32 counts is widened to 32 around its
		/// centre and clamped to 0–255. For example, 100..110 becomes 89..121, and 2..10 becomes
		/// 0..32.
		/// </summary>
		private void draw4WSGraph() {
			DrawingVisual dv=new DrawingVisual();
			DrawingContext dc=dv.RenderOpen();
			Brush brush=new SolidColorBrush(Color.FromRgb(0xff, 0xff, 0xff));
			dc.DrawRectangle(brush, null, new Rect(0, 0, FWS_GRAPH_WIDTH, FWS_GRAPH_HEIGHT));
			DrawSub_4ws ds=new DrawSub_4ws(dc, fwsItemIndex);

			for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
				ds.min_ival[ch]=fwsData[0, ch];
				ds.max_ival[ch]=fwsData[0, ch];
				if(fwsItemIndex[ch]>=0) {
					for(int i=1;i<fwsDataPos;i++) {
						if(ds.min_ival[ch]>fwsData[i, ch])ds.min_ival[ch]=fwsData[i, ch];
						if(ds.max_ival[ch]<fwsData[i, ch])ds.max_ival[ch]=fwsData[i, ch];
					}
				}
				int offset=ds.max_ival[ch]-ds.min_ival[ch];
				int center=(ds.max_ival[ch]+ds.min_ival[ch])/2;
				if(offset<32) {
					offset=32;
					if(center-offset/2<0) {
						ds.min_ival[ch]=0;
						ds.max_ival[ch]=offset;
					}
					else if(center+offset/2>255) {
						ds.min_ival[ch]=255-offset;
						ds.max_ival[ch]=255;
					}
					else {
						ds.min_ival[ch]=center-offset/2;
						ds.max_ival[ch]=center+offset/2;
					}
				}
			}
			// Converts the raw bounds to scaled values for the labels; unused channels keep their
			// raw numbers.
			for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
				if(fwsItemIndex[ch]>=0) {
					ds.max_val[ch]=ds.max_ival[ch]*fwsParamRatio[fwsItemIndex[ch]]+fwsParamOffset[fwsItemIndex[ch]];
					ds.min_val[ch]=ds.min_ival[ch]*fwsParamRatio[fwsItemIndex[ch]]+fwsParamOffset[fwsItemIndex[ch]];
				}
				else {
					ds.max_val[ch]=ds.max_ival[ch];
					ds.min_val[ch]=ds.min_ival[ch];
				}
			}

			// Guide lines are drawn first and the traces over them; each trace starts at sample 0
			// with first and continues with draw.
			ds.draw_guide_line();
			if(fwsDataPos>0) {
				for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
					if(fwsItemIndex[ch]>=0) {
						ds.first(ch, fwsData[0, ch]);
						for(int i=1;i<fwsDataPos;i++) {
							ds.draw(ch, i, fwsData[i, ch]);
						}
					}
				}
			}
			dc.Close();
			bmp_4ws_graph.Render(dv);
		}
		/// <summary>
		/// Changing the channel restarts the buffer inside lock(fwsData), so the sampling thread
		/// cannot add a column that mixes old and new parameters.
		/// </summary>
		private void cb_4ws_graph1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			lock(fwsData) {
				fwsItemIndex[0]=cb_4ws_graph1.SelectedIndex-1;
				fwsDataPos=0;
			}
			draw4WSGraph();
		}
		private void cb_4ws_graph2_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			lock(fwsData) {
				fwsItemIndex[1]=cb_4ws_graph2.SelectedIndex-1;
				fwsDataPos=0;
			}
			draw4WSGraph();
		}
		private void cb_4ws_graph3_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			lock(fwsData) {
				fwsItemIndex[2]=cb_4ws_graph3.SelectedIndex-1;
				fwsDataPos=0;
			}
			draw4WSGraph();
		}
		private void cb_4ws_graph4_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			lock(fwsData) {
				fwsItemIndex[3]=cb_4ws_graph4.SelectedIndex-1;
				fwsDataPos=0;
			}
			draw4WSGraph();
		}
		/// <summary>
		/// Runs until closing and samples only while the port is open, the info tab is selected and
		/// no manual update is running. Each pass holds lock(fwsData) for every read and fills
		/// column fwsDataPos. When the buffer is full, the columns first shift left by one and the
		/// position drops by one, so the newest sample is always last.
		/// </summary>
		void thread_4ws_scan() {
			while(!isClosing) {
				if(isComOpened && tabIndex==TAB_4WS_INFO && !b4WSUpdating) {
					lock(fwsData) {
						if(fwsDataPos>=FWS_DATA_WIDTH) {
							for(int x=0;x<FWS_GRAPH_WIDTH-1;x++) {
								for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
									fwsData[x, ch]=fwsData[x+1, ch];
								}
							}
							fwsDataPos--;
						}

						// データ更新
						bool b_err=false;
						for(int ch=0;ch<NUM_4WS_ITEM;ch++) {
							int index=fwsItemIndex[ch];
							if(index>=0) {
								bool b=true;
								if(fwsIs16bit[index]) {
									byte u8=0;
									byte l8=0;
									b=read4WSMem(fwsParamAddr[index], out u8);
									if(b) {
										fws_mem[fwsParamAddr[index]]=u8;
										b=read4WSMem(fwsParamAddr[index]+1, out l8);
										if(b) {
											fws_mem[fwsParamAddr[index]+1]=l8;
											ushort val=(ushort)(((u8<<8)|l8)&fwsMask[index]);
											fwsData[fwsDataPos, ch]=val;
											// index and val are declared inside the loop, so each
											// queued update captures its own values; the text is
											// updated later on the UI thread.
											this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
												fwsItemTextUpdate(index, val);
											}));
										}
									}
								}
								else {
									byte val=0;
									b=read4WSMem(fwsParamAddr[index], out val);
									if(b) {
										fwsData[fwsDataPos, ch]=val;
										fws_mem[fwsParamAddr[index]]=val;
										this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
											fwsItemTextUpdate(index, val);
										}));
									}
								}

								// A failed read repeats the previous column's value. If it fails
								// on the very first column, the pass stops without advancing, and
								// any later channels are left unread for that pass.
								if(!b) {
									if(fwsDataPos>0) {
										fwsData[fwsDataPos, ch]=fwsData[fwsDataPos-1, ch];
									}
									else {
										b_err=true;
										break;
									}
								}
							}
						}
						if(!b_err)fwsDataPos++;
					}

					Thread.Sleep(1);
				}
				else {
					Thread.Sleep(1000);
				}
			}
		}
		/// <summary>
		/// Only queues the redraw; draw4WSGraph itself runs on the UI thread at Background
		/// priority.
		/// </summary>
		void thread_4ws_graph() {
			while(!isClosing) {
				if(isComOpened && tabIndex==TAB_4WS_INFO) {
					this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
						draw4WSGraph();
					}));
					Thread.Sleep(500);
				}
				else {
					Thread.Sleep(1000);
				}
			}
		}
		#endregion
		#region 4WS Memory Tab
		/// <summary>
		/// Resets the dump cache and its valid and failed flags, sizes the visible row count from
		/// the box height, sets the scroll range and the 16-byte step, draws the dump, then starts
		/// the memory-read thread.
		/// </summary>
		void init_4ws_mem_tab() {
			Array.Clear(read_4ws_mem, 0, read_4ws_mem.Length);
			Array.Clear(read_4ws_mem_valid, 0, read_4ws_mem_valid.Length);
			Array.Clear(read_4ws_mem_failed, 0, read_4ws_mem_failed.Length);
			if(rtb_4ws_mem_dump.ActualHeight>0) {
				fwsDispLines=(int)(rtb_4ws_mem_dump.ActualHeight/rtb_4ws_mem_dump.FontSize);
			}
			sc_4ws_mem.Maximum=fwsMemTop[CB_4WS_RAM]+fwsMemSize[CB_4WS_RAM]-16;	// FF00～FFFFを16バイト単位でスクロール
			sc_4ws_mem.Minimum=fwsMemTop[CB_4WS_RAM];
			sc_4ws_mem.SmallChange=16;
			sc_4ws_mem.LargeChange=fwsDispLines*16;
			update4wsMemDump();
			update_4ws_dump_pos(fwsDumpPos);

			th_4ws_mem_read=new Thread(new ThreadStart(thread_4ws_mem_read));
			th_4ws_mem_read.Priority=ThreadPriority.Normal;
			th_4ws_mem_read.Start();
			while(!th_4ws_mem_read.IsAlive);
		}

		void enable_4ws_mem_items() {
			btn_4ws_mem_read.IsEnabled=true;
		}
		void disable_4ws_mem_items() {
			btn_4ws_mem_read.IsEnabled=false;
		}
		/// <summary>
		/// Renders fwsDispLines rows from fwsDumpPos rounded down to 16; for example, 0xFF25 starts
		/// at row 0xFF20. Each byte is green once it has been read, gray if its read failed, and
		/// plain otherwise. Rows that start past the end of the buffer are skipped.
		/// </summary>
		void update4wsMemDumpSub() {
			FlowDocument fldoc=new FlowDocument();
			Paragraph p=new Paragraph();
			int index=fwsDumpPos/16*16;
			for(int dispLines=index+fwsDispLines*16, i=index; i<dispLines; i+=16) {
				if(i<read_4ws_mem.Length) {
					p.Inlines.Add(new Run(string.Format("{0:X4} :", i)));
					for(int j=0;j<16;j++) {
						Run r=new Run(string.Format(" {0:X2}", read_4ws_mem[i+j]));
						if(read_4ws_mem_valid[i+j]) {
							r.Background=b_green;
						}
						else if(read_4ws_mem_failed[i+j]) {
							r.Background=b_gray;
						}
						p.Inlines.Add(r);
					}
					p.Inlines.Add(new Run("\n"));
				}
			}
			fldoc.Blocks.Add(p);
			// The document is built on the calling thread and assigned directly when already on
			// the UI thread, or queued otherwise.
			if(this.Dispatcher.CheckAccess()) {
				rtb_4ws_mem_dump.Document=fldoc;
			}
			else {
				this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
					rtb_4ws_mem_dump.Document=fldoc;
				}));
			}
		}
		void update4wsMemDump() {
			if(this.Dispatcher.CheckAccess()) {
				update4wsMemDumpSub();
			}
			else {
				// Invoke waits for the UI thread, so a caller on another thread returns only after
				// the dump has been rebuilt.
				this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
					update4wsMemDumpSub();
				}));
			}
		}
		private void pb_4ws_mem_read_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			tb_4ws_mem_read_progress.Text=pb_4ws_mem_read.Value.ToString()+"%";
		}
		/// <summary>
		/// Scrolls only when addr is outside the window. Above it, addr's row becomes the top row;
		/// below it, addr's row becomes the bottom row. For example, with 8 rows at 0xFF00 and addr
		/// 0xFF85, the top becomes (0xFF8-8+1)*16 = 0xFF10.
		/// </summary>
		void update_4ws_dump_pos(int addr) {
			if(addr<fwsDumpPos) {
				fwsDumpPos=addr/16*16;
				update4wsMemDump();
			}
			else if(addr>=fwsDumpPos+fwsDispLines*16) {
				fwsDumpPos=(addr/16-fwsDispLines+1)*16;
				update4wsMemDump();
			}
		}

		private void sc_4ws_mem_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
			if(rtb_4ws_mem_dump.ActualHeight>0) {
				// The visible row count is recomputed from the current height, since the box may
				// have been resized.
				fwsDispLines=(int)(rtb_4ws_mem_dump.ActualHeight/(rtb_4ws_mem_dump.FontSize+2));
			}
			// The scroll value is rounded down to a 16-byte row.
			fwsDumpPos=(int)sc_4ws_mem.Value/16*16;
			update4wsMemDump();
		}
		#endregion
		#endregion
	}
}
