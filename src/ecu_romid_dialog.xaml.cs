/*
 * Fills a fixed table of ten text-box rows with ECU ROM records taken from parallel arrays,
 * keeping only records whose vehicle string contains "SVX", and closes when the OK button is
 * clicked. The constructor walks the arrays once and uses a separate counter to pick the next free
 * row, so matching records fill rows 0 upward with no gaps where records were skipped. The code
 * never writes to rows that no match reaches, so they keep whatever text the XAML gives them.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// ecu_romid_dialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ecu_romid_dialog : Window
    {
        /// <summary>
        /// Element i of each array describes one record, because all arrays are read with the same
        /// index. The length of romIDs sets the loop count, so every other array must hold at least
        /// that many elements.
        /// </summary>
        public ecu_romid_dialog(int [] romIDs, string [] makerStr, string [] labelStr, string[] mcuStr, string [] yearStr, string [] originStr, string [] vehicleStr, string [] engineStr)
        {
            // This must run before the loop, because the named text boxes written below are
            // created when the XAML loads.
            InitializeComponent();
            // Counts the matching records seen so far, and so picks the row to write. It differs
            // from i as soon as a non-matching record has been skipped; for example, if only
            // records 2 and 5 match, they land in rows 0 and 1.
            int cnt = 0;
            for (int i = 0; i < romIDs.Length; i++)
            {
                // IndexOf with a string argument compares case-sensitively under the current
                // culture. A record is taken if "SVX" appears anywhere in its vehicle text, not
                // only at the start.
                if (vehicleStr[i].IndexOf("SVX") >= 0)
                {
                    // Only counts 0 to 9 have a case. From the eleventh match on, no row is
                    // written, although cnt keeps rising.
                    switch (cnt)
                    {
                        case 0:
                            // The X6 format gives uppercase hex padded to at least six digits. For
                            // example, 0x1A2B becomes "001A2B", and 0x1234567 keeps all seven
                            // digits.
                            tb_romid_0.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_0.Text = makerStr[i];
                            tb_label_0.Text = labelStr[i];
                            tb_mpu_0.Text = mcuStr[i];
                            tb_regist_0.Text = yearStr[i];
                            tb_origin_0.Text = originStr[i];
                            tb_vehcle_0.Text = vehicleStr[i];
                            tb_engine_0.Text = engineStr[i];
                            break;
                        case 1:
                            // Cases 1 to 9 repeat case 0. Each writes the same eight fields from
                            // index i into the text boxes whose names end in that case's number.
                            tb_romid_1.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_1.Text = makerStr[i];
                            tb_label_1.Text = labelStr[i];
                            tb_mpu_1.Text = mcuStr[i];
                            tb_regist_1.Text = yearStr[i];
                            tb_origin_1.Text = originStr[i];
                            tb_vehcle_1.Text = vehicleStr[i];
                            tb_engine_1.Text = engineStr[i];
                            break;
                        case 2:
                            tb_romid_2.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_2.Text = makerStr[i];
                            tb_label_2.Text = labelStr[i];
                            tb_mpu_2.Text = mcuStr[i];
                            tb_regist_2.Text = yearStr[i];
                            tb_origin_2.Text = originStr[i];
                            tb_vehcle_2.Text = vehicleStr[i];
                            tb_engine_2.Text = engineStr[i];
                            break;
                        case 3:
                            tb_romid_3.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_3.Text = makerStr[i];
                            tb_label_3.Text = labelStr[i];
                            tb_mpu_3.Text = mcuStr[i];
                            tb_regist_3.Text = yearStr[i];
                            tb_origin_3.Text = originStr[i];
                            tb_vehcle_3.Text = vehicleStr[i];
                            tb_engine_3.Text = engineStr[i];
                            break;
                        case 4:
                            tb_romid_4.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_4.Text = makerStr[i];
                            tb_label_4.Text = labelStr[i];
                            tb_mpu_4.Text = mcuStr[i];
                            tb_regist_4.Text = yearStr[i];
                            tb_origin_4.Text = originStr[i];
                            tb_vehcle_4.Text = vehicleStr[i];
                            tb_engine_4.Text = engineStr[i];
                            break;
                        case 5:
                            tb_romid_5.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_5.Text = makerStr[i];
                            tb_label_5.Text = labelStr[i];
                            tb_mpu_5.Text = mcuStr[i];
                            tb_regist_5.Text = yearStr[i];
                            tb_origin_5.Text = originStr[i];
                            tb_vehcle_5.Text = vehicleStr[i];
                            tb_engine_5.Text = engineStr[i];
                            break;
                        case 6:
                            tb_romid_6.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_6.Text = makerStr[i];
                            tb_label_6.Text = labelStr[i];
                            tb_mpu_6.Text = mcuStr[i];
                            tb_regist_6.Text = yearStr[i];
                            tb_origin_6.Text = originStr[i];
                            tb_vehcle_6.Text = vehicleStr[i];
                            tb_engine_6.Text = engineStr[i];
                            break;
                        case 7:
                            tb_romid_7.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_7.Text = makerStr[i];
                            tb_label_7.Text = labelStr[i];
                            tb_mpu_7.Text = mcuStr[i];
                            tb_regist_7.Text = yearStr[i];
                            tb_origin_7.Text = originStr[i];
                            tb_vehcle_7.Text = vehicleStr[i];
                            tb_engine_7.Text = engineStr[i];
                            break;
                        case 8:
                            tb_romid_8.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_8.Text = makerStr[i];
                            tb_label_8.Text = labelStr[i];
                            tb_mpu_8.Text = mcuStr[i];
                            tb_regist_8.Text = yearStr[i];
                            tb_origin_8.Text = originStr[i];
                            tb_vehcle_8.Text = vehicleStr[i];
                            tb_engine_8.Text = engineStr[i];
                            break;
                        case 9:
                            tb_romid_9.Text = string.Format("{0:X6}", romIDs[i]);
                            tb_maker_9.Text = makerStr[i];
                            tb_label_9.Text = labelStr[i];
                            tb_mpu_9.Text = mcuStr[i];
                            tb_regist_9.Text = yearStr[i];
                            tb_origin_9.Text = originStr[i];
                            tb_vehcle_9.Text = vehicleStr[i];
                            tb_engine_9.Text = engineStr[i];
                            break;
                    }
                    // This runs only for matches, after the row is filled, so the next match goes
                    // to the following row.
                    cnt++;
                }
            }
        }

        /// <summary>
        /// The dialog closes without setting DialogResult, so a caller that opened it with
        /// ShowDialog gets false back.
        /// </summary>
        private void btn_ecu_romid_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
