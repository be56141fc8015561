/*
 * WPF dialogs that show a fixed list of trouble-code descriptions, one per line, in a read-only
 * style text box. The public TroubleCodeDialog constructor supplies the ECU list. Each subclass
 * supplies its own list through the protected constructor, so all four windows share one layout,
 * one title and one OK button. No state is kept beyond the text placed in the box when the window
 * is built.
 */
using System.Windows;

namespace SelectMonitor_for_Windows
{
    /// <summary>
    /// TroubleCodeDialog.xaml の相互作用ロジック（ECUの故障コード一覧）
    /// </summary>
    public partial class TroubleCodeDialog : Window
    {
        /// <summary>
        /// Chains to the protected constructor with the 29 ECU entries, so the window setup lives
        /// in one place. The order of the array is the order of the lines on screen.
        /// </summary>
        public TroubleCodeDialog() : this(new string[]
        {
            Properties.Resources.tb_ecu_trouble_11,
            Properties.Resources.tb_ecu_trouble_12,
            Properties.Resources.tb_ecu_trouble_13,
            Properties.Resources.tb_ecu_trouble_14,
            Properties.Resources.tb_ecu_trouble_15,
            Properties.Resources.tb_ecu_trouble_16,
            Properties.Resources.tb_ecu_trouble_17,
            Properties.Resources.tb_ecu_trouble_18,
            Properties.Resources.tb_ecu_trouble_19,
            Properties.Resources.tb_ecu_trouble_21,
            Properties.Resources.tb_ecu_trouble_22,
            Properties.Resources.tb_ecu_trouble_23,
            Properties.Resources.tb_ecu_trouble_24,
            Properties.Resources.tb_ecu_trouble_28,
            Properties.Resources.tb_ecu_trouble_29,
            Properties.Resources.tb_ecu_trouble_31,
            Properties.Resources.tb_ecu_trouble_32,
            Properties.Resources.tb_ecu_trouble_33,
            Properties.Resources.tb_ecu_trouble_34,
            Properties.Resources.tb_ecu_trouble_35,
            Properties.Resources.tb_ecu_trouble_37,
            Properties.Resources.tb_ecu_trouble_38,
            Properties.Resources.tb_ecu_trouble_41,
            Properties.Resources.tb_ecu_trouble_45,
            Properties.Resources.tb_ecu_trouble_49,
            Properties.Resources.tb_ecu_trouble_51,
            Properties.Resources.tb_ecu_trouble_52,
            Properties.Resources.tb_ecu_trouble_55,
            Properties.Resources.tb_ecu_trouble_56
        })
        {
        }

        // 各ユニットの故障コードを一行ずつ並べる
        protected TroubleCodeDialog(string[] codeStr)
        {
            // Must run first because it creates tb_trouble_list from the XAML; touching the text
            // box before this call would hit a null field.
            InitializeComponent();
            // The title comes from the same resource for every subclass, so the TCU, 4WS and AC
            // windows carry the same caption as the ECU one.
            Title = Properties.Resources.btn_list;
            // Each entry becomes one line, with no newline after the last. For example, {"A", "B"}
            // gives "A\nB". An empty array leaves the box blank, and a null entry shows as an
            // empty line because string.Join treats it as an empty string.
            tb_trouble_list.Text = string.Join("\n", codeStr);
        }

        /// <summary>
        /// The only action the dialog offers. Clicking OK just closes the window and returns no
        /// result to the caller.
        /// </summary>
        private void btn_trouble_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    // TCUの故障コード一覧
    public class TroubleCodeDialog_tcu : TroubleCodeDialog
    {
        /// <summary>
        /// Passes 25 TCU entries to the shared constructor. The list draws from both tb_ and str_
        /// resource names, so renaming a resource means checking both prefixes here.
        /// </summary>
        public TroubleCodeDialog_tcu() : base(new string[]
        {
            Properties.Resources.tb_tcu_trouble_11,
            Properties.Resources.tb_tcu_trouble_12,
            Properties.Resources.tb_tcu_trouble_13,
            Properties.Resources.tb_tcu_trouble_14,
            Properties.Resources.tb_tcu_trouble_15,
            Properties.Resources.tb_tcu_trouble_21,
            Properties.Resources.tb_tcu_trouble_23,
            Properties.Resources.tb_tcu_trouble_24,
            Properties.Resources.tb_tcu_trouble_25,
            Properties.Resources.str_tcu_trouble_26,
            Properties.Resources.tb_tcu_trouble_31,
            Properties.Resources.tb_tcu_trouble_32,
            Properties.Resources.tb_tcu_trouble_33,
            Properties.Resources.str_tcu_trouble_34,
            Properties.Resources.str_tcu_trouble_35,
            Properties.Resources.str_tcu_trouble_41,
            Properties.Resources.str_tcu_trouble_42,
            Properties.Resources.str_tcu_trouble_43,
            Properties.Resources.str_tcu_trouble_44,
            Properties.Resources.str_tcu_trouble_45,
            Properties.Resources.str_tcu_trouble_51,
            Properties.Resources.str_tcu_trouble_52,
            Properties.Resources.str_tcu_trouble_53,
            Properties.Resources.str_tcu_trouble_54,
            Properties.Resources.str_tcu_trouble_55
        })
        {
        }
    }

    // 4WSの故障コード一覧
    public class TroubleCodeDialog_4ws : TroubleCodeDialog
    {
        /// <summary>
        /// Passes 17 4WS entries to the shared constructor. It reuses the base window layout rather
        /// than having a XAML file of its own.
        /// </summary>
        public TroubleCodeDialog_4ws() : base(new string[]
        {
            Properties.Resources.tb_4ws_trouble_11,
            Properties.Resources.tb_4ws_trouble_13,
            Properties.Resources.tb_4ws_trouble_14,
            Properties.Resources.tb_4ws_trouble_21,
            Properties.Resources.tb_4ws_trouble_22,
            Properties.Resources.tb_4ws_trouble_31,
            Properties.Resources.tb_4ws_trouble_32,
            Properties.Resources.tb_4ws_trouble_33,
            Properties.Resources.tb_4ws_trouble_34,
            Properties.Resources.tb_4ws_trouble_35,
            Properties.Resources.tb_4ws_trouble_36,
            Properties.Resources.tb_4ws_trouble_37,
            Properties.Resources.tb_4ws_trouble_41,
            Properties.Resources.tb_4ws_trouble_42,
            Properties.Resources.tb_4ws_trouble_43,
            Properties.Resources.tb_4ws_trouble_44,
            Properties.Resources.tb_4ws_trouble_45
        })
        {
        }
    }

    // エアコンの故障コード一覧
    public class TroubleCodeDialog_ac : TroubleCodeDialog
    {
        /// <summary>
        /// Passes 17 air-conditioner entries to the shared constructor. Adding a code means adding
        /// its resource here in the position where it should appear on screen.
        /// </summary>
        public TroubleCodeDialog_ac() : base(new string[]
        {
            Properties.Resources.tb_ac_trouble_11,
            Properties.Resources.tb_ac_trouble_12,
            Properties.Resources.tb_ac_trouble_13,
            Properties.Resources.tb_ac_trouble_14,
            Properties.Resources.tb_ac_trouble_15,
            Properties.Resources.tb_ac_trouble_16,
            Properties.Resources.tb_ac_trouble_21,
            Properties.Resources.tb_ac_trouble_22,
            Properties.Resources.tb_ac_trouble_23,
            Properties.Resources.tb_ac_trouble_24,
            Properties.Resources.tb_ac_trouble_25,
            Properties.Resources.tb_ac_trouble_26,
            Properties.Resources.tb_ac_trouble_31,
            Properties.Resources.tb_ac_trouble_32,
            Properties.Resources.tb_ac_trouble_33,
            Properties.Resources.tb_ac_trouble_34,
            Properties.Resources.tb_ac_trouble_35
        })
        {
        }
    }
}
