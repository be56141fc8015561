using System;
using System.Threading;
using System.Windows;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        // ★★★★ ECU_DIAG ★★★★★

        // ECUのROM ID一覧（ラベルは資料に無いので「不明」）
        private int ecuRomID = 0;
        private int ecuRomIDIndex = -1;
        private int[] ecuRomIDs;
        private string[] ecuMakerStr;
        private string[] ecuLabelStr;
        private string[] ecuMcuStr;
        private string[] ecuYearStr;
        private string[] ecuOriginStr;
        private string[] ecuVehicleStr;
        private string[] ecuEngineStr;

        // ECUの故障コード（現在 1026-1029、記憶 12B9-12BC、ビット配置は同じ）
        private string[] errECUStr = new string[29];
        private int[] errECUCurrAddr =
        {
            0x1026, 0x1026, 0x1026, 0x1028, 0x1028, 0x1028, 0x1028, 0x1028, 0x1028,
            0x1026, 0x1026, 0x1026, 0x1027, 0x1027, 0x1029,
            0x1026, 0x1026, 0x1027, 0x1027, 0x1027, 0x1027, 0x1029,
            0x1027, 0x1027, 0x1029,
            0x1028, 0x1028, 0x1029, 0x1029
        };
        private int[] errECUPrevAddr =
        {
            0x12B9, 0x12B9, 0x12B9, 0x12BB, 0x12BB, 0x12BB, 0x12BB, 0x12BB, 0x12BB,
            0x12B9, 0x12B9, 0x12B9, 0x12BA, 0x12BA, 0x12BC,
            0x12B9, 0x12B9, 0x12BA, 0x12BA, 0x12BA, 0x12BA, 0x12BC,
            0x12BA, 0x12BA, 0x12BC,
            0x12BB, 0x12BB, 0x12BC, 0x12BC
        };
        private int[] errECUBit =
        {
            7, 6, 5, 0, 1, 2, 3, 7, 5,
            2, 1, 0, 5, 6, 1,
            4, 3, 3, 4, 1, 2, 3,
            0, 7, 4,
            4, 6, 0, 2
        };

        private void init_ecu_diag_tab()
        {
            ecuRomIDs = new int[] { 0x742512 };
            ecuMakerStr = new string[] { "JECS" };
            ecuLabelStr = new string[] { Properties.Resources.tb_unknown };
            ecuMcuStr = new string[] { "Mitsubishi M37791" };
            ecuYearStr = new string[] { "1994" };
            ecuOriginStr = new string[] { "国内" };
            ecuVehicleStr = new string[] { "Alcyone SVX" };
            ecuEngineStr = new string[] { "EG33" };

            errECUStr[0] = Properties.Resources.tb_ecu_trouble_11;
            errECUStr[1] = Properties.Resources.tb_ecu_trouble_12;
            errECUStr[2] = Properties.Resources.tb_ecu_trouble_13;
            errECUStr[3] = Properties.Resources.tb_ecu_trouble_14;
            errECUStr[4] = Properties.Resources.tb_ecu_trouble_15;
            errECUStr[5] = Properties.Resources.tb_ecu_trouble_16;
            errECUStr[6] = Properties.Resources.tb_ecu_trouble_17;
            errECUStr[7] = Properties.Resources.tb_ecu_trouble_18;
            errECUStr[8] = Properties.Resources.tb_ecu_trouble_19;
            errECUStr[9] = Properties.Resources.tb_ecu_trouble_21;
            errECUStr[10] = Properties.Resources.tb_ecu_trouble_22;
            errECUStr[11] = Properties.Resources.tb_ecu_trouble_23;
            errECUStr[12] = Properties.Resources.tb_ecu_trouble_24;
            errECUStr[13] = Properties.Resources.tb_ecu_trouble_28;
            errECUStr[14] = Properties.Resources.tb_ecu_trouble_29;
            errECUStr[15] = Properties.Resources.tb_ecu_trouble_31;
            errECUStr[16] = Properties.Resources.tb_ecu_trouble_32;
            errECUStr[17] = Properties.Resources.tb_ecu_trouble_33;
            errECUStr[18] = Properties.Resources.tb_ecu_trouble_34;
            errECUStr[19] = Properties.Resources.tb_ecu_trouble_35;
            errECUStr[20] = Properties.Resources.tb_ecu_trouble_37;
            errECUStr[21] = Properties.Resources.tb_ecu_trouble_38;
            errECUStr[22] = Properties.Resources.tb_ecu_trouble_41;
            errECUStr[23] = Properties.Resources.tb_ecu_trouble_45;
            errECUStr[24] = Properties.Resources.tb_ecu_trouble_49;
            errECUStr[25] = Properties.Resources.tb_ecu_trouble_51;
            errECUStr[26] = Properties.Resources.tb_ecu_trouble_52;
            errECUStr[27] = Properties.Resources.tb_ecu_trouble_55;
            errECUStr[28] = Properties.Resources.tb_ecu_trouble_56;
        }

        private void enable_ecu_diag_items()
        {
            btn_diag.IsEnabled = true;
            btn_read_error.IsEnabled = true;
            btn_mem_error.IsEnabled = true;
            btn_diag_wr.IsEnabled = true;
            tb_rom_id.IsEnabled = true;
            tb_ecu_maker.IsEnabled = true;
            tb_ecu_label.IsEnabled = true;
            tb_mcu_type.IsEnabled = true;
            tb_register_year.IsEnabled = true;
            tb_origin.IsEnabled = true;
            tb_vehicle_name.IsEnabled = true;
            tb_engine_type.IsEnabled = true;
        }

        private void disable_ecu_diag_items()
        {
            btn_diag.IsEnabled = false;
            btn_read_error.IsEnabled = false;
            btn_mem_error.IsEnabled = false;
            btn_diag_wr.IsEnabled = false;
            tb_rom_id.IsEnabled = false;
            tb_rom_id.Text = "";
            tb_ecu_maker.IsEnabled = false;
            tb_ecu_maker.Text = "";
            tb_ecu_label.IsEnabled = false;
            tb_ecu_label.Text = "";
            tb_mcu_type.IsEnabled = false;
            tb_mcu_type.Text = "";
            tb_register_year.IsEnabled = false;
            tb_register_year.Text = "";
            tb_origin.IsEnabled = false;
            tb_origin.Text = "";
            tb_vehicle_name.IsEnabled = false;
            tb_vehicle_name.Text = "";
            tb_engine_type.IsEnabled = false;
            tb_engine_type.Text = "";
        }

        private bool readECUMemCore(int addr, out byte val, bool bDoubleCheck)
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
            cmd[0] = 0x78; cmd[1] = (byte)((addr >> 8) & 0xFF); cmd[2] = (byte)(addr & 0xFF); cmd[3] = 0x00;
            cmd[4] = 0x78; cmd[5] = (byte)((addr >> 8) & 0xFF); cmd[6] = (byte)(addr & 0xFF); cmd[7] = 0x00;
            ftdiWrite(cmd, cmd.Length);

            byte[] ack = new byte[6];
            int ackLen = 0;
            int timeout = (CMD_TIMEOUT * cmd.Length);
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
            val = ack[2];
            return true;
        }
        private bool readECUMem(int addr, out byte val, bool bDoubleCheck)
        {
            bool result = false;
            val = 0;
            // マイコンに読み出しコマンドを二回送る
            // マルチスレッド対応
            lock (lockObject)
            {
                result = readECUMemCore(addr, out val, bDoubleCheck);
            }
            return result;
        }

        private bool writeECUMemCore(int addr, byte val)
        {
            if (!isComOpened)
                return false;
            sendStop();

            flush_com_read();
            // 書き込みはECUが応答中でないと効かないので、読み出しコマンドを二回送ってから書き込みコマンドを二回送る
            byte[] cmd = new byte[16];

            for (int i = 0; i < 2; ++i)
            {
                cmd[i * 4 + 0] = 0x78; cmd[i * 4 + 1] = (byte)((addr >> 8) & 0xFF); cmd[i * 4 + 2] = (byte)(addr & 0xFF); cmd[i * 4 + 3] = val;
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
        private bool writeECUMem(int addr, byte val)
        {
            bool res = false;
            // マルチスレッド対応
            lock (lockObject)
            {
                res = writeECUMemCore(addr, val);
            }
            return res;
        }

        private void updateEcuRomIDStr()
        {
            byte val = 0;
            if (readECUMem(0x8C3D, out val, true))
                ecuRomID = (ecuRomID & 0x00FFFF) | (val << 16);
            if (readECUMem(0x8C3E, out val, true))
                ecuRomID = (ecuRomID & 0xFF00FF) | (val << 8);
            if (readECUMem(0x8C3F, out val, true))
                ecuRomID = (ecuRomID & 0xFFFF00) | val;

            ecuRomIDIndex = -1;
            for (int i = 0; i < ecuRomIDs.Length; ++i)
            {
                if (ecuRomID == ecuRomIDs[i])
                {
                    ecuRomIDIndex = i;
                    break;
                }
            }
            tb_rom_id.Text = String.Format("{0:X6}", ecuRomID);
            if (ecuRomIDIndex >= 0)
            {
                tb_ecu_maker.Text = ecuMakerStr[ecuRomIDIndex];
                tb_ecu_label.Text = ecuLabelStr[ecuRomIDIndex];
                tb_mcu_type.Text = ecuMcuStr[ecuRomIDIndex];
                tb_register_year.Text = ecuYearStr[ecuRomIDIndex];
                tb_origin.Text = ecuOriginStr[ecuRomIDIndex];
                tb_vehicle_name.Text = ecuVehicleStr[ecuRomIDIndex];
                tb_engine_type.Text = ecuEngineStr[ecuRomIDIndex];
                if (ecuVehicleStr[ecuRomIDIndex].Equals("Alcyone SVX"))
                    isSVX = true;
            }
        }

        private void readECUTroubleCode()
        {
            // SVXのみ対応
            if (!isSVX)
                return;
            byte val = 0;
            for (int i = 0; i < 4; ++i)
            {
                if (!readECUMem(0x1026 + i, out val, true))
                {
                    tb_read_error.Text = Properties.Resources.str_read_fail + "\n";
                    return;
                }
                ecu_mem[0x1026 + i] = val;
            }
            bool hit = false;
            tb_read_error.Text = String.Format("{3:X2}{2:X2}{1:X2}{0:X2}\n", ecu_mem[0x1026], ecu_mem[0x1027], ecu_mem[0x1028], ecu_mem[0x1029]);
            for (int i = 0; i < errECUCurrAddr.Length; ++i)
            {
                if ((ecu_mem[errECUCurrAddr[i]] & (1 << errECUBit[i])) != 0)
                {
                    tb_read_error.Text += errECUStr[i] + "\n";
                    hit = true;
                }
            }
            if (!hit)
                tb_read_error.Text = Properties.Resources.str_no_trouble_code + "\n";
            DoEvents();
            for (int i = 0; i < 4; ++i)
            {
                if (!readECUMem(0x12B9 + i, out val, true))
                {
                    tb_mem_error.Text = Properties.Resources.str_read_fail + "\n";
                    return;
                }
                ecu_mem[0x12B9 + i] = val;
            }
            hit = false;
            tb_mem_error.Text = String.Format("{3:X2}{2:X2}{1:X2}{0:X2}\n", ecu_mem[0x12B9], ecu_mem[0x12BA], ecu_mem[0x12BB], ecu_mem[0x12BC]);
            for (int i = 0; i < errECUPrevAddr.Length; ++i)
            {
                if ((ecu_mem[errECUPrevAddr[i]] & (1 << errECUBit[i])) != 0)
                {
                    tb_mem_error.Text += errECUStr[i] + "\n";
                    hit = true;
                }
            }
            if (!hit)
                tb_mem_error.Text = Properties.Resources.str_no_trouble_code + "\n";
        }

        private void btn_diag_Click(object sender, RoutedEventArgs e)
        {
            btn_diag.IsEnabled = false;
            DoEvents();
            updateEcuRomIDStr();
            DoEvents();
            if (isSVX)
            {
                readECUTroubleCode();
            }
            btn_diag.IsEnabled = true;
        }

        private void btn_list_Click(object sender, RoutedEventArgs e)
        {
            new TroubleCodeDialog().ShowDialog();
        }

        private void btn_ecuromid_Click(object sender, RoutedEventArgs e)
        {
            ecu_romid_dialog diag = new ecu_romid_dialog(
                ecuRomIDs,
                ecuMakerStr,
                ecuLabelStr,
                ecuMcuStr,
                ecuYearStr,
                ecuOriginStr,
                ecuVehicleStr,
                ecuEngineStr);

            diag.ShowDialog();
        }

        private void btn_read_error_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX)
                return;
            btn_read_error.IsEnabled = false;
            bool ret = true;
            for (int i = 0; i < 4; ++i)
            {
                if (ret && ecu_mem[0x1026 + i] != 0)
                {
                    ret = writeECUMem(0x1026 + i, 0);
                    if (ret)
                    {
                        ecu_mem[0x1026 + i] = 0;
                    }
                }
            }
            if (ret) tb_read_error.Text = "";
            btn_read_error.IsEnabled = true;
        }

        private void btn_mem_error_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX)
                return;
            btn_mem_error.IsEnabled = false;
            bool ret = true;
            for (int i = 0; i < 4; ++i)
            {
                if (ret && ecu_mem[0x12B9 + i] != 0)
                {
                    ret = writeECUMem(0x12B9 + i, 0);
                    if (ret)
                    {
                        ecu_mem[0x12B9 + i] = 0;
                    }
                }
            }
            if (ret) tb_mem_error.Text = "";
            btn_mem_error.IsEnabled = true;
        }

        private void btn_diag_wr_Click(object sender, RoutedEventArgs e)
        {
            if (!isSVX)
                return;
            if (writeECUMem(0x12B9, 0xFF))
            {
                ecu_mem[0x12B9] = 0xFF;
            }
        }
    }
}
